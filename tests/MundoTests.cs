/*
 * Checks the world keys against the player's inventory and the chests: tests link chests with
 * Vinculo.Marcar, fill the player's grid with Poner, press a key, then compare the message and the
 * inventories. Small helpers read each chest's ZDO for its link flag and write count, sum stacks
 * by name and quality, build linked chests, and make items with only shared data to test the
 * category rules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CofreFijo;
using UnityEngine;
using Xunit;

namespace CofreFijo.Tests
{
    /// <summary>The world keys (K link, J send, U refill), auto-link, hover text, and the rules they rest on.</summary>
    public class MundoTests : Prueba
    {
        /// <summary>
        /// The link flag lives in the chest's ZDO under this key, so it can be checked without
        /// going through the plugin.
        /// </summary>
        private static bool Vinculado(Container cofre) => cofre.GetComponent<ZNetView>().GetZDO().GetBool("CofreFijo_vinculado");

        /// <summary>
        /// DataRevision counts the ZDO writes, which lets a test check how many times a chest was
        /// saved.
        /// </summary>
        private static uint Escrituras(Container cofre) => cofre.GetComponent<ZNetView>().GetZDO().DataRevision;

        /// <summary>
        /// Matches the in-game name, for example "ArrowWood" becomes "$item_arrowwood". Only stacks
        /// of the given quality are summed, so quality-2 wood is not counted unless asked for.
        /// </summary>
        private static int Cuantos(Inventory inventario, string prefab, int calidad = 1) => inventario.GetAllItems()
            .Where(i => i.m_shared.m_name == "$item_" + prefab.ToLowerInvariant() && i.m_quality == calidad).Sum(i => i.m_stack);

        /// <summary>
        /// Items are added before the chest is linked, so the chest starts linked and already
        /// holding them.
        /// </summary>
        private Container CofreVinculado(string nombre, float distancia, params ItemDrop.ItemData[] items)
        {
            Container cofre = mundo.Cofre(nombre, distancia);
            foreach (ItemDrop.ItemData item in items) cofre.GetInventory().AddItem(item);
            Vinculo.Marcar(cofre, true);
            return cofre;
        }

        /// <summary>
        /// The name is used exactly as given, with no "$item_" prefix added, a stack limit of 50
        /// and an optional ammo type, so category rules can be tested by name, type and ammo alone.
        /// </summary>
        private static ItemDrop.ItemData Suelto(string nombre, ItemDrop.ItemData.ItemType tipo, int cantidad, string municion = "")
        {
            var item = new ItemDrop.ItemData { m_stack = cantidad };
            item.m_shared = new ItemDrop.ItemData.SharedData { m_name = nombre, m_itemType = tipo, m_maxStackSize = 50, m_ammoType = municion };
            return item;
        }

        [Fact]
        public void K_VinculaDesvinculaYAvisaSinCofre()
        {
            mundo.Jugador.m_hovering = mundo.ConMadera.gameObject;
            Assert.Equal("Cofre vinculado: Madera", Pulsar(KeyCode.K));
            Assert.True(Vinculado(mundo.ConMadera));
            Assert.Equal("Cofre desvinculado", Pulsar(KeyCode.K));
            Assert.False(Vinculado(mundo.ConMadera));

            mundo.Jugador.m_hovering = mundo.Libre.gameObject;
            // A linked chest that holds nothing reports that it will be given a category of its
            // own.
            Assert.Equal("Cofre vinculado y libre: se le asignará categoría sola", Pulsar(KeyCode.K));
            mundo.Jugador.m_hovering = null;
            Assert.Equal("Apunta a un cofre para vincularlo", Pulsar(KeyCode.K));

            // With the ZDO removed the link cannot be written, and K asks the player to try again.
            mundo.Lejos.GetComponent<ZNetView>().m_zdo = null;
            mundo.Jugador.m_hovering = mundo.Lejos.gameObject;
            Assert.Equal("No pude cambiar ese cofre, inténtalo de nuevo", Pulsar(KeyCode.K));
        }

        [Fact]
        public void J_RepartePorElInventarioYGuardaCadaCofreUnaVez()
        {
            foreach (Container cofre in mundo.Cofres) Vinculo.Marcar(cofre, true);
            Ajustar("3 - Reservas", "DejarMinimoMunicion", 20);
            // Both equipped items stay because IncluirEquipado is not turned on here, and the mead
            // stays because it sits in the extra slots.
            Poner("Club", 1, 0, 0).m_equipped = true;
            Poner("Wood", 10, 1, 0);
            Poner("Wood", 30, 0, 1);
            Poner("ArrowWood", 80, 1, 1);
            Poner("Stone", 40, 2, 1);
            Poner("HelmetLeather", 1, 3, 1).m_equipped = true;
            ExtraSlots.API.Ranuras.Add(Poner("MeadHealthMinor", 3, 4, 1));

            // The row-1 wood stack of 30 and 60 of the 80 arrows are sent, with 20 arrows kept as
            // the ammo reserve. The stone stays because no linked chest takes its category. The
            // wood stack of 10 in row 0 also stays.
            Assert.Equal("Enviados 2 objetos a 2 cofres. 1 objeto se quedó: falta cofre de Minerales", Pulsar(KeyCode.J));

            Assert.Equal(50, Cuantos(mundo.ConMadera.GetInventory(), "Wood"));
            Assert.Equal(60, Cuantos(mundo.Libre.GetInventory(), "ArrowWood"));
            // Lejos is out of range, so it receives nothing.
            Assert.Empty(mundo.Lejos.GetInventory().GetAllItems());
            Assert.Equal("$item_club x1 @0,0 (equipado), $item_wood x10 @1,0, $item_arrowwood x20 @1,1, $item_stone x40 @2,1, "
                         + "$item_helmetleather x1 @3,1 (equipado), $item_meadhealthminor x3 @4,1", Mio.ToString());
            // One write links the chest, one saves it.
            Assert.Equal(2u, Escrituras(mundo.ConMadera));
            // The chest's saved "items" string matches the text of its inventory, which shows the
            // send saved it.
            Assert.Equal(mundo.Libre.GetInventory().ToString(), mundo.Libre.GetComponent<ZNetView>().GetZDO().GetString("items"));
            // Lejos was written once, when it was linked, and never saved afterwards.
            Assert.Equal(1u, Escrituras(mundo.Lejos));
        }

        [Fact]
        public void J_ConIncluirEquipadoSeQuitaLoEnviadoYLaParteGuardadaNoQuedaPuesta()
        {
            Ajustar("2 - General", "IncluirEquipado", true);
            Ajustar("3 - Reservas", "DejarMinimoMunicion", 5);
            // Armero is an empty linked chest 5 m away. Together with Libre it makes the two
            // chests in the message.
            Vinculo.Marcar(mundo.Libre, true);
            CofreVinculado("Armero", 5f);
            ItemDrop.ItemData maza = Poner("Club", 1, 0, 1);
            maza.m_equipped = true;
            Poner("ArrowWood", 20, 1, 1).m_equipped = true;

            // With IncluirEquipado on, the club is sent and unequipped. Of the 20 equipped arrows,
            // 15 go to Libre and 5 stay equipped as the ammo reserve.
            Assert.Equal("Enviados 2 objetos a 2 cofres", Pulsar(KeyCode.J));
            Assert.False(maza.m_equipped);
            Assert.Equal("$item_arrowwood x5 @1,1 (equipado)", Mio.ToString());
            Assert.Equal("$item_arrowwood x15 @0,0", mundo.Libre.GetInventory().ToString());
        }

        [Fact]
        public void JyU_SinCofresVinculadosEnRango()
        {
            // Lejos is linked but farther than the 20 m range, so neither key finds a chest, and
            // the wood is left where it was.
            Vinculo.Marcar(mundo.Lejos, true);
            Poner("Wood", 10, 0, 1);
            Assert.Equal("No hay cofres vinculados dentro de 20 m", Pulsar(KeyCode.J));
            Assert.Equal("No hay cofres vinculados dentro de 20 m", Pulsar(KeyCode.U));
            Assert.Equal(10, Cuantos(Mio, "Wood"));
        }

        [Fact]
        public void U_RellenaLasPilasPorNombreYCalidad()
        {
            ItemDrop.ItemData calidad2 = mundo.Item("Wood", 5);
            calidad2.m_quality = 2;
            CofreVinculado("Almacén", 3f, calidad2, mundo.Item("Resin", 10));
            Vinculo.Marcar(mundo.ConMadera, true);
            Poner("Wood", 30, 0, 1);
            Poner("Wood", 45, 1, 1);
            Poner("Wood", 48, 2, 1).m_quality = 2;
            Poner("Stone", 50, 3, 1);
            Poner("Club", 1, 4, 1);

            // The two quality-1 wood stacks (30 and 45) gain 20 in total, which is all the wood in
            // ConMadera. The quality-2 stack of 48 takes 2 of Almacén's 5. Total: 22. Resin is not
            // pulled because the player has no resin stack to top up, and the stone is already
            // full.
            Assert.Equal("Rellenadas 22 unidades desde 2 cofres", Pulsar(KeyCode.U));

            Assert.Equal(95, Cuantos(Mio, "Wood"));
            Assert.Equal(50, Cuantos(Mio, "Wood", 2));
            Assert.Equal(0, Cuantos(Mio, "Resin"));
            Assert.Equal(0, Cuantos(mundo.ConMadera.GetInventory(), "Wood"));
            // The second press finds nothing left that matches a stack with room: ConMadera has no
            // wood left, and the quality-2 stack is full.
            Assert.Equal("No hay nada con qué rellenar", Pulsar(KeyCode.U));
        }

        [Fact]
        public void Construir_VinculaSoloConAutoVincularNuevos()
        {
            // With the default setting, a newly built chest starts linked. Turning
            // AutoVincularNuevos off leaves new chests unlinked.
            Assert.True(Vinculado(mundo.Construir("Nuevo", 5f)));
            Ajustar("2 - General", "AutoVincularNuevos", false);
            Assert.False(Vinculado(mundo.Construir("Otro", 5f)));
        }

        [Fact]
        public void TextoDelCofre_MuestraLaCategoriaSoloSiEstaVinculado()
        {
            Vinculo.Marcar(mundo.ConMadera, true);
            // The coloured tag appears only on the linked chest. The unlinked Lejos keeps the
            // game's plain text.
            Assert.EndsWith("\n<color=#D6A24A>[CofreFijo] vinculado - Madera</color>", mundo.ConMadera.GetHoverText());
            Assert.Equal("Cofre lejano\n[E] Abrir", mundo.Lejos.GetHoverText());
        }

        [Fact]
        public void Teclas_IgnoradasEscribiendoOConInterfazAbierta()
        {
            Vinculo.Marcar(mundo.ConMadera, true);
            Poner("Wood", 10, 0, 1);
            // Chat focus, an open menu, the inventory window and the console each make the keys do
            // nothing. The last press shows the wood was still there to send.
            Chat.instance.m_foco = true;
            Pulsar(KeyCode.J);
            Chat.instance.m_foco = false;
            Menu.m_visible = true;
            Pulsar(KeyCode.J);
            Menu.m_visible = false;
            InventoryGui.instance.Show();
            Pulsar(KeyCode.J);
            InventoryGui.instance.Hide();
            Console.m_visible = true;
            Pulsar(KeyCode.U);
            Console.m_visible = false;
            Assert.Empty(MessageHud.instance.m_mensajes);

            Assert.StartsWith("Enviados 1 objeto", Pulsar(KeyCode.J));
        }

        [Fact]
        public void DeItem_ReglaManualPalabrasPropiasTipoYPalabrasDeMaterial()
        {
            ItemDrop.ItemData madera = mundo.Item("Wood", 1);
            Assert.Equal(Categoria.Madera, Categorias.DeItem(madera));
            Assert.Equal(Categoria.Municion, Categorias.DeItem(mundo.Item("ArrowWood", 1)));
            Assert.Equal(Categoria.Trofeos, Categorias.DeItem(mundo.Item("TrophyDeer", 1)));
            // The same "Bolt" goes to Municion only when it has an ammo type, and to Varios
            // without one. Name words decide the Material items, and an item with no shared data
            // has no category.
            Assert.Equal(Categoria.Municion, Categorias.DeItem(Suelto("Bolt", ItemDrop.ItemData.ItemType.Misc, 1, "bolt")));
            Assert.Equal(Categoria.Varios, Categorias.DeItem(Suelto("Bolt", ItemDrop.ItemData.ItemType.Misc, 1)));
            Assert.Equal(Categoria.Monstruos, Categorias.DeItem(Suelto("BloodBag_Scale", ItemDrop.ItemData.ItemType.Material, 1)));
            Assert.Equal(Categoria.Pieles, Categorias.DeItem(Suelto("TrollHide_Ore", ItemDrop.ItemData.ItemType.Material, 1)));
            Assert.Equal(Categoria.Materiales, Categorias.DeItem(Suelto("Feathers", ItemDrop.ItemData.ItemType.Material, 1)));
            Assert.Equal(Categoria.Ninguna, Categorias.DeItem(new ItemDrop.ItemData { m_shared = null }));

            // The custom "Leña" category matches "wood" anywhere in the name, so it also takes
            // ArrowWood away from Municion. A per-item rule then wins over it for plain wood.
            Ajustar("5 - Categorias propias", "Propias", "Leña=wood");
            Assert.Equal("Leña", Categorias.DeItem(madera).Clave);
            Assert.Equal("Leña", Categorias.DeItem(mundo.Item("ArrowWood", 1)).Clave);
            Ajustar("6 - Reglas por item", "CategoriasElegidas", "wood=Varios");
            Assert.Equal(Categoria.Varios, Categorias.DeItem(madera));
        }

        [Fact]
        public void DeCofre_LaCategoriaConMasPilas()
        {
            Inventory cofre = mundo.Libre.GetInventory();
            // An empty chest has no category. The count is by stacks, not units: 50 stones are one
            // stack, while wood and resin are two Madera stacks, so Madera wins.
            Assert.Equal(Categoria.Ninguna, Categorias.DeCofre(cofre));
            cofre.AddItem(mundo.Item("Stone", 50));
            cofre.AddItem(mundo.Item("Wood", 1), new Vector2i(1, 0));
            cofre.AddItem(mundo.Item("Resin", 1), new Vector2i(2, 0));
            Assert.Equal(Categoria.Madera, Categorias.DeCofre(cofre));
        }

        [Fact]
        public void Reservas_SeCuentanEntrePilasYConLoFijo()
        {
            Vinculo.Marcar(mundo.ConMadera, true);
            Vinculo.Marcar(mundo.Libre, true);
            // The reserve of 5 counts across all stacks, including row-0 stacks, which stay put
            // here. Wood totals 14: the row-0 stack holds 3, so 2 more are kept (the stack of 1
            // and one from the 10), and 9 go to ConMadera. The row-0 stone stack of 10 already
            // covers the reserve, so all 20 stones are sent.
            Ajustar("3 - Reservas", "DejarMinimoPorItem", 5);
            Poner("Wood", 3, 0, 0);
            Poner("Wood", 1, 0, 1);
            Poner("Wood", 10, 1, 1);
            Poner("Stone", 10, 1, 0);
            Poner("Stone", 20, 2, 1);

            Pulsar(KeyCode.J);

            Assert.Equal(new[] { 3, 1, 1 }, Mio.GetAllItems().Where(i => i.m_shared.m_name == "$item_wood").Select(i => i.m_stack));
            Assert.Equal(29, Cuantos(mundo.ConMadera.GetInventory(), "Wood"));
            Assert.Equal(20, Cuantos(mundo.Libre.GetInventory(), "Stone"));
        }

        [Fact]
        public void ElegirDestino_MismoItemLuegoCategoriaLuegoLibre()
        {
            Vinculo.Marcar(mundo.ConMadera, true);
            Vinculo.Marcar(mundo.Libre, true);
            // Resina holds one resin, which gives it the Madera category. Lleno is filled with ten
            // full stone stacks.
            Container resina = CofreVinculado("Resina", 2f, mundo.Item("Resin", 1));
            Container lleno = CofreVinculado("Lleno", 1f);
            for (int i = 0; i < 10; i++) lleno.GetInventory().AddItem(mundo.Item("Stone", 50));
            Poner("Wood", 30, 0, 1);
            Mio.AddItem(Suelto("$item_finewood", ItemDrop.ItemData.ItemType.Material, 7), new Vector2i(1, 1));
            Poner("Stone", 40, 2, 1);
            Mio.AddItem(Suelto("$item_copperore", ItemDrop.ItemData.ItemType.Material, 6), new Vector2i(3, 1));
            Poner("DeerHide", 5, 4, 1);

            // Wood goes to the chest that already has wood, and fine wood to Resina by category.
            // The stone passes over the full chest and lands in Libre, and the copper ore follows
            // it there. The hides stay: Libre now holds stone and does not take them.
            Assert.Equal("Enviados 4 objetos a 3 cofres. 1 objeto se quedó: falta cofre de Pieles", Pulsar(KeyCode.J));

            Assert.Equal(50, Cuantos(mundo.ConMadera.GetInventory(), "Wood"));
            Assert.Equal("$item_resin x1 @0,0, $item_finewood x7 @1,0", resina.GetInventory().ToString());
            Assert.Equal("$item_stone x40 @0,0, $item_copperore x6 @1,0", mundo.Libre.GetInventory().ToString());
            Assert.Equal(5, Cuantos(Mio, "DeerHide"));
        }

        [Fact]
        public void MensajeDePendientes_AgrupaPorCategoria()
        {
            // DescribirPendientes is private, so it is called through reflection with a count and
            // a set of categories.
            MethodInfo describir = typeof(CofreFijoPlugin).GetMethod("DescribirPendientes", BindingFlags.NonPublic | BindingFlags.Static);
            string Describir(int n, params Categoria[] c) => (string)describir.Invoke(null, new object[] { n, new HashSet<Categoria>(c) });

            Assert.Equal("1 objeto se quedó: no hay cofre con espacio", Describir(1, Categoria.Ninguna));
            // Ninguna alone means no chest had room. When other categories are present, Ninguna is
            // left out, the rest are listed in alphabetical order, and the wording turns plural
            // when the count is above 1.
            Assert.Equal("3 objetos se quedaron: falta cofre de Comida, Munición, Pieles",
                Describir(3, Categoria.Pieles, Categoria.Ninguna, Categoria.Municion, Categoria.Comida));
        }
    }
}
