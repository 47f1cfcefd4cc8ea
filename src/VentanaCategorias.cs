/*
 * Builds a window that lists every item prefab known to the game's ObjectDB and lets the user pin
 * a category to any of them. Alternar fills the list lazily on its first open, and Dibujar then
 * draws it through GUILayout.Window with Contenido as the body. Contenido filters the rows by the
 * search text and caps how many it paints. DibujarFila shows each item's current category and
 * writes overrides to ReglasItems or removes them. The only shared editing state is _editando,
 * which names the single item whose category picker is open. Closing the window clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ItemData = ItemDrop.ItemData;

namespace CofreFijo
{
    /// <summary>
    /// Ventana que lista TODOS los items del juego para decirle a mano a que
    /// categoria pertenece cada uno. Es la red de seguridad de la autodeteccion:
    /// los items que SI se reconocen no hay que tocarlos, y aqui solo aparecen
    /// (en gris, marcados como automaticos) por si se quiere corregir alguno.
    ///
    /// Uso el IMGUI de Unity para no depender de las particularidades de la UI
    /// del juego.
    /// </summary>
    internal static class VentanaCategorias
    {
        /// <summary>
        /// One row of the list. Interno is the key used for ReglasItems lookups and for search
        /// matching.
        /// </summary>
        private class Entrada
        {
            internal string Interno;   // prefab en minusculas, lo que se guarda
            internal string Visible;   // nombre localizado para mostrar
            internal ItemData Datos;
        }

        internal static bool Abierta { get; private set; }

        /// <summary>
        /// Upper bound on rows laid out per GUI pass, because IMGUI rebuilds every visible row on
        /// each event.
        /// </summary>
        private const int MaximoFilas = 150;        // lo que se pinta a la vez
        private const int CategoriasPorFila = 6;

        /// <summary>
        /// A fixed id derived from a constant string, so GUILayout.Window treats the window as the
        /// same one on every frame.
        /// </summary>
        private static readonly int IdVentana = "CofreFijo.Categorias".GetHashCode();
        private static readonly List<Entrada> Items = new List<Entrada>();
        private static Rect _rect = new Rect(120, 90, 620, 520);
        private static Vector2 _scroll;
        private static string _busqueda = "";
        /// <summary>
        /// Null means no picker is open. Only one item can be edited at a time.
        /// </summary>
        private static string _editando;           // item al que se le elige categoria

        internal static void Alternar()
        {
            Abierta = !Abierta;
            // Items is built only while it is empty. If ObjectDB was not ready, the list stays
            // empty and the next open tries again.
            if (Abierta && Items.Count == 0) Construir();
            if (!Abierta) _editando = null;
        }

        internal static void Cerrar()
        {
            Abierta = false;
            _editando = null;
        }

        // ------------------------------------------------------------ datos

        private static void Construir()
        {
            Items.Clear();
            ObjectDB db = ObjectDB.instance;
            // Without an ObjectDB, for example outside a world, Items stays empty and Contenido
            // shows a hint instead of rows.
            if (db == null || db.m_items == null) return;

            foreach (GameObject prefab in db.m_items)
            {
                if (prefab == null) continue;
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                // Prefabs that have no ItemDrop or no shared item data cannot be categorised, so
                // they are skipped.
                if (drop == null || drop.m_itemData == null ||
                    drop.m_itemData.m_shared == null) continue;

                Items.Add(new Entrada
                {
                    Interno = prefab.name.ToLowerInvariant(),
                    Visible = Localizar(drop.m_itemData.m_shared.m_name),
                    Datos = drop.m_itemData
                });
            }

            Items.Sort(delegate(Entrada a, Entrada b)
            {
                return string.Compare(a.Visible, b.Visible,
                    StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// Returns the localized text for the token. It falls back to the raw token when
        /// Localization is missing, throws, or returns an empty string.
        /// </summary>
        internal static string Localizar(string token)
        {
            try
            {
                Localization loc = Localization.instance;
                if (loc != null)
                {
                    string resuelto = loc.Localize(token);
                    if (!string.IsNullOrEmpty(resuelto)) return resuelto;
                }
            }
            catch { /* fuera de juego: se usa el interno */ }
            return token;
        }

        // --------------------------------------------------------- ventana

        internal static void Dibujar()
        {
            if (!Abierta) return;
            _rect = GUILayout.Window(IdVentana, _rect, Contenido,
                "CofreFijo - Categorías de items");
        }

        private static void Contenido(int id)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Buscar:", GUILayout.Width(55f));
            _busqueda = GUILayout.TextField(_busqueda ?? "", GUILayout.Width(220f));
            if (GUILayout.Button("Limpiar", GUILayout.Width(70f))) _busqueda = "";
            GUILayout.FlexibleSpace();
            GUILayout.Label(ReglasItems.Cantidad + " manuales", GUILayout.Width(95f));
            if (GUILayout.Button("Cerrar", GUILayout.Width(65f))) Cerrar();
            GUILayout.EndHorizontal();

            if (Items.Count == 0)
            {
                GUILayout.Label("No pude leer la lista de items. Entra a un mundo y " +
                                "vuelve a abrir.");
                // The window stays draggable even on this early return.
                GUI.DragWindow();
                return;
            }

            GUILayout.Label("La categoría en gris es la automática. Si eliges una, " +
                            "queda fija para ese item.");
            GUILayout.Space(4f);

            _scroll = GUILayout.BeginScrollView(_scroll);
            // Interno is already lowercase, so lowering the filter is enough for ordinal matching
            // against it. Visible is lowered per row. For example, "Wood " becomes "wood".
            string filtro = (_busqueda ?? "").Trim().ToLowerInvariant();
            int pintados = 0;

            foreach (Entrada entrada in Items)
            {
                if (filtro.Length > 0 &&
                    entrada.Interno.IndexOf(filtro, StringComparison.Ordinal) < 0 &&
                    entrada.Visible.ToLowerInvariant().IndexOf(filtro, StringComparison.Ordinal) < 0)
                    continue;

                // The check runs before counting, so a 151st match prints this note and stops. The
                // note appears only when more matches actually exist.
                if (pintados >= MaximoFilas)
                {
                    GUILayout.Label("... hay más. Escribe en el buscador para acotar.");
                    break;
                }
                pintados++;
                DibujarFila(entrada);
            }

            // Items is non-empty at this point, so zero painted rows can only mean the filter
            // excluded everything.
            if (pintados == 0)
                GUILayout.Label("Ningún item coincide con \"" + _busqueda + "\"");

            GUILayout.EndScrollView();
            GUI.DragWindow();
        }

        private static void DibujarFila(Entrada entrada)
        {
            // An item is manual when ReglasItems holds an entry for its key. Such items get a
            // white label, and automatic ones are shown in gray.
            bool manual = ReglasItems.TryObtener(entrada.Interno, out _);
            Categoria actual = Categorias.DeItem(entrada.Datos, entrada.Interno);

            GUILayout.BeginHorizontal();
            GUILayout.Label(entrada.Visible, GUILayout.Width(200f));
            GUILayout.Label(entrada.Interno, GUILayout.Width(150f));
            Color previo = GUI.color;
            GUI.color = manual ? Color.white : Color.gray;
            GUILayout.Label(Categorias.Nombre(actual), GUILayout.Width(95f));
            GUI.color = previo;

            // Pressing the button on the open row closes its picker. Pressing it on another row
            // moves the picker to that row.
            bool elegir = (_editando == entrada.Interno);
            if (GUILayout.Button(elegir ? "Cancelar" : "Cambiar", GUILayout.Width(75f)))
                _editando = elegir ? null : entrada.Interno;

            // Auto is offered only for manual items. It removes the rule and closes any open
            // picker.
            if (manual && GUILayout.Button("Auto", GUILayout.Width(50f)))
            {
                ReglasItems.Quitar(entrada.Interno);
                _editando = null;
            }
            GUILayout.EndHorizontal();

            // The category buttons are drawn only under the row being edited.
            if (!elegir) return;

            Categoria[] todas = Categorias.Todas;
            // Categories are split into rows of six. With 14 categories, this gives rows for
            // indices 0–5, 6–11 and 12–13.
            for (int i = 0; i < todas.Length; i += CategoriasPorFila)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(20f);
                for (int j = i; j < i + CategoriasPorFila && j < todas.Length; j++)
                {
                    if (GUILayout.Button(Categorias.Nombre(todas[j]), GUILayout.Width(88f)))
                    {
                        // Choosing a category stores the rule and closes the picker.
                        ReglasItems.Asignar(entrada.Interno, todas[j]);
                        _editando = null;
                    }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
        }
    }
}
