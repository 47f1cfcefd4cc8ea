/*
 * Tests for the nearby-chests window shown beside the open inventory, driven frame by frame
 * through Bucle. Each test opens the inventory, types into the search field and clicks buttons
 * found by label and row. It then checks the text the window draws, the message left in the world,
 * or how often a chest was written. The chests ConMadera and Libre, the player's inventory Mio and
 * the settings helpers Ajustar and Valor are shared by every test. Private static helpers of
 * BuscadorCofres and EstiloValheim that draw no text are reached by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CofreFijo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CofreFijo.Tests
{
    /// <summary>The "Cofres cercanos" window beside the open inventory, and EstiloValheim.</summary>
    public class BuscadorTests : Prueba
    {
        /// <summary>
        /// Every test that reads the window calls this first, and the frame lets the window draw
        /// before Pantalla is read.
        /// </summary>
        private static void Abrir()
        {
            InventoryGui.instance.Show();
            Bucle.Fotograma();
        }

        /// <summary>
        /// Fails the test at once if the Madera row has no such button, instead of failing later on
        /// the message check. After two frames it returns the last message the world recorded.
        /// </summary>
        private string Tomar(string boton)
        {
            Assert.True(Bucle.Clic(boton, "Madera"));
            Bucle.Fotograma(2);
            return mundo.UltimoMensaje;
        }

        /// <summary>
        /// The tests read the chest ZDO's DataRevision as a count of saves and expect it to rise by
        /// one for each take that draws from that chest.
        /// </summary>
        private static uint Escrituras(Container cofre) => cofre.GetComponent<ZNetView>().GetZDO().DataRevision;

        /// <summary>
        /// Calls a private static method by name with a null target. A misspelled name makes
        /// GetMethod return null, so the call throws and the test fails.
        /// </summary>
        private static object Privado(Type tipo, string metodo, params object[] argumentos) =>
            tipo.GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, argumentos);

        [Fact]
        public void AbrirInventario_MuestraLaVentanaYSuResumen()
        {
            Abrir();
            // Before anything is typed, the window shows only its header, the empty search line,
            // the summary of chests in range and a hint.
            Assert.Contains("Cofres cercanos | [–]\nBuscar: | «» | [Borrar]\n1 objeto distinto en 2 cofres a menos de 20 m\n"
                            + "Escribe arriba para buscar en los cofres.", Pantalla);

            // The summary follows both the contents and the range setting: with the wood gone,
            // both chests within 20 m are empty; at 5 m one chest is left; at 1 m none is in
            // reach.
            mundo.ConMadera.GetInventory().GetAllItems().Clear();
            Bucle.Fotograma(11);
            Assert.Contains("Los 2 cofres a menos de 20 m están vacíos", Pantalla);
            Ajustar("2 - General", "Rango", 5f);
            Bucle.Fotograma(11);
            Assert.Contains("El cofre a menos de 5 m está vacío", Pantalla);
            Ajustar("2 - General", "Rango", 1f);
            Bucle.Fotograma(11);
            Assert.Contains("No hay cofres a menos de 1 m a los que tengas acceso", Pantalla);

            // Hiding the inventory takes the window with it, so nothing is drawn.
            InventoryGui.instance.Hide();
            Bucle.Fotograma();
            Assert.Empty(Bucle.Pantalla);
        }

        [Fact]
        public void Escribir_ListaPorNombreOInternoUnaFilaPorCalidad()
        {
            // A quality-2 stack gets a row of its own. With Libre's 5 wood, the quality-1 Madera
            // row reads 25 in 2 chests, so ConMadera holds 20.
            ItemDrop.ItemData calidad2 = mundo.Item("Wood", 3);
            calidad2.m_quality = 2;
            mundo.ConMadera.GetInventory().AddItem(calidad2);
            mundo.Libre.GetInventory().AddItem(mundo.Item("ArrowWood", 10));
            mundo.Libre.GetInventory().AddItem(mundo.Item("Wood", 5));
            Abrir();

            // "wood" finds the arrows through their internal name ArrowWood even though the shown
            // name is Flecha de madera. Rows come in order of shown name.
            Bucle.Escribir("wood");
            Bucle.Fotograma();
            Assert.EndsWith("3 objetos distintos en 2 cofres a menos de 20 m\nFlecha de madera | 10 en 1 cofre | [1] | [Pila] | [Todo]\n"
                            + "Madera | 25 en 2 cofres | [1] | [Pila] | [Todo]\nMadera (calidad 2) | 3 en 1 cofre | [1] | [Pila] | [Todo]", Pantalla);

            // Escribir appends to the field, as the later "flechax" shows, so the field is cleared
            // before a new word is typed.
            Bucle.Clic("Borrar");
            Bucle.Escribir("flecha");
            Bucle.Fotograma();
            Assert.EndsWith("a menos de 20 m\nFlecha de madera | 10 en 1 cofre | [1] | [Pila] | [Todo]", Pantalla);
            Bucle.Escribir("x");
            Bucle.Fotograma();
            Assert.EndsWith("Nada coincide con \"flechax\"", Pantalla);
        }

        [Fact]
        public void Botones_TraenDeVariosCofresYGuardanCadaUnoUnaVez()
        {
            mundo.Libre.GetInventory().AddItem(mundo.Item("Wood", 60));
            Abrir();
            Bucle.Escribir("wood");
            Bucle.Fotograma();

            Assert.Equal("Tomaste 1 Madera", Tomar("1"));
            Assert.Equal(1u, Escrituras(mundo.ConMadera));
            Assert.Equal("Tomaste 50 Madera", Tomar("Pila"));
            // Each chest is written once per take that touches it: ConMadera reaches revision 2
            // after two takes, and Libre stays at 1 although Pila drew from both chests.
            Assert.Equal(2u, Escrituras(mundo.ConMadera));
            Assert.Equal(1u, Escrituras(mundo.Libre));
            Assert.Equal("$item_wood x19 @0,0, $item_wood x10 @1,0", mundo.Libre.GetInventory().ToString());
            Assert.Contains("Madera | 29 en 1 cofre", Pantalla);
            Assert.Equal("Tomaste 29 Madera", Tomar("Todo"));
            Assert.Equal("$item_wood x50 @0,0, $item_wood x30 @1,0", Mio.ToString());
        }

        [Fact]
        public void Tomar_CabeEnParteNoCabeOYaNoEsta()
        {
            mundo.ConMadera.GetInventory().AddItem(mundo.Item("Wood", 50));
            Poner("Wood", 45, 0, 0);
            for (int x = 1; x < 32; x++) Poner("Stone", 50, x % 8, x / 8);
            Abrir();
            Bucle.Escribir("wood");
            Bucle.Fotograma();

            Assert.Equal("Solo cabían 5 Madera en tu inventario", Tomar("Todo"));
            Assert.Equal(65, mundo.ConMadera.GetInventory().GetAllItems().Sum(i => i.m_stack));
            // With the wood stack full and no free slot, even a single item does not fit.
            Assert.Equal("No te cabe en el inventario", Tomar("1"));

            // Freeing a stone slot restores room, so the next message comes from the emptied chest
            // rather than from lack of space. The row is still the one drawn before the chest was
            // cleared.
            Mio.RemoveItem(Mio.GetAllItems()[1]);
            mundo.ConMadera.GetInventory().GetAllItems().Clear();
            Assert.Equal("Ya no está: alguien lo sacó o abrió ese cofre", Tomar("Todo"));
        }

        [Fact]
        public void Cofres_SinTumbasNiAjenosYSoloVinculadosSiSePide()
        {
            // The tombstone and the private chest made with Cofre are left out, while the private
            // chest made with Construir is kept. That leaves wood and club in 3 chests.
            mundo.Cofre("Tumba", 5f).gameObject.AddComponent<TombStone>().GetComponent<Container>().GetInventory().AddItem(mundo.Item("Resin", 1));
            Container ajeno = mundo.Cofre("Ajeno", 6f);
            ajeno.m_privado = true;
            ajeno.GetInventory().AddItem(mundo.Item("Stone", 1));
            Container propio = mundo.Construir("Propio", 7f);
            propio.m_privado = true;
            propio.GetInventory().AddItem(mundo.Item("Club", 1));
            Vinculo.Marcar(mundo.ConMadera, false);
            Abrir();
            Assert.Contains("2 objetos distintos en 3 cofres", Pantalla);

            // With SoloVinculados on, only the chest marked by Vinculo.Marcar is searched, leaving
            // its wood.
            Ajustar("7 - Buscador de cofres", "SoloVinculados", true);
            Bucle.Fotograma(11);
            Assert.Contains("1 objeto distinto en 1 cofre ", Pantalla);
        }

        [Fact]
        public void Minimizar_YAlCerrarGuardaPosicionYEstado()
        {
            Ajustar("7 - Buscador de cofres", "Posicion", Valor<Vector2>("7 - Buscador de cofres", "Posicion"));
            Ajustar("7 - Buscador de cofres", "Minimizado", false);
            Abrir();
            // The position before any drag, compared later with the saved one.
            Vector2 antes = CofreFijoPlugin.Instancia.BuscadorPosicion;
            // Minimising leaves only the header with a [+] button; the search line disappears.
            Bucle.Clic("–");
            Bucle.Fotograma();
            Assert.Contains("Cofres cercanos | [+]", Pantalla);
            Assert.DoesNotContain("Buscar:", Pantalla);
            Bucle.Arrastrar("Cofres cercanos", new Vector2(-100f, 40f));
            Bucle.Fotograma();
            // The first drawn line names the window's position, so it records where the drag left
            // the window.
            string cabecera = Bucle.Pantalla[0];

            // Closing the inventory saves both the minimised state and the dragged position. The
            // header captured before closing starts with exactly the saved position.
            InventoryGui.instance.Hide();
            Bucle.Fotograma();
            Vector2 guardada = Valor<Vector2>("7 - Buscador de cofres", "Posicion");
            Assert.True(Valor<bool>("7 - Buscador de cofres", "Minimizado"));
            Assert.NotEqual(antes, guardada);
            Assert.StartsWith("== ventana en " + guardada, cabecera);

            // Reopening restores the same position and the minimised state, and [+] expands the
            // window again.
            Abrir();
            Assert.Equal(cabecera, Bucle.Pantalla[0]);
            Assert.Contains("[+]", Pantalla);
            Bucle.Clic("+");
            Bucle.Fotograma();
            Assert.Contains("Cofres cercanos | [–]\nBuscar:", Pantalla);
        }

        [Fact]
        public void PosicionInicial_CentradaSinGuardarYDentroDeLaPantalla()
        {
            // A saved (-1,-1) counts as nothing saved and gives the centred (725, 260). A position
            // past the screen edge is pulled back to (1450, 1020). One inside the screen is used
            // as it is.
            Abrir();
            Ajustar("7 - Buscador de cofres", "Posicion", new Vector2(-1f, -1f));
            Assert.Equal(new Vector2(725f, 260f), Privado(typeof(BuscadorCofres), "PosicionInicial"));
            Ajustar("7 - Buscador de cofres", "Posicion", new Vector2(5000f, 3000f));
            Assert.Equal(new Vector2(1450f, 1020f), Privado(typeof(BuscadorCofres), "PosicionInicial"));
            Ajustar("7 - Buscador de cofres", "Posicion", new Vector2(100f, 200f));
            Assert.Equal(new Vector2(100f, 200f), Privado(typeof(BuscadorCofres), "PosicionInicial"));
        }

        [Fact]
        public void Foco_ElChatLoTieneYElJugadorNoSeMueveHastaSoltarlo()
        {
            Abrir();
            // W stays held throughout; while the search field has focus, the player must not move.
            Bucle.Mantener(KeyCode.W, true);
            try
            {
                Bucle.Escribir("s");
                Bucle.Fotograma();
                float z = mundo.Jugador.transform.position.z;
                Bucle.Fotograma(3);
                Assert.True(Chat.instance.HasFocus());
                Assert.Equal(z, mundo.Jugador.transform.position.z);

                // Enter, Escape and a click far from the window each take focus off the field.
                // Typing nothing first gives the field focus again without changing its text.
                foreach (Action soltar in new Action[] { () => Bucle.Pulsar(KeyCode.Return), () => Bucle.Pulsar(KeyCode.Escape), () => Bucle.ClicEn(new Vector2(1f, 1f)) })
                {
                    Bucle.Escribir("");
                    Bucle.Fotograma();
                    Assert.True(Chat.instance.HasFocus());
                    soltar();
                    Bucle.Fotograma();
                    Assert.False(Chat.instance.HasFocus());
                }
                // Once focus is released, the held W moves the player forward again.
                Assert.True(mundo.Jugador.transform.position.z > z);
            }
            finally
            {
                // Released in finally, so a failed assertion does not leave W held for the tests
                // that follow.
                Bucle.Mantener(KeyCode.W, false);
            }
        }

        [Fact]
        public void Estilo_CopiaElDelInventarioOSeQuedaConElDeUnity()
        {
            // Resets EstiloValheim's cached state so the style is looked up again. With no
            // inventory panel to copy from, the window falls back to the Unity skin.
            foreach (string campo in new[] { "_intentado", "_recursosListos", "<Listo>k__BackingField" })
                typeof(EstiloValheim).GetField(campo, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            RectTransform panel = InventoryGui.instance.m_container;
            InventoryGui.instance.m_container = null;
            Abrir();
            Assert.StartsWith("== ventana en", Bucle.Pantalla[0]);
            Assert.EndsWith("skin Unity ==", Bucle.Pantalla[0]);

            // With the panel back, the next frame looks the style up again, logs what it copied
            // from the inventory and draws with a copy of the skin.
            InventoryGui.instance.m_container = panel;
            TextWriter consola = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            try { Bucle.Fotograma(); }
            finally { System.Console.SetOut(consola); }
            Assert.Contains("[CofreFijo] Estilo del buscador: fondo Container [woodpanel_container", log.ToString());
            Assert.Contains("casilla Element [item_bkg", log.ToString());
            Assert.Contains("fuentes Norse / Averia", log.ToString());
            Assert.EndsWith("skin Unity(Clone) ==", Bucle.Pantalla[0]);
            Assert.Equal("(2, 3, 4, 1)", EstiloValheim.Ventana.border.ToString());
        }

        [Fact]
        public void FondoDelPanel_LaMayorImagenValidaYSuBordeEnOrdenDeGUIStyle()
        {
            // The panel is 400 x 600. Each of the first five images is passed over: the shadow, a
            // Simple one, a translucent one, a disabled one and a much smaller one. So no
            // background is found.
            var panel = (RectTransform)new GameObject("Panel", typeof(RectTransform)).transform;
            panel.rect = new Rect(0, 0, 400, 600);
            Image Imagen(string sprite, float ancho, float alto, Image.Type tipo = Image.Type.Sliced, float alfa = 1f, bool activa = true)
            {
                GameObject go = new GameObject(sprite, typeof(RectTransform));
                go.transform.parent = panel;
                ((RectTransform)go.transform).rect = new Rect(0, 0, ancho, alto);
                Image imagen = go.AddComponent<Image>();
                imagen.sprite = new Sprite(sprite, new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector4(10, 5, 12, 8));
                imagen.type = tipo;
                imagen.color = new Color(1f, 1f, 1f, alfa);
                imagen.enabled = activa;
                return imagen;
            }
            try
            {
                Imagen("bkg_shadow", 500, 700);
                Imagen("plano", 450, 650, Image.Type.Simple);
                Imagen("translucido", 450, 650, alfa: 0.3f);
                Imagen("apagado", 450, 650, activa: false);
                Imagen("pequeno", 200, 200);
                Assert.Null(Privado(typeof(EstiloValheim), "FondoDelPanel", panel));
                // Of the two images added next, the larger one, 410 x 600, is chosen.
                Imagen("madera", 400, 600, Image.Type.Tiled);
                Image elegida = Imagen("madera_grande", 410, 600);

                Assert.Same(elegida, Privado(typeof(EstiloValheim), "FondoDelPanel", panel));
                // Unity gives a sprite border as (left, bottom, right, top) = (10, 5, 12, 8).
                // Borde reorders it into RectOffset's left, right, top, bottom, giving (10, 12, 8,
                // 5).
                RectOffset borde = (RectOffset)Privado(typeof(EstiloValheim), "Borde", elegida.sprite);
                Assert.Equal("(10, 12, 8, 5)", borde.ToString());
            }
            finally
            {
                // The panel and its child images are destroyed even when an assertion fails, so
                // they do not stay in the scene.
                UnityEngine.Object.Destroy(panel.gameObject);
            }
        }
    }
}
