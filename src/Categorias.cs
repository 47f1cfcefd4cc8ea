/*
 * Sorts game items into categories and finds the category that fills most of a chest.
 * CargarPropias parses a config string into the shared Propias array. DeItem tries rules in a
 * fixed order: a manual rule for the item's internal name, then the custom word lists, then the
 * game's item type, and, for materials only, the name-based word lists. DeCofre runs DeItem over
 * every item in an inventory and returns the category that appears most often. Propias and the
 * word arrays are static state shared by all calls, so classification reflects whatever was loaded
 * most recently.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CofreFijo
{
    /// Todas las categorias que maneja el buscador y la regla con que se clasifica
    /// cada item. Gana la primera regla que encaja, en este orden:
    ///   1. regla manual por item
    ///   2. tus propias listas de palabras
    ///   3. el tipo del item segun el juego
    ///   4. si es un material: palabras de monstruo, de piel, de mineral, de madera o de semilla
    internal static class Categorias
    {
        /// Todas las categorias, en el orden en que se muestran. Parte de las
        /// integradas y le suma las que hayas creado.
        internal static Categoria[] Todas
        {
            get
            {
                // Built-in categories always come first, and custom categories follow in load
                // order.
                var lista = new List<Categoria>(Integradas);
                foreach (Propia propia in Propias)
                {
                    // Contains skips a custom entry that resolves to a category already in the
                    // list, such as a built-in one, so no name appears twice.
                    if (!lista.Contains(propia.Categoria)) lista.Add(propia.Categoria);
                }
                return lista.ToArray();
            }
        }

        /// El nombre exacto como se escribe en el buscador.
        internal static string Nombre(Categoria categoria)
        {
            return categoria.Nombre;
        }

        /// <summary>
        /// Expects entries of the form "name=word,word" separated by ';'. For example,
        /// "Pociones=mead,potion;Vacio" gives Pociones with the words mead and potion, and Vacio
        /// with no words.
        /// </summary>
        internal static void CargarPropias(string valor)
        {
            List<Propia> cargadas = new List<Propia>();
            if (!string.IsNullOrEmpty(valor))
            {
                foreach (string entrada in valor.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The limit of 2 keeps any later '=' inside the word part instead of splitting
                    // on it.
                    string[] partes = entrada.Split(new[] { '=' }, 2);
                    Categoria categoria = Categoria.Desde(partes[0]);
                    // Entries whose name gives Categoria.Ninguna are dropped. When a category
                    // repeats, only its first entry is kept.
                    if (!categoria.EsNinguna && !YaEsta(cargadas, categoria)) cargadas.Add(new Propia
                    {
                        Categoria = categoria,
                        Palabras = partes.Length > 1 ? ParseLista(partes[1]) : new string[0]
                    });
                }
            }
            // Replaces the whole array at once. A null or empty value clears every custom
            // category.
            Propias = cargadas.ToArray();
        }

        private static bool YaEsta(List<Propia> lista, Categoria categoria)
        {
            foreach (Propia propia in lista) if (propia.Categoria == categoria) return true;
            return false;
        }

        /// <summary>
        /// Trims each piece, drops empty ones and lowercases the rest. For example, " Wood , ,IRON"
        /// gives ["wood", "iron"]. Lowercasing matters because Coincide compares ordinally against
        /// lowercased internal names.
        /// </summary>
        internal static string[] ParseLista(string valor)
        {
            if (string.IsNullOrEmpty(valor)) return new string[0];
            string[] trozos = valor.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var limpios = new List<string>(trozos.Length);
            foreach (string trozo in trozos)
            {
                string limpio = trozo.Trim();
                if (limpio.Length > 0) limpios.Add(limpio.ToLowerInvariant());
            }
            return limpios.ToArray();
        }

        internal static Categoria DeItem(ItemDrop.ItemData item)
        {
            return DeItem(item, NombreInterno(item));
        }

        internal static Categoria DeItem(ItemDrop.ItemData item, string nombreInterno)
        {
            ItemDrop.ItemData.SharedData shared = item == null ? null : item.m_shared;
            // With no item or no shared data the result is Ninguna, and DeCofre leaves such items
            // out of its count.
            if (shared == null) return Categoria.Ninguna;

            Categoria manual;
            // A manual rule overrides everything below it, including the item type.
            if (ReglasItems.TryObtener(nombreInterno, out manual)) return manual;

            // The order of Propias decides ties. The first custom category with any matching word
            // wins.
            foreach (Propia propia in Propias)
            {
                if (Coincide(nombreInterno, propia.Palabras)) return propia.Categoria;
            }

            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    return Categoria.Municion;

                case ItemDrop.ItemData.ItemType.Consumable:
                case ItemDrop.ItemData.ItemType.Fish:
                    return Categoria.Comida;

                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                    return Categoria.Armas;

                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.Hands:
                case ItemDrop.ItemData.ItemType.Trinket:
                case ItemDrop.ItemData.ItemType.Customization:
                    return Categoria.Armaduras;

                case ItemDrop.ItemData.ItemType.Tool:
                    return Categoria.Herramientas;

                case ItemDrop.ItemData.ItemType.Trophy:
                    return Categoria.Trofeos;

                case ItemDrop.ItemData.ItemType.Material:
                    return DeMaterial(nombreInterno);

                default:
                    // Any other item type counts as ammunition when it has an ammo type, and as
                    // Varios otherwise.
                    return string.IsNullOrEmpty(shared.m_ammoType) ? Categoria.Varios : Categoria.Municion;
            }
        }

        /// Los materiales llegan todos como tipo "Material", asi que se los reparte
        /// por su nombre.
        private static Categoria DeMaterial(string nombre)
        {
            // The order of these checks decides overlaps. A name that matches both a monster word
            // and a hide word goes to Monstruos.
            if (Coincide(nombre, Monstruos)) return Categoria.Monstruos;
            if (Coincide(nombre, Pieles)) return Categoria.Pieles;
            if (Coincide(nombre, Minerales)) return Categoria.Minerales;
            if (Coincide(nombre, Madera)) return Categoria.Madera;
            if (Coincide(nombre, Semillas)) return Categoria.Semillas;
            return Categoria.Materiales;
        }

        internal static string NombreInterno(ItemDrop.ItemData item)
        {
            // The prefab name is preferred over the shared m_name. Both are lowercased, and with
            // neither available the result is an empty string, which Coincide never matches.
            if (item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
            {
                return item.m_dropPrefab.name.ToLowerInvariant();
            }
            return item.m_shared != null && item.m_shared.m_name != null
                ? item.m_shared.m_name.ToLowerInvariant()
                : string.Empty;
        }

        private static bool Coincide(string nombre, string[] lista)
        {
            if (string.IsNullOrEmpty(nombre)) return false;
            foreach (string palabra in lista)
            {
                // This is a case-sensitive substring test, so "wood" also matches "finewood".
                if (nombre.IndexOf(palabra, StringComparison.Ordinal) >= 0) return true;
            }
            return false;
        }

        /// La categoria con mas piezas dentro del cofre.
        internal static Categoria DeCofre(Inventory inventario)
        {
            // A null inventory, or one holding only unclassifiable items, returns Ninguna.
            if (inventario == null) return Categoria.Ninguna;
            var cuenta = new Dictionary<Categoria, int>();
            foreach (ItemDrop.ItemData item in inventario.GetAllItems())
            {
                Categoria categoria = DeItem(item);
                if (categoria == Categoria.Ninguna) continue;
                int actual;
                // The first item of a category stores 1 and each later one adds 1. For example,
                // three Comida items and one Armas item give {Comida: 3, Armas: 1}.
                cuenta[categoria] = cuenta.TryGetValue(categoria, out actual) ? actual + 1 : 1;
            }

            Categoria ganadora = Categoria.Ninguna;
            int mejor = 0;
            foreach (KeyValuePair<Categoria, int> par in cuenta)
            {
                // Only a strictly greater count replaces the current winner, so on a tie the pair
                // met first while enumerating the dictionary wins.
                if (par.Value <= mejor) continue;
                mejor = par.Value;
                ganadora = par.Key;
            }
            return ganadora;
        }

        /// Categoria propia: palabras que cuentan como ella.
        internal sealed class Propia
        {
            internal Categoria Categoria;
            /// <summary>
            /// Starts empty so that Coincide can loop over it even when an entry was loaded without
            /// words.
            /// </summary>
            internal string[] Palabras = new string[0];
        }

        // Las categorias base, fijas. Las que cree el jugador se añaden encima.
        internal static readonly Categoria[] Integradas = new[]
        {
            Categoria.Comida, Categoria.Municion, Categoria.Armas, Categoria.Armaduras,
            Categoria.Herramientas, Categoria.Trofeos, Categoria.Pieles, Categoria.Minerales,
            Categoria.Madera, Categoria.Semillas, Categoria.Monstruos, Categoria.Materiales,
            Categoria.Varios
        };

        // Palabras con que se reparten los materiales.
        internal static string[] Pieles = new string[0];
        /// <summary>
        /// These lists are empty by default, in which case DeMaterial matches nothing and returns
        /// Materiales for every material.
        /// </summary>
        internal static string[] Minerales = new string[0];
        internal static string[] Madera = new string[0];
        internal static string[] Semillas = new string[0];
        internal static string[] Monstruos = new string[0];

        /// Tus propias categorias, cargadas con CargarPropias.
        internal static Propia[] Propias = new Propia[0];
    }
}
