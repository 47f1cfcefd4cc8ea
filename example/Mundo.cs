/*
 * Builds a small playable world for the plugin and tears it down again. CargarPlugin creates the
 * plugin once and keeps it in a static property, so every Mundo and every Ajuste call share one
 * plugin and one config. The constructor registers item prefabs in ObjectDB and Localization, then
 * creates the game's singletons, the local player and three chests. Every object made through
 * Objeto is recorded, so Dispose can destroy it and clear the static instances, leaving only the
 * plugin. Item and Cofre let the host add stacks and chests later, and Pulsar runs a frame for a
 * key.
 */
using System;
using Consola = System.Console;
using System.Collections.Generic;
using BepInEx.Configuration;
using CofreFijo;
using UnityEngine;

namespace Ejemplo
{
    /// <summary>
    /// The part of BepInEx and of the game that the example plays: it loads the plugin as BepInEx
    /// does (once), builds a small world through the stand-ins and prints what each step left.
    /// </summary>
    public sealed class Mundo : IDisposable
    {
        /// <summary>
        /// Set only by CargarPlugin and never cleared, so it outlives each Mundo; Ajuste reads it
        /// and throws a NullReferenceException if called before the plugin is loaded.
        /// </summary>
        public static CofreFijoPlugin Plugin { get; private set; }

        public readonly Player Jugador;
        public readonly Container ConMadera, Libre, Lejos;
        /// <summary>
        /// Every chest made by Cofre or Construir, in creation order; Imprimir prints them in that
        /// order after the player's inventory.
        /// </summary>
        public readonly List<Container> Cofres = new List<Container>();
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        /// <summary>
        /// Dispose destroys the objects listed here; the plugin's own object is created directly in
        /// CargarPlugin, so it is not listed and survives.
        /// </summary>
        private readonly List<GameObject> _objetos = new List<GameObject>();

        /// <summary>BepInEx: a GameObject, and AddComponent of the class with [BepInPlugin].</summary>
        public static CofreFijoPlugin CargarPlugin()
        {
            // The first call creates the object and the plugin, and later calls return that same
            // plugin; the constructor calls it too, so a world can be built without loading first.
            return Plugin ?? (Plugin = new GameObject("BepInEx_Manager").AddComponent<CofreFijoPlugin>());
        }

        /// <summary>A setting of the loaded plugin, as its config file holds it.</summary>
        public static ConfigEntry<T> Ajuste<T>(string seccion, string clave) => Plugin.Config.Bind(seccion, clave, default(T), "");

        public Mundo()
        {
            CargarPlugin();
            // The other mod is loaded too, empty, as BepInEx loads every plugin it finds.
            ExtraSlots.API.Ranuras.Clear();
            // Localization and ObjectDB must exist before the Prefab calls, which add a word to
            // one and an item to the other.
            Localization.instance = new Localization();
            ObjectDB.instance = Objeto("ObjectDB").AddComponent<ObjectDB>();
            // For "Wood" this gives the internal name "$item_wood", the word "item_wood" shown as
            // "Madera", and stacks of at most 50.
            Prefab("Wood", "Madera", ItemDrop.ItemData.ItemType.Material, 50);
            Prefab("Resin", "Resina", ItemDrop.ItemData.ItemType.Material, 50);
            Prefab("Stone", "Piedra", ItemDrop.ItemData.ItemType.Material, 50);
            Prefab("DeerHide", "Cuero de ciervo", ItemDrop.ItemData.ItemType.Material, 50);
            Prefab("ArrowWood", "Flecha de madera", ItemDrop.ItemData.ItemType.Ammo, 100);
            Prefab("CookedMeat", "Carne cocinada", ItemDrop.ItemData.ItemType.Consumable, 20);
            Prefab("MeadHealthMinor", "Hidromiel de vida menor", ItemDrop.ItemData.ItemType.Consumable, 10);
            Prefab("TrophyDeer", "Trofeo de ciervo", ItemDrop.ItemData.ItemType.Trophy, 20);
            Prefab("Club", "Garrote", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1);
            Prefab("HelmetLeather", "Casco de cuero", ItemDrop.ItemData.ItemType.Helmet, 1);

            // These objects are not kept in fields; Dispose destroys them through _objetos and
            // clears Chat.instance, MessageHud.instance and InventoryGui.instance.
            Objeto("Chat").AddComponent<Chat>();
            Objeto("MessageHud").AddComponent<MessageHud>();
            Objeto("InventoryGui").AddComponent<InventoryGui>();
            Objeto("GameCamera").AddComponent<GameCamera>();
            Game.instance = Objeto("Game").AddComponent<Game>();
            // Construir reads this ID back to record who built a chest.
            Game.instance.m_playerProfile.m_playerID = 1;
            Jugador = Player.m_localPlayer = Objeto("Jugador").AddComponent<Player>();

            // Chests at 4, 8 and 30 along x; only the first starts with items, 20 Wood.
            ConMadera = Cofre("Cofre de madera", 4f);
            ConMadera.GetInventory().AddItem(Item("Wood", 20));
            Libre = Cofre("Cofre libre", 8f);
            Lejos = Cofre("Cofre lejano", 30f);
        }

        private GameObject Objeto(string nombre)
        {
            GameObject go = new GameObject(nombre);
            _objetos.Add(go);
            return go;
        }

        /// <summary>
        /// Makes one item prefab whose data carries the name, type, stack limit and a 32 by 32
        /// icon, with its drop prefab pointing back at itself. A repeated name replaces the
        /// _prefabs entry, while both objects stay in ObjectDB's list.
        /// </summary>
        private void Prefab(string nombre, string visible, ItemDrop.ItemData.ItemType tipo, int pila)
        {
            GameObject prefab = Objeto(nombre);
            ItemDrop.ItemData datos = prefab.AddComponent<ItemDrop>().m_itemData;
            datos.m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = "$item_" + nombre.ToLowerInvariant(), m_itemType = tipo, m_maxStackSize = pila,
                m_icons = new[] { new Sprite(nombre, new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector4()) }
            };
            datos.m_dropPrefab = prefab;
            Localization.instance.AddWord("item_" + nombre.ToLowerInvariant(), visible);
            ObjectDB.instance.m_items.Add(prefab);
            _prefabs[nombre] = prefab;
        }

        /// <summary>A new stack of the ObjectDB's item, as the game spawns it.</summary>
        public ItemDrop.ItemData Item(string prefab, int cantidad)
        {
            // Takes the prefab's item data through Clone and sets only the amount on the result; a
            // name never passed to Prefab throws KeyNotFoundException.
            ItemDrop.ItemData item = _prefabs[prefab].GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = cantidad;
            return item;
        }

        /// <summary>A chest (Container, ZNetView, Piece) this many metres in front of the player.</summary>
        public Container Cofre(string nombre, float distancia)
        {
            GameObject go = Objeto(nombre);
            // Only x comes from distancia; y and z stay 0.
            go.transform.position = new Vector3(distancia, 0f, 0f);
            Container cofre = go.AddComponent<Container>();
            cofre.m_name = nombre;
            go.AddComponent<ZNetView>();
            go.AddComponent<Piece>();
            Cofres.Add(cofre);
            return cofre;
        }

        /// <summary>The player builds a chest: the game records the builder on the piece.</summary>
        public Container Construir(string nombre, float distancia)
        {
            Container cofre = Cofre(nombre, distancia);
            // Only chests made this way get a creator; chests from Cofre have none set.
            cofre.GetComponent<Piece>().SetCreator(Game.instance.GetPlayerProfile().GetPlayerID());
            return cofre;
        }

        /// <summary>
        /// The key is down in this one frame's Input, and its KeyDown event reaches this frame's
        /// OnGUI; Bucle clears it before the next frame.
        /// </summary>
        public static void Pulsar(KeyCode tecla)
        {
            Bucle.Pulsar(tecla);
            Bucle.Fotograma();
        }

        /// <summary>
        /// Null until some centre message has been shown.
        /// </summary>
        public string UltimoMensaje => MessageHud.instance.m_mensajes.Count == 0 ? null
            : MessageHud.instance.m_mensajes[MessageHud.instance.m_mensajes.Count - 1];

        public void Imprimir()
        {
            Consola.WriteLine("    jugador: " + Jugador.GetInventory());
            foreach (Container cofre in Cofres)
                Consola.WriteLine("    " + cofre.m_name + ": " + cofre.GetInventory());
        }

        public static void ImprimirPantalla()
        {
            foreach (string linea in Bucle.Pantalla) Consola.WriteLine("    | " + linea);
        }

        /// <summary>Leaves the game as it was before the world: only the plugin stays loaded.</summary>
        public void Dispose()
        {
            // Objects made outside Objeto, the plugin's among them, are left alone.
            foreach (GameObject go in _objetos) UnityEngine.Object.Destroy(go);
            Player.m_localPlayer = null;
            InventoryGui.instance = null;
            ObjectDB.instance = null;
            Chat.instance = null;
            MessageHud.instance = null;
            Game.instance = null;
            Localization.instance = null;
            Menu.m_visible = false;
            ExtraSlots.API.Ranuras.Clear();
            // One more frame runs the behaviours still alive, the plugin included, with the
            // cleared state.
            Bucle.Fotograma();
        }
    }
}
