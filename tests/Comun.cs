/*
 * Base class for the plugin tests: each test gets a fresh example world, puts items into the
 * player's inventory at grid cells, simulates key presses and reads back the last message the
 * world recorded. Ajustar saves a setting's previous value before changing it, and Dispose closes
 * the category window if a test left it open, undoes the setting changes newest first, then
 * disposes the world.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using CofreFijo;
using Ejemplo;
using UnityEngine;
using Xunit;

// The plugin keeps static state, as it does in the game: one plugin for the whole run, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CofreFijo.Tests
{
    /// <summary>Each test gets the example's world, and leaves the settings it changed as they were.</summary>
    public abstract class Prueba : IDisposable
    {
        protected readonly Mundo mundo = new Mundo();
        private readonly List<Action> _deshacer = new List<Action>();

        protected Inventory Mio => mundo.Jugador.GetInventory();

        protected ItemDrop.ItemData Poner(string prefab, int cantidad, int x, int y)
        {
            ItemDrop.ItemData item = mundo.Item(prefab, cantidad);
            Mio.AddItem(item, new Vector2i(x, y));
            return item;
        }

        protected string Pulsar(KeyCode tecla)
        {
            Mundo.Pulsar(tecla);
            return mundo.UltimoMensaje;
        }

        protected static string Pantalla => string.Join("\n", Bucle.Pantalla);

        protected static T Valor<T>(string seccion, string clave) => Mundo.Ajuste<T>(seccion, clave).Value;

        protected void Ajustar<T>(string seccion, string clave, T valor)
        {
            ConfigEntry<T> entrada = Mundo.Ajuste<T>(seccion, clave);
            T antes = entrada.Value;
            // Inserting at the front replays the undo steps in reverse. For example, setting X to
            // 5 and then to 7 restores 5 first and then the original value, so the original is
            // what remains.
            _deshacer.Insert(0, () => entrada.Value = antes);
            entrada.Value = valor;
        }

        public void Dispose()
        {
            if (VentanaCategorias.Abierta) VentanaCategorias.Cerrar();
            _deshacer.ForEach(a => a());
            mundo.Dispose();
        }
    }

    public class CargaTests : Prueba
    {
        [Fact]
        public void Cargar_EnlazaLaConfigYParcheaElJuego()
        {
            // Loading binds the plugin instance, and the range setting reads 20 before any test
            // changes it. An unlinked chest's hover text has no tag until Marcar links it.
            Assert.Same(Mundo.Plugin, CofreFijoPlugin.Instancia);
            Assert.Equal(20f, Valor<float>("2 - General", "Rango"));
            Assert.Equal("Cofre libre\n[E] Abrir", mundo.Libre.GetHoverText());

            Vinculo.Marcar(mundo.Libre, true);

            Assert.EndsWith("[CofreFijo] vinculado - libre</color>", mundo.Libre.GetHoverText());
        }
    }
}
