/*
 * Builds an item-search window over the chests around the local player and moves items from those
 * chests into the player's inventory. Actualizar runs outside the GUI pass. It shows or hides the
 * window, performs any transfer queued by a row button, and at most once per second rebuilds
 * Entradas by grouping every stack in permitted nearby chests by item name and quality. Dibujar
 * and Contenido run in IMGUI: they only read Entradas, filter it by the search text and queue
 * requests through Pedir, so inventories change only inside Tomar. BuscadorConFoco reports whether
 * the search field holds keyboard focus, and the Chat.HasFocus postfix reads it so that typing is
 * not taken as character input.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CofreFijo
{
    /// <summary>
    /// Ventanita de búsqueda de objetos en los cofres cercanos. Solo se ve mientras tienes el
    /// inventario abierto. Con los botones de cada fila se mueven las piezas que haya desde
    /// cualquier cofre al alcance a tu inventario.
    /// </summary>
    internal static class BuscadorCofres
    {
        private const string NombreBuscador = "CofreFijo.Buscador";
        /// <summary>
        /// Measured against Time.unscaledTime, so the refresh does not depend on the game's time
        /// scale.
        /// </summary>
        private const float IntervaloRefresco = 1f;
        /// <summary>
        /// Caps how many matching rows one GUI pass draws; Entradas itself is not capped.
        /// </summary>
        private const int MaximoFilas = 200;

        /// <summary>
        /// The window id passed to GUILayout.Window comes from the hash of the control name.
        /// </summary>
        private static readonly int IdVentana = NombreBuscador.GetHashCode();
        /// <summary>
        /// Looked up once by reflection; if the method is not found this stays null and Permitido
        /// lets every chest through.
        /// </summary>
        private static readonly MethodInfo MetodoAcceso =
            HarmonyLib.AccessTools.Method(typeof(Container), "CheckAccess");

        private static readonly List<Entrada> Entradas = new List<Entrada>();

        /// <summary>
        /// One row of the window: every stack that shares an item name and quality across all
        /// permitted chests. Total sums their stacks, Cofres counts distinct chests, and Fuentes
        /// keeps each stack so Tomar can pull from it later.
        /// </summary>
        private class Entrada
        {
            internal ItemDrop.ItemData Muestra;
            internal string Nombre;
            internal string Interno;
            internal int Calidad;
            internal int Total;
            internal readonly HashSet<Container> Cofres = new HashSet<Container>();
            internal readonly List<Fuente> Fuentes = new List<Fuente>();
        }

        /// <summary>
        /// A single stack inside a single chest, kept by reference; it can be up to a second old
        /// when used, which is why SigueDisponible rechecks it.
        /// </summary>
        private class Fuente
        {
            internal CofreFijoPlugin.CofreCercano Cercano;
            internal ItemDrop.ItemData Item;
        }

        internal static bool BuscadorConFoco { get; private set; }

        internal static void Actualizar()
        {
            // Leaving the window hidden while it is already hidden skips Ocultar, so the position
            // is not saved on every frame.
            if (!DebeVerse())
            {
                if (_visible)
                {
                    Ocultar();
                }
                return;
            }

            if (!_visible)
            {
                // A fresh opening clears the search and scroll, asks Dibujar to drop keyboard
                // focus, and sets the refresh time to zero so Reconstruir runs in this same call.
                _visible = true;
                _soltarFoco = true;
                _proximoRefresco = 0f;
                _busqueda = string.Empty;
                _scroll = Vector2.zero;
            }

            EstiloValheim.Preparar();

            if (_pendiente != null)
            {
                Entrada entrada = _pendiente;
                int cantidad = _cantidadPendiente;
                // Cleared before Tomar runs so a request is carried out only once, even if Tomar
                // returns early.
                _pendiente = null;
                Tomar(entrada, cantidad);
            }

            // After a transfer Tomar has already rebuilt and pushed the refresh time forward, so
            // this check does not rebuild a second time in the same call.
            if (Time.unscaledTime >= _proximoRefresco)
            {
                Reconstruir();
            }
        }

        private static bool DebeVerse()
        {
            CofreFijoPlugin plugin = CofreFijoPlugin.Instancia;
            // The window is shown only while the feature is on, a local player exists, the
            // inventory screen is open and the game menu is not.
            return plugin != null
                && plugin.BuscadorActivo
                && Player.m_localPlayer != null
                && InventoryGui.IsVisible()
                && !Menu.IsVisible();
        }

        private static void Ocultar()
        {
            _visible = false;
            _pendiente = null;
            BuscadorConFoco = false;
            _soltarFoco = true;
            Entradas.Clear();

            CofreFijoPlugin plugin = CofreFijoPlugin.Instancia;
            // Position and minimized state are written back only once Dibujar has set up the
            // rectangle, so an unset rectangle never overwrites the stored position.
            if (plugin != null && _rectIniciado)
            {
                plugin.BuscadorPosicion = _rect.position;
                plugin.BuscadorMinimizado = _minimizada;
            }
        }

        // ---------------------------------------------------------------- Datos

        private static void Reconstruir()
        {
            // The next rebuild is scheduled first, so an early return still waits a full interval
            // before trying again.
            _proximoRefresco = Time.unscaledTime + IntervaloRefresco;
            Entradas.Clear();
            _cofresVistos = 0;

            CofreFijoPlugin plugin = CofreFijoPlugin.Instancia;
            Player jugador = Player.m_localPlayer;
            if (plugin == null || jugador == null)
            {
                return;
            }

            long id = IdJugador();
            Dictionary<string, Entrada> porClave = new Dictionary<string, Entrada>();

            // The boolean argument chooses whether only linked chests are searched.
            foreach (CofreFijoPlugin.CofreCercano cercano in plugin.CofresCercanos(jugador, plugin.BuscadorSoloVinculados))
            {
                if (!Permitido(cercano.Cofre, id))
                {
                    continue;
                }
                // Counts only chests that pass Permitido; Resumen uses this number even when those
                // chests are empty.
                _cofresVistos++;

                foreach (ItemDrop.ItemData item in cercano.Inventario.GetAllItems())
                {
                    // Empty slots, items without shared data and stacks of zero or less are
                    // skipped.
                    if (item == null || item.m_shared == null || item.m_stack <= 0)
                    {
                        continue;
                    }

                    // Name plus quality forms the key, so a quality 1 and a quality 3 of the same
                    // item become two rows, while stacks of equal quality in different chests
                    // merge into one.
                    string clave = item.m_shared.m_name + "#" + item.m_quality;
                    Entrada entrada;
                    if (!porClave.TryGetValue(clave, out entrada))
                    {
                        entrada = new Entrada
                        {
                            Muestra = item,
                            Calidad = item.m_quality,
                            Nombre = VentanaCategorias.Localizar(item.m_shared.m_name),
                            Interno = (Categorias.NombreInterno(item) ?? string.Empty).ToLowerInvariant(),
                        };
                        porClave[clave] = entrada;
                        Entradas.Add(entrada);
                    }
                    // Sin tope de stack: 800 coles consolidadas siguen siendo una sola fila con Total = 800
                    entrada.Total += item.m_stack;
                    entrada.Cofres.Add(cercano.Cofre);
                    entrada.Fuentes.Add(new Fuente { Cercano = cercano, Item = item });
                }
            }

            // Rows are ordered by localized name ignoring case, and rows with equal names by
            // ascending quality.
            Entradas.Sort(delegate (Entrada a, Entrada b)
            {
                int cmp = string.Compare(a.Nombre, b.Nombre, StringComparison.CurrentCultureIgnoreCase);
                return cmp != 0 ? cmp : a.Calidad.CompareTo(b.Calidad);
            });
        }

        private static bool Permitido(Container cofre, long idJugador)
        {
            // Tombstones are also containers; they are left out of the search.
            if (cofre == null || cofre.GetComponent<TombStone>() != null)
            {
                return false;
            }
            // Igual que el cofre de vanilla: sin permiso no sale ni en la lista
            return MetodoAcceso == null || (bool)MetodoAcceso.Invoke(cofre, new object[] { idJugador });
        }

        /// <summary>
        /// Falls back to 0 when there is no game instance or profile; that id is then what the
        /// access check receives.
        /// </summary>
        private static long IdJugador()
        {
            Game juego = Game.instance;
            PlayerProfile perfil = juego != null ? juego.GetPlayerProfile() : null;
            return perfil != null ? perfil.GetPlayerID() : 0L;
        }

        // ------------------------------------------------------------ Movimiento

        private static void Tomar(Entrada entrada, int pedida)
        {
            Player jugador = Player.m_localPlayer;
            Inventory inventarioJugador = jugador != null ? jugador.GetInventory() : null;
            if (inventarioJugador == null || entrada == null || pedida <= 0)
            {
                return;
            }

            int tomadas = 0;
            bool faltoEspacio = false;
            // Cada cofre modificado se guarda una sola vez al acabar.
            HashSet<Container> modificados = new HashSet<Container>();

            foreach (Fuente fuente in entrada.Fuentes)
            {
                // Recomputed for each source, so later sources are asked only for the remainder.
                int falta = pedida - tomadas;
                if (falta <= 0)
                {
                    break;
                }
                // Sources that vanished, whose chest is open, or whose stack left the chest since
                // the last rebuild are skipped rather than ending the loop.
                if (!SigueDisponible(fuente))
                {
                    continue;
                }

                // Never more than this one stack holds; for example, asking for 100 from stacks of
                // 30 and 80 takes 30 then 70.
                int aMover = Math.Min(falta, fuente.Item.m_stack);
                int cabe = CuantoCabe(inventarioJugador, fuente.Item, aMover);
                if (cabe <= 0)
                {
                    faltoEspacio = true;
                    // Nothing more fits, so later sources are not tried.
                    break;
                }

                // Ownership of the chest's network view is claimed before its inventory is
                // changed.
                fuente.Cercano.Vista.ClaimOwnership();
                if (Mover(fuente.Cercano.Inventario, inventarioJugador, fuente.Item, cabe))
                {
                    modificados.Add(fuente.Cercano.Cofre);
                    tomadas += cabe;
                    // Only part of the stack fitted, so the inventory is full and later sources
                    // would not fit either.
                    if (cabe < aMover)
                    {
                        faltoEspacio = true;
                        break;
                    }
                }
            }

            foreach (Container cofre in modificados)
            {
                CofreFijoPlugin.Guardar(cofre);
            }

            // Rebuilding right away makes the row show the new total and drops emptied sources
            // before the next draw.
            Reconstruir();
            Mensaje(Resultado(entrada, pedida, tomadas, faltoEspacio));
        }

        private static bool SigueDisponible(Fuente fuente)
        {
            CofreFijoPlugin.CofreCercano cerc = fuente.Cercano;
            // Rejects a source whose chest or network view is gone or invalid, whose chest is in
            // use, whose stack dropped to zero, or whose item is no longer in that chest's
            // inventory.
            return cerc.Cofre != null && cerc.Vista != null && cerc.Vista.IsValid()
                   && !cerc.Cofre.IsInUse()
                   && fuente.Item.m_stack > 0 && cerc.Inventario.GetAllItems().Contains(fuente.Item);
        }

        // Cuántas unidades caben de verdad en el inventario, buscándolo por bisección.
        private static int CuantoCabe(Inventory inventario, ItemDrop.ItemData item, int maximo)
        {
            // Testing with a clone leaves the real item's stack untouched.
            ItemDrop.ItemData prueba = item.Clone();
            int lo = 0;
            int hi = maximo;
            while (lo < hi)
            {
                // Rounding mid up makes lo = mid always move forward, so the loop cannot stall
                // when hi is lo + 1.
                int mid = (lo + hi + 1) / 2;
                prueba.m_stack = mid;
                if (inventario.CanAddItem(prueba, mid))
                {
                    lo = mid;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return lo;
        }

        /// <summary>
        /// Returns true only when the units have left the chest and reached the player; on false
        /// the chest either had nothing removed or got the units back.
        /// </summary>
        private static bool Mover(Inventory cofre, Inventory jugador, ItemDrop.ItemData fuente, int cantidad)
        {
            // The copy is taken before RemoveItem, because RemoveItem changes the source's stack.
            ItemDrop.ItemData copia = fuente.Clone();
            copia.m_stack = cantidad;

            if (!cofre.RemoveItem(fuente, cantidad))
            {
                return false;
            }
            if (jugador.AddItem(copia))
            {
                return true;
            }
            // Si no entra en el jugador, vuelve al cofre para no perder el objeto
            if (!cofre.AddItem(copia))
            {
                Debug.LogError("[CofreFijo] No se pudo devolver al cofre " + copia.m_stack + " x " + copia.m_shared.m_name);
            }
            return false;
        }

        private static string Resultado(Entrada entrada, int pedida, int tomadas, bool faltoEspacio)
        {
            // Nothing was taken: a full inventory and a source that disappeared give different
            // messages.
            if (tomadas == 0)
            {
                return faltoEspacio
                    ? "No te cabe en el inventario"
                    : "Ya no está: alguien lo sacó o abrió ese cofre";
            }
            string parcial = tomadas + " " + entrada.Nombre;
            // The partial message appears only when space ran out before the request was met;
            // otherwise the count taken is reported.
            return faltoEspacio && tomadas < pedida
                ? "Solo cabían " + parcial + " en tu inventario"
                : "Tomaste " + parcial;
        }

        // ------------------------------------------------------------ Ventana

        internal static void Dibujar()
        {
            if (_soltarFoco)
            {
                // Clears any keyboard focus left over from before the window opened or was hidden.
                GUIUtility.keyboardControl = 0;
                _soltarFoco = false;
            }
            if (!_visible)
            {
                BuscadorConFoco = false;
                return;
            }

            if (!_rectIniciado)
            {
                // The open height is the smaller of AltoMaximo and the screen height minus 160; a
                // 1080 screen gives 560 and a 600 screen gives 440.
                _altoExpandido = Mathf.Min(AltoMaximo, Screen.height - 160f);
                _rect = new Rect(PosicionInicial(), new Vector2(AnchoVentana, _altoExpandido));
                _minimizada = CofreFijoPlugin.Instancia != null && CofreFijoPlugin.Instancia.BuscadorMinimizado;
                _rectIniciado = true;
            }

            Event e = Event.current;
            if (BuscadorConFoco && e.type == EventType.MouseDown && !_rect.Contains(e.mousePosition))
            {
                GUIUtility.keyboardControl = 0;
                BuscadorConFoco = false;
            }

            // The toggle from the header button is applied only at Layout, so the Layout and
            // Repaint of one frame lay out the same controls.
            if (_alternarMinimizada && e.type == EventType.Layout)
            {
                _alternarMinimizada = false;
                _minimizada = !_minimizada;
                GUIUtility.keyboardControl = 0;
            }

            // Alto decidido aquí, en el Layout: en el Repaint GUILayout.Window ya va con
            // el alto recién puesto y solo cogería el del frame anterior.
            if (e.type == EventType.Layout)
            {
                _filtroDelLayout = (_busqueda ?? string.Empty).Trim().ToLowerInvariant();
                // Compact when minimized or when the search is empty, because then only the header
                // or the hint is drawn; a height of 0 lets GUILayout.Window shrink the window to
                // its content.
                int estado = _minimizada || _filtroDelLayout.Length == 0 ? EstadoCompacta : EstadoExpandida;
                // The height is set only when the state changes, so a user's own resizing is not
                // reset on every frame.
                if (estado != _estadoAlto)
                {
                    _estadoAlto = estado;
                    _rect.height = estado == EstadoCompacta ? 0f : _altoExpandido;
                }
            }

            GUISkin skinAnterior = GUI.skin;
            if (EstiloValheim.Asegurar())
            {
                GUI.skin = EstiloValheim.Skin;
            }
            try
            {
                _rect = GUILayout.Window(IdVentana, _rect, Contenido, string.Empty);
            }
            finally
            {
                // Restored in finally so an exception inside the window cannot leave the
                // game-styled skin active for other GUI code.
                GUI.skin = skinAnterior;
            }
        }

        private static Vector2 PosicionInicial()
        {
            CofreFijoPlugin plugin = CofreFijoPlugin.Instancia;
            Vector2 guardada = plugin != null ? plugin.BuscadorPosicion : new Vector2(-1f, -1f);
            // A negative coordinate means no saved position, and the window is centred.
            if (guardada.x < 0f || guardada.y < 0f)
            {
                return new Vector2((Screen.width - AnchoVentana) / 2f, (Screen.height - _altoExpandido) / 2f);
            }
            // A saved position is clamped so the window is fully inside horizontally and at least
            // AltoMinimoVisible pixels remain on screen vertically; with a 1920 wide screen x can
            // be at most 1450.
            return new Vector2(
                Mathf.Clamp(guardada.x, 0f, Mathf.Max(0f, Screen.width - AnchoVentana)),
                Mathf.Clamp(guardada.y, 0f, Mathf.Max(0f, Screen.height - AltoMinimoVisible)));
        }

        // Estilo de una ventana del cofre; si el estilo del cofre no cargó, la de Unity de toda la vida
        private static GUIStyle Estilo(GUIStyle delCofre, GUIStyle deUnity)
        {
            return EstiloValheim.Listo && delCofre != null ? delCofre : deUnity;
        }

        private static bool _minimizada;
        private static bool _alternarMinimizada;
        private static string _filtroDelLayout = string.Empty;
        /// <summary>
        /// Starts at a value that matches neither state, so the first Layout always sets the
        /// height.
        /// </summary>
        private static int _estadoAlto = EstadoSinDecidir;
        private const int EstadoSinDecidir = -1;
        private const int EstadoCompacta = 0;
        private const int EstadoExpandida = 1;
        private const float AnchoVentana = 470f;
        private const float AltoMaximo = 560f;
        private const float TamIcono = 32f;
        private const float AnchoBotonMinimizar = 26f;
        private static Vector2 _scroll;
        private static float _proximoRefresco;
        private static bool _visible;
        private static bool _soltarFoco;
        private static int _cofresVistos;

        private static Rect _rect;
        private static bool _rectIniciado;
        // Alto en la forma desplegada.
        private static float _altoExpandido;

        private static string _busqueda = "";

        private const float MargenIcono = 3f;
        private const float AltoMinimoVisible = 60f;
        private const float AnchoBotonUno = 34f;
        private const float AnchoBotonPila = 44f;
        private const float AnchoBotonTodo = 48f;
        private const float AnchoBarraVertical = 12f;

        private static void Cabecera()
        {
            GUILayout.BeginHorizontal();
            // An empty space as wide as the button on the right keeps the title centred.
            GUILayout.Space(AnchoBotonMinimizar);
            GUILayout.Label("Cofres cercanos", Estilo(EstiloValheim.Titulo, GUI.skin.label), GUILayout.ExpandWidth(true));
            if (GUILayout.Button(_minimizada ? "+" : "–", Estilo(EstiloValheim.BotonMinimizar, GUI.skin.button), GUILayout.Width(AnchoBotonMinimizar), GUILayout.Height(AnchoBotonMinimizar)))
            {
                _alternarMinimizada = true;
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Window body callback. It returns early when minimized or when the search is empty, and
        /// in every path it updates BuscadorConFoco where needed and finishes with GUI.DragWindow
        /// so the window can be dragged.
        /// </summary>
        private static void Contenido(int id)
        {
            Event e = Event.current;

            // Enter o Escape en el buscador le quitan el foco.
            if (GUI.GetNameOfFocusedControl() == NombreBuscador && e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter || e.keyCode == KeyCode.Escape)
                {
                    GUIUtility.keyboardControl = 0;
                    e.Use();
                }
            }

            Cabecera();

            if (_minimizada)
            {
                BuscadorConFoco = false;
                GUI.DragWindow();
                return;
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Buscar:", GUILayout.Width(56f));
            GUI.SetNextControlName(NombreBuscador);
            _busqueda = GUILayout.TextField(_busqueda ?? "");
            if (GUILayout.Button("Borrar", GUILayout.Width(60f)))
            {
                _busqueda = string.Empty;
                GUIUtility.keyboardControl = 0;
            }
            GUILayout.EndHorizontal();

            GUILayout.Label(Resumen(), Estilo(EstiloValheim.TextoPequeno, GUI.skin.label));
            GUILayout.Space(2f);

            // Uses the filter captured at Layout, not _busqueda, so that typing between Layout and
            // Repaint cannot change how many rows are drawn.
            string filtro = _filtroDelLayout;
            if (filtro.Length == 0)
            {
                if (Entradas.Count > 0)
                {
                    GUILayout.Label("Escribe arriba para buscar en los cofres.");
                }
                BuscadorConFoco = GUI.GetNameOfFocusedControl() == NombreBuscador;
                GUI.DragWindow();
                return;
            }

            _scroll = GUILayout.BeginScrollView(_scroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUI.skin.scrollView);

            // Row width is the window width minus the window padding, the vertical scrollbar and
            // the scroll view padding, so rows never need a horizontal scrollbar.
            float anchoFila = _rect.width
                              - GUI.skin.window.padding.horizontal
                              - AnchoBarraVertical - GUI.skin.scrollView.padding.horizontal;
            int mostradas = 0;
            foreach (Entrada entrada in Entradas)
            {
                // A row matches when the search text appears in its lower-cased localized name or
                // in its internal name.
                if (entrada.Nombre.ToLowerInvariant().IndexOf(filtro, StringComparison.Ordinal) < 0
                    && entrada.Interno.IndexOf(filtro, StringComparison.Ordinal) < 0)
                {
                    continue;
                }
                // Checked after a match, so the notice appears only when a match beyond
                // MaximoFilas exists.
                if (mostradas >= MaximoFilas)
                {
                    GUILayout.Label("... hay más. Escribe en el buscador para acotar.");
                    break;
                }
                mostradas++;
                DibujarFila(entrada, anchoFila);
            }
            // Shown only when rows exist; with no rows at all, Resumen already explains that the
            // chests are empty.
            if (mostradas == 0 && Entradas.Count > 0)
            {
                GUILayout.Label("Nada coincide con \"" + _busqueda + "\"");
            }
            GUILayout.EndScrollView();

            BuscadorConFoco = GUI.GetNameOfFocusedControl() == NombreBuscador;
            GUI.DragWindow();
        }

        private static string Resumen()
        {
            CofreFijoPlugin plugin = CofreFijoPlugin.Instancia;
            // The range is rounded to whole metres.
            string rango = (plugin != null ? plugin.Rango : 0f).ToString("0") + " m";
            if (_cofresVistos == 0)
            {
                // No permitted chest is in range; this comes before the check for an empty list.
                return "No hay cofres a menos de " + rango + " a los que tengas acceso";
            }
            if (Entradas.Count == 0)
            {
                return _cofresVistos == 1
                    ? "El cofre a menos de " + rango + " está vacío"
                    : "Los " + _cofresVistos + " cofres a menos de " + rango + " están vacíos";
            }
            return Entradas.Count + (Entradas.Count == 1 ? " objeto distinto" : " objetos distintos")
                   + " en " + _cofresVistos + (_cofresVistos == 1 ? " cofre" : " cofres") + " a menos de " + rango;
        }

        /// <summary>
        /// El texto ocupa todo lo que queda entre el icono y los botones para que no
        /// crezca a lo loco con nombres largos de categoría.
        /// </summary>
        private static float AnchoTexto(float anchoFila, GUIStyle fila)
        {
            // Each of the three buttons adds its horizontal margin to the width they take.
            int margen = GUI.skin.button.margin.horizontal;
            float anchoBotones = AnchoBotonUno + AnchoBotonPila + AnchoBotonTodo + 3 * margen;
            // Never narrower than 60, even when the window is too narrow for the buttons.
            return Mathf.Max(60f, anchoFila - fila.padding.horizontal - TamIcono - anchoBotones - GUI.skin.label.margin.horizontal);
        }

        private static void DibujarFila(Entrada entrada, float anchoFila)
        {
            GUIStyle fila = Estilo(EstiloValheim.Fila, GUIStyle.none);
            GUILayoutOption anchoTexto = GUILayout.Width(AnchoTexto(anchoFila, fila));

            GUILayout.BeginHorizontal(fila, GUILayout.Width(anchoFila));

            // El icono sale del juego: el mismo que ves en la celda del cofre
            Rect zona = GUILayoutUtility.GetRect(TamIcono, TamIcono, GUILayout.Width(TamIcono), GUILayout.Height(TamIcono));
            DibujarIcono(zona, entrada.Muestra);

            GUILayout.BeginVertical(anchoTexto);
            GUILayout.Label(entrada.Calidad > 1 ? entrada.Nombre + " (calidad " + entrada.Calidad + ")" : entrada.Nombre, anchoTexto);
            GUILayout.Label(entrada.Total + " en " + entrada.Cofres.Count + (entrada.Cofres.Count == 1 ? " cofre" : " cofres"), Estilo(EstiloValheim.TextoPequeno, GUI.skin.label), anchoTexto);
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            if (GUILayout.Button("1", GUILayout.Width(AnchoBotonUno), GUILayout.Height(TamIcono)))
            {
                Pedir(entrada, 1);
            }
            int porPila = entrada.Muestra.m_shared.m_maxStackSize;
            if (porPila > 1)
            {
                if (GUILayout.Button("Pila", GUILayout.Width(AnchoBotonPila), GUILayout.Height(TamIcono)))
                {
                    Pedir(entrada, porPila);
                }
            }
            else
            {
                GUILayout.Space(AnchoBotonPila + GUI.skin.button.margin.horizontal);
            }
            if (GUILayout.Button("Todo", GUILayout.Width(AnchoBotonTodo), GUILayout.Height(TamIcono)))
            {
                // Asks for the row's total as of the last rebuild; Tomar takes less if sources
                // vanished or the inventory fills up.
                Pedir(entrada, entrada.Total);
            }

            GUILayout.EndHorizontal();
        }

        private static void Pedir(Entrada entrada, int cantidad)
        {
            // Desde la GUI no se mueve nada: se aplaza a la siguiente llamada a Actualizar
            _pendiente = entrada;
            _cantidadPendiente = cantidad;
        }

        // Sprite.textureRect va en píxeles de la textura compartida: se pasa a coordenadas
        // de textura para dibujar solo el trozo del icono.
        private static void DibujarIcono(Rect zona, ItemDrop.ItemData item)
        {
            // Textures are drawn only during Repaint; items without icons draw nothing.
            if (Event.current.type != EventType.Repaint || item.m_shared.m_icons == null || item.m_shared.m_icons.Length == 0)
            {
                return;
            }
            // Fondo de casilla con el icono dentro.
            if (EstiloValheim.Listo && EstiloValheim.FondoCasilla != null)
            {
                GUI.DrawTexture(zona, EstiloValheim.FondoCasilla);
                // The icon is inset by MargenIcono on each side so the slot background shows
                // around it.
                zona = new Rect(zona.x + MargenIcono, zona.y + MargenIcono, zona.width - 2 * MargenIcono, zona.height - 2 * MargenIcono);
            }
            Sprite icono = item.GetIcon();
            Texture2D textura = icono != null ? icono.texture : null;
            if (textura == null)
            {
                return;
            }
            Rect uv = icono.textureRect;
            GUI.DrawTextureWithTexCoords(zona, textura,
                new Rect(uv.x / textura.width, uv.y / textura.height, uv.width / textura.width, uv.height / textura.height));
        }

        // ------------------------------------------------------------ Mensajes

        private static Entrada _pendiente;
        private static int _cantidadPendiente;

        private static void Mensaje(string texto)
        {
            MessageHud hud = MessageHud.instance;
            // Empty text is not shown.
            if (hud != null && !string.IsNullOrEmpty(texto))
            {
                hud.ShowMessage(MessageHud.MessageType.Center, texto);
            }
        }
    }
}
