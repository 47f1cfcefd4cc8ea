using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ItemData = ItemDrop.ItemData;

namespace CofreFijo
{
    /// <summary>
    /// Puente opcional al mod de slots extra (ExtraSlots). CofreFijo solo LEE
    /// la lista de items que tienen su efecto equipado; no depende del mod: si
    /// no esta instalado (o su lista viene vacia) el metodo no hace nada y no
    /// se cambia ninguna regla.
    ///
    /// Lo localizo por reflexion para no referenciar el ensamblado del otro mod
    /// en tiempo de compilacion.
    /// </summary>
    internal static class SlotsExternos
    {
        private const string NombreEnsamblado = "ExtraSlots";
        private const string NombreTipo = "ExtraSlots.API";
        private const string NombreMetodo = "GetAllExtraSlotsItems";

        private static bool _buscado;
        private static MethodInfo _metodo;

        /// <summary>True si hay algo que consultar.</summary>
        internal static bool Disponible { get { return Metodo != null; } }

        private static MethodInfo Metodo
        {
            get
            {
                // The lookup runs once, and a null result is cached too, so a mod loaded after the
                // first query is never found.
                if (!_buscado)
                {
                    _buscado = true;
                    _metodo = Localizar();
                }
                return _metodo;
            }
        }

        /// <summary>
        /// Only the first loaded assembly with this name is tried for the method; if it lacks the
        /// type, the search goes on, and a missing method gives null.
        /// </summary>
        private static MethodInfo Localizar()
        {
            try
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.GetName().Name != NombreEnsamblado) continue;
                    Type tipo = asm.GetType(NombreTipo);
                    if (tipo == null) continue;
                    return tipo.GetMethod(NombreMetodo,
                        BindingFlags.Public | BindingFlags.Static);
                }
            }
            catch { /* sin el mod: nada que hacer */ }
            return null;
        }

        /// <summary>
        /// Instancias de item que tienen equipado algun efecto del mod de
        /// slots extra. Vacio si el mod no esta o aun no hay nada.
        /// </summary>
        internal static HashSet<ItemData> ItemsEnSlots()
        {
            // A new set on every call, so callers may change it freely; when the mod is missing it
            // is empty.
            var destino = new HashSet<ItemData>();
            MethodInfo metodo = Metodo;
            if (metodo == null) return destino;

            try
            {
                // El resultado se recorre como IEnumerable sin necesitar su tipo.
                object resultado = metodo.Invoke(null, null);
                // Any result that is not IEnumerable is read as "no items", not as an error.
                if (!(resultado is IEnumerable lista)) return destino;

                foreach (object entrada in lista)
                {
                    // Entries of any other type are skipped without failing the whole list.
                    if (entrada is ItemData item) destino.Add(item);
                }
            }
            catch { /* si el mod cambia su API, degradamos a "no lo sabemos" */ }

            return destino;
        }
    }
}
