/*
 * Runs a fixed scene that shows the plugin's features one after another, printing a header before
 * each step. The plugin is loaded and F6 is tried before any world exists. Then a Mundo is built
 * and the player's inventory filled, and key presses, clicks, drags and typing go through Bucle,
 * each followed by frames so the plugin's Update and OnGUI see them. Steps build on each other:
 * chests linked with K, config values set through Mundo.Ajuste and items moved all carry into
 * later steps, so reordering them changes the output.
 */
using System;
using Consola = System.Console;
using CofreFijo;
using Ejemplo;
using UnityEngine;

// A short fixed scene: the plugin loads, a small world is built, and keys, clicks and typing
// drive each feature. The stand-ins print every centre message, the log and each chest saved.
Consola.WriteLine("== BepInEx carga el plugin");
Mundo.CargarPlugin();
Consola.WriteLine("== F6 antes de entrar a un mundo");
Mundo.Pulsar(KeyCode.F6);
Mundo.ImprimirPantalla();
Mundo.Pulsar(KeyCode.F6);

Mundo mundo = new Mundo();
Player jugador = mundo.Jugador;
Inventory mio = jugador.GetInventory();
// The indices 0, 7 and 8 used below follow the order of these calls (Club, Wood, Wood, Resin,
// ArrowWood, Stone, DeerHide, HelmetLeather, MeadHealthMinor), so adding or moving a call changes
// which item they pick.
mio.AddItem(mundo.Item("Club", 1), new Vector2i(0, 0));
mio.GetAllItems()[0].m_equipped = true;
mio.AddItem(mundo.Item("Wood", 10), new Vector2i(1, 0));
// Wood is split over two stacks, 10 and 30, 40 in all.
mio.AddItem(mundo.Item("Wood", 30), new Vector2i(0, 1));
mio.AddItem(mundo.Item("Resin", 12), new Vector2i(1, 1));
mio.AddItem(mundo.Item("ArrowWood", 80), new Vector2i(2, 1));
mio.AddItem(mundo.Item("Stone", 40), new Vector2i(3, 1));
mio.AddItem(mundo.Item("DeerHide", 6), new Vector2i(4, 1));
mio.AddItem(mundo.Item("HelmetLeather", 1), new Vector2i(5, 1));
mio.GetAllItems()[7].m_equipped = true;
mio.AddItem(mundo.Item("MeadHealthMinor", 3), new Vector2i(6, 1));
// The mead goes into the list that ExtraSlots.API.GetAllExtraSlotsItems returns.
ExtraSlots.API.Ranuras.Add(mio.GetAllItems()[8]);
mundo.Imprimir();

Consola.WriteLine("== J sin cofres vinculados");
Mundo.Pulsar(KeyCode.J);

Consola.WriteLine("== K: vincular, desvincular, apuntar a nada");
// m_hovering is what the player points at when K is pressed: ConMadera, then Libre three times,
// then the chest 30 units away, then nothing.
jugador.m_hovering = mundo.ConMadera.gameObject;
Mundo.Pulsar(KeyCode.K);
jugador.m_hovering = mundo.Libre.gameObject;
Mundo.Pulsar(KeyCode.K);
Mundo.Pulsar(KeyCode.K);
Mundo.Pulsar(KeyCode.K);
jugador.m_hovering = mundo.Lejos.gameObject;
Mundo.Pulsar(KeyCode.K);
jugador.m_hovering = null;
Mundo.Pulsar(KeyCode.K);

Consola.WriteLine("== J: enviar, con reservas de 5 por item y de 20 flechas");
// Ajuste binds with a default and an empty description, but Bind returns the entry already bound
// under the same section and key, so this changes the plugin's live setting; a misspelt section or
// key makes a new entry that nothing reads.
Mundo.Ajuste<int>("3 - Reservas", "DejarMinimoPorItem").Value = 5;
Mundo.Ajuste<int>("3 - Reservas", "DejarMinimoMunicion").Value = 20;
Mundo.Pulsar(KeyCode.J);
mundo.Imprimir();

Consola.WriteLine("== U: rellenar, y otra vez");
Mundo.Pulsar(KeyCode.U);
Mundo.Pulsar(KeyCode.U);
mundo.Imprimir();

Consola.WriteLine("== Construir cofres: con AutoVincularNuevos y sin él");
// Built while AutoVincularNuevos still has its earlier value; the next chest, 12 units away, is
// built after it is turned off.
Container nuevo = mundo.Construir("Cofre nuevo", 10f);
Mundo.Ajuste<bool>("2 - General", "AutoVincularNuevos").Value = false;
Container otro = mundo.Construir("Cofre sin vincular", 12f);
foreach (Container cofre in new[] { mundo.ConMadera, nuevo, otro })
    Consola.WriteLine("    texto de " + cofre.m_name + ": " + cofre.GetHoverText().Replace("\n", " / "));

Consola.WriteLine("== Las teclas no hacen nada escribiendo en el chat, ni con inventario o menú abiertos");
// Count taken before three J presses, each under one blocking state (chat focus, visible menu,
// open inventory); the printed difference is how many messages they produced.
int antes = MessageHud.instance.m_mensajes.Count;
Chat.instance.m_foco = true;
Mundo.Pulsar(KeyCode.J);
Chat.instance.m_foco = false;
Menu.m_visible = true;
Mundo.Pulsar(KeyCode.J);
Menu.m_visible = false;
InventoryGui.instance.Show();
Mundo.Pulsar(KeyCode.J);
InventoryGui.instance.Hide();
Bucle.Fotograma();
Consola.WriteLine("    mensajes nuevos: " + (MessageHud.instance.m_mensajes.Count - antes));

Consola.WriteLine("== Abrir el inventario: el buscador de cofres, con el estilo del juego");
// Sets up the next step: 200 Wood in the unlinked chest, plus a chest with a TombStone and a
// private one, each holding a deer trophy.
otro.GetInventory().AddItem(mundo.Item("Wood", 200));
Container tumba = mundo.Cofre("Tumba", 5f);
tumba.gameObject.AddComponent<TombStone>();
tumba.GetInventory().AddItem(mundo.Item("TrophyDeer", 1));
Container ajeno = mundo.Cofre("Cofre privado de otro", 6f);
ajeno.m_privado = true;
ajeno.GetInventory().AddItem(mundo.Item("TrophyDeer", 1));
InventoryGui.instance.Show();
Bucle.Fotograma();
Mundo.ImprimirPantalla();

Consola.WriteLine("== Escribir \"wood\" y tomar 1, una pila y todo");
Bucle.Escribir("wood");
Bucle.Fotograma();
Mundo.ImprimirPantalla();
foreach (string boton in new[] { "1", "Pila", "Todo", "Todo" })
{
    if (boton == "Todo")
        while (mio.GetAllItems().Count < 31) mio.AddItem(mundo.Item("Stone", 50));
    // Targets the first button with this text after a label containing "Madera" in the last drawn
    // pass; the click runs in the next frame.
    Bucle.Clic(boton, "Madera");
    Bucle.Fotograma(2);
}
mundo.Imprimir();
// Removes every Stone stack, the 40 placed at the start included.
mio.GetAllItems().RemoveAll(i => i.m_shared.m_name == "$item_stone");

Consola.WriteLine("== La tumba y el cofre privado no salen; con SoloVinculados, solo los vinculados");
Bucle.Clic("Borrar");
Bucle.Escribir("trofeo");
Bucle.Fotograma();
Mundo.ImprimirPantalla();
Mundo.Ajuste<bool>("7 - Buscador de cofres", "SoloVinculados").Value = true;
Bucle.Fotograma(11);
Mundo.ImprimirPantalla();
Mundo.Ajuste<bool>("7 - Buscador de cofres", "SoloVinculados").Value = false;

Consola.WriteLine("== Con el foco en el buscador el chat 'tiene el foco': W no mueve; Enter lo suelta");
// W stays held while "s" is typed into the finder's field, and the printed position shows whether
// the player moved.
Bucle.Mantener(KeyCode.W, true);
Bucle.Escribir("s");
Bucle.Fotograma(5);
Consola.WriteLine("    chat con foco: " + Chat.instance.HasFocus() + ", jugador en " + jugador.transform.position);
Bucle.Pulsar(KeyCode.Return);
Bucle.Fotograma(5);
Consola.WriteLine("    chat con foco: " + Chat.instance.HasFocus() + ", jugador en " + jugador.transform.position);
// An empty string only clicks the field, giving it the keyboard again without typing anything; the
// click at (5, 5) comes next.
Bucle.Escribir("");
Bucle.Fotograma();
Bucle.ClicEn(new Vector2(5f, 5f));
Bucle.Fotograma();
Consola.WriteLine("    tras clic fuera de la ventana, chat con foco: " + Chat.instance.HasFocus());
Bucle.Mantener(KeyCode.W, false);

Consola.WriteLine("== Minimizar, mover, cerrar el inventario y volver a abrirlo");
Bucle.Clic("–");
Bucle.Fotograma();
// Drags the window that shows the label "Cofres cercanos" by (-300, -200).
Bucle.Arrastrar("Cofres cercanos", new Vector2(-300f, -200f));
Bucle.Fotograma();
InventoryGui.instance.Hide();
Bucle.Fotograma();
// Read after Hide, so these show what the config held once the window closed.
Consola.WriteLine("    config: Posicion " + Mundo.Ajuste<Vector2>("7 - Buscador de cofres", "Posicion").Value
                  + ", Minimizado " + Mundo.Ajuste<bool>("7 - Buscador de cofres", "Minimizado").Value);
InventoryGui.instance.Show();
Bucle.Fotograma();
Mundo.ImprimirPantalla();
Bucle.Clic("+");
Bucle.Fotograma();
Mundo.ImprimirPantalla();
InventoryGui.instance.Hide();
Bucle.Fotograma();

Consola.WriteLine("== F6: la ventana de categorías, con todos los items del juego");
Consola.WriteLine("    jugador en " + jugador.transform.position + "; se mantiene W y se pulsa J con la ventana abierta");
Bucle.Mantener(KeyCode.W, true);
// F6 and J are pressed in separate frames with W held, so J arrives while the F6 window is open.
Mundo.Pulsar(KeyCode.F6);
Mundo.Pulsar(KeyCode.J);
Bucle.Fotograma(4);
Mundo.ImprimirPantalla();
Consola.WriteLine("    jugador en " + jugador.transform.position + ", cursor " + Cursor.lockState + (Cursor.visible ? " y visible" : " y oculto"));
Bucle.Mantener(KeyCode.W, false);

Consola.WriteLine("== Buscar \"cuero\", elegirle Armaduras, enviar; luego \"Auto\"");
Bucle.Escribir("cuero");
Bucle.Fotograma();
// With a row, Clic picks the "Cambiar" button that follows the label containing "Cuero de ciervo".
Bucle.Clic("Cambiar", "Cuero de ciervo");
Bucle.Fotograma();
Mundo.ImprimirPantalla();
Bucle.Clic("Armaduras");
Bucle.Fotograma();
Mundo.ImprimirPantalla();
Consola.WriteLine("    CategoriasElegidas = " + Mundo.Ajuste<string>("6 - Reglas por item", "CategoriasElegidas").Value);
Mundo.Pulsar(KeyCode.Escape);
Mundo.Pulsar(KeyCode.J);
Consola.WriteLine("    texto de Cofre nuevo: " + nuevo.GetHoverText().Replace("\n", " / "));
Mundo.Pulsar(KeyCode.F6);
Bucle.Clic("Auto", "Cuero de ciervo");
Bucle.Fotograma();
Bucle.Clic("Limpiar");
Bucle.Escribir("xyz");
Bucle.Fotograma();
Mundo.ImprimirPantalla();
Consola.WriteLine("    CategoriasElegidas = \"" + Mundo.Ajuste<string>("6 - Reglas por item", "CategoriasElegidas").Value + "\"");

Consola.WriteLine("== Cambiar la configuración en marcha: palabras de Madera, categorías propias, una regla escrita a mano");
// Values set while the world runs; ConfigEntry raises SettingChanged only when the new value
// differs from the old one.
Mundo.Ajuste<string>("4 - Categorias", "Madera").Value = "wood,log";
Mundo.Ajuste<string>("5 - Categorias propias", "Propias").Value = "Pociones=mead,potion;Gemas";
Mundo.Ajuste<string>("6 - Reglas por item", "CategoriasElegidas").Value = "trophydeer=Gemas";
Bucle.Clic("Limpiar");
Bucle.Fotograma();
Bucle.Clic("Cambiar", "Resina");
Bucle.Fotograma();
Mundo.ImprimirPantalla();
Bucle.Clic("Cerrar");
Bucle.Fotograma(2);
// Pantalla.Count is the number of lines the last Repaint drew, so it shows whether any window is
// still drawn after Cerrar.
Consola.WriteLine("    cerrada: la pantalla tiene " + Bucle.Pantalla.Count + " líneas; cursor " + Cursor.lockState);
mundo.Dispose();
