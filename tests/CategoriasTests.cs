/*
 * Tests for the F6 item-category window and for the parsing of the category settings. The window
 * lists every ObjectDB item with its category, filters by search, and lets the player pick a
 * category by hand or return it to automatic. Each manual pick is stored in the "6 - Reglas por
 * item" setting, which the J send follows too. Other tests change the settings at run time and
 * check what Categorias, ReglasItems and Categoria keep, drop and treat as equal.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using CofreFijo;
using Ejemplo;
using UnityEngine;
using Xunit;

namespace CofreFijo.Tests
{
    /// <summary>The F6 window, the category settings and the parsing they rest on.</summary>
    public class CategoriasTests : Prueba
    {
        private const string Elegidas = "CategoriasElegidas";

        /// <summary>Opens the window with an empty search, as the field keeps its text between openings.</summary>
        private static void AbrirVentana()
        {
            Mundo.Pulsar(KeyCode.F6);
            Bucle.Clic("Limpiar");
            Bucle.Fotograma();
        }

        /// <summary>
        /// Item rows are the lines with a [Cambiar] button, or [Cancelar] while that row's picker
        /// is open. Other lines are headers, picker buttons or messages.
        /// </summary>
        private static string[] Filas => Bucle.Pantalla.Where(l => l.Contains("[Cambiar]") || l.Contains("[Cancelar]")).ToArray();

        /// <summary>
        /// Fails the test if the button is not drawn, then runs a frame so the click takes effect
        /// before the screen is read.
        /// </summary>
        private static void Clic(string boton, string fila = null)
        {
            Assert.True(Bucle.Clic(boton, fila));
            Bucle.Fotograma();
        }

        [Fact]
        public void F6_ListaCadaItemOrdenadoYSeCierraConF6CerrarOEscape()
        {
            AbrirVentana();
            Assert.StartsWith("== CofreFijo - Categorías de items", Bucle.Pantalla[0]);
            Assert.EndsWith("» | [Limpiar] | 0 manuales | [Cerrar]", Bucle.Pantalla[1]);
            // The test world has ten items. A row shows the shown name, internal name and
            // category, with [gris] marking a category set automatically. Rows are sorted without
            // regard to case.
            Assert.Equal(10, Filas.Length);
            Assert.Equal("Carne cocinada | cookedmeat | Comida [gris] | [Cambiar]", Filas[0]);
            Assert.Equal("Trofeo de ciervo | trophydeer | Trofeos [gris] | [Cambiar]", Filas[9]);
            Assert.Equal(Filas.OrderBy(f => f, System.StringComparer.OrdinalIgnoreCase), Filas);

            // F6 toggles, so a second press closes the window and nothing is drawn.
            Mundo.Pulsar(KeyCode.F6);
            Assert.Empty(Bucle.Pantalla);
            AbrirVentana();
            Clic("Cerrar");
            Assert.False(VentanaCategorias.Abierta);
            AbrirVentana();
            Mundo.Pulsar(KeyCode.Escape);
            Assert.False(VentanaCategorias.Abierta);
        }

        [Fact]
        public void F6_SinObjectDBLoDiceYReintentaAlReabrir()
        {
            ((IList)typeof(VentanaCategorias).GetField("Items", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            ObjectDB db = ObjectDB.instance;
            ObjectDB.instance = null;
            AbrirVentana();
            Assert.Equal("No pude leer la lista de items. Entra a un mundo y vuelve a abrir.", Bucle.Pantalla[2]);
            Mundo.Pulsar(KeyCode.F6);
            ObjectDB.instance = db;
            AbrirVentana();
            Assert.Equal(10, Filas.Length);
        }

        [Fact]
        public void Buscar_FiltraPorNombreVisibleOInterno()
        {
            AbrirVentana();
            // "cuero" matches shown names, while "STONE" matches the internal name stone
            // regardless of case.
            Bucle.Escribir("cuero");
            Bucle.Fotograma();
            Assert.Equal(new[] { "Casco de cuero", "Cuero de ciervo" }, Filas.Select(f => f.Split(" | ")[0]));
            Clic("Limpiar");
            Bucle.Escribir("STONE");
            Bucle.Fotograma();
            Assert.Equal("Piedra | stone | Minerales [gris] | [Cambiar]", Filas.Single());
            // Escribir appends, so the field now holds STONEx and the message quotes it.
            Bucle.Escribir("x");
            Bucle.Fotograma();
            Assert.Equal("Ningún item coincide con \"STONEx\"", Bucle.Pantalla.Last());
        }

        [Fact]
        public void Cambiar_FijaLaCategoriaQueUsaElEnvioYAutoLaQuita()
        {
            // Starts with no manual rules, so the stored string holds only what this test picks.
            Ajustar("6 - Reglas por item", Elegidas, "");
            AbrirVentana();
            Clic("Cambiar", "Garrote");
            Clic("Varios");
            Clic("Cambiar", "Cuero de ciervo");
            // The picker draws the categories six to a line; the lines starting with Comida,
            // Pieles and Varios hold 6, 6 and 1 buttons.
            string[] botones = Bucle.Pantalla.Where(l => l.StartsWith("[Comida]") || l.StartsWith("[Pieles]") || l.StartsWith("[Varios]")).ToArray();
            Assert.Equal(new[] { 6, 6, 1 }, botones.Select(l => l.Split(" | ").Length));
            Clic("Armaduras");

            // A manual pick drops the [gris] mark and adds [Auto]. Rules are stored as internal
            // name=category pairs joined by semicolons.
            Assert.Contains("Cuero de ciervo | deerhide | Armaduras | [Cambiar] | [Auto]", Filas);
            Assert.Contains("2 manuales", Bucle.Pantalla[1]);
            Assert.Equal("club=Varios;deerhide=Armaduras", Valor<string>("6 - Reglas por item", Elegidas));

            // With the window closed, Libre is linked and a deer hide is put in the player's slot
            // 0,1. After J, the chest's contents are classed Armaduras, following the manual rule.
            Mundo.Pulsar(KeyCode.F6);
            Vinculo.Marcar(mundo.Libre, true);
            Poner("DeerHide", 5, 0, 1);
            Mundo.Pulsar(KeyCode.J);
            Assert.Equal(Categoria.Armaduras, Categorias.DeCofre(mundo.Libre.GetInventory()));

            AbrirVentana();
            // Auto deletes the rule, leaving only club, and the row falls back to its automatic
            // category Pieles.
            Clic("Auto", "Cuero de ciervo");
            Assert.Equal("club=Varios", Valor<string>("6 - Reglas por item", Elegidas));
            Assert.Contains("Cuero de ciervo | deerhide | Pieles [gris] | [Cambiar]", Filas);
        }

        [Fact]
        public void VentanaAbierta_SinMovimientoConCursorLibreYSinTeclasDelMundo()
        {
            // While the window is open, the held W does not move the player, the cursor is free
            // and visible, and J leaves no message. Closing locks the cursor and lets the player
            // move.
            Vinculo.Marcar(mundo.ConMadera, true);
            Poner("Wood", 10, 0, 1);
            Bucle.Mantener(KeyCode.W, true);
            try
            {
                Mundo.Pulsar(KeyCode.F6);
                Mundo.Pulsar(KeyCode.J);
                Bucle.Fotograma(3);
                Assert.Equal(0f, mundo.Jugador.transform.position.z);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                Assert.True(Cursor.visible);
                Assert.Null(mundo.UltimoMensaje);

                Mundo.Pulsar(KeyCode.F6);
                Bucle.Fotograma();
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                Assert.True(mundo.Jugador.transform.position.z > 0f);
            }
            finally
            {
                Bucle.Mantener(KeyCode.W, false);
            }
        }

        [Fact]
        public void Configuracion_EnMarchaRecolocaLosItems()
        {
            // Settings changed at run time reach the open window. The custom Pociones words catch
            // the mead, trophydeer's rule points at the custom Gemas, and the picker's last line
            // lists Varios followed by the custom categories.
            Ajustar("4 - Categorias", "Madera", "wood,log");
            Ajustar("5 - Categorias propias", "Propias", "Pociones=mead,potion;Gemas");
            Ajustar("6 - Reglas por item", Elegidas, "trophydeer=Gemas");
            AbrirVentana();
            Clic("Cambiar", "Resina");

            Assert.Contains("Resina | resin | Materiales [gris] | [Cancelar]", Filas);
            Assert.Contains("Hidromiel de vida menor | meadhealthminor | Pociones [gris] | [Cambiar]", Filas);
            Assert.Contains("Trofeo de ciervo | trophydeer | Gemas | [Cambiar] | [Auto]", Filas);
            Assert.Contains("[Varios] | [Pociones] | [Gemas]", Bucle.Pantalla);
        }

        [Fact]
        public void Propias_UnIgualSeparaElNombreYLasRepetidasOVaciasNoCuentan()
        {
            // Trace: Gemas has no '=' and so no words. Pociones splits at the first '=' only,
            // giving mead and potion=x, trimmed and lowercased. Empty and blank entries and
            // "=sin", which has no name, are skipped. "gemas=gem" repeats Gemas regardless of
            // case, so the first Gemas, with no words, is kept.
            Ajustar("5 - Categorias propias", "Propias", "Gemas;Pociones= Mead ,potion=x;;gemas=gem; ;=sin");
            Assert.Equal(new[] { "Gemas", "Pociones" }, Categorias.Propias.Select(p => p.Categoria.Clave));
            Assert.Empty(Categorias.Propias[0].Palabras);
            Assert.Equal(new[] { "mead", "potion=x" }, Categorias.Propias[1].Palabras);
            // ParseLista trims, lowercases and drops empty items; null gives an empty list.
            Assert.Equal(new[] { "wolf", "troll" }, Categorias.ParseLista(" Wolf, ,TROLL "));
            Assert.Empty(Categorias.ParseLista(null));
        }

        [Fact]
        public void ReglasGuardadas_SeSaltanLosRegistrosMalos()
        {
            // Trace: Wood=Madera and stone=minerales are kept. "suelto" with no '=', "a=b=c", the
            // blank key in " =Varios" and the blank value in "resin= " are dropped. Lookups ignore
            // case in both the item name and the category.
            Ajustar("6 - Reglas por item", Elegidas, "Wood=Madera;suelto;a=b=c; =Varios;resin= ;stone=minerales");
            Assert.Equal(2, ReglasItems.Cantidad);
            Assert.True(ReglasItems.TryObtener("wood", out Categoria madera));
            Assert.Equal(Categoria.Madera, madera);
            Assert.True(ReglasItems.TryObtener("Stone", out Categoria mineral));
            Assert.Equal(Categoria.Minerales, mineral);
        }

        [Fact]
        public void Categoria_ClavesIgualesSinMirarMayusculas()
        {
            // Desde trims and ignores case, and equal keys give equal hash codes. A blank key
            // gives Ninguna, and so does the default value.
            Assert.True(Categoria.Desde(" madera ") == Categoria.Madera);
            Assert.Equal(Categoria.Madera.GetHashCode(), Categoria.Desde("MADERA").GetHashCode());
            Assert.Equal(Categoria.Ninguna, Categoria.Desde("  "));
            Assert.Equal(Categoria.Ninguna, default(Categoria));
            Assert.Equal("Munición", Categoria.Municion.Nombre);
            Assert.Equal("Sin clasificar", Categoria.Ninguna.Nombre);
        }

        [Fact]
        public void Todas_PrimeroLasIntegradasYLuegoLasPropiasSinRepetir()
        {
            // madera repeats a built-in category and is dropped. Zeta and Alfa follow the
            // built-ins in the order written, not sorted.
            Ajustar("5 - Categorias propias", "Propias", "madera=x;Zeta;Alfa");
            Assert.Equal(Categorias.Integradas.Concat(new[] { Categoria.Desde("Zeta"), Categoria.Desde("Alfa") }), Categorias.Todas);
        }
    }
}
