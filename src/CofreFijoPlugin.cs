/*
 * Binds keyboard shortcuts that link nearby chests, send the player's inventory into them and top
 * up open stacks from them. It also holds the config entries the two on-screen windows read. Awake
 * binds every setting, loads the manual item rules and the category keyword lists, and then
 * applies the Harmony patches. Update reads at most one shortcut per frame, and none while a
 * window, a menu or a text field has focus. Sending groups movable items by internal name,
 * subtracts a per-item reserve, scores the nearest linked chests for each stack and saves each
 * chest it changed. Refilling works the other way, pulling items with the same name and quality
 * from the chests until each open stack is full.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CofreFijo
{
    /// <summary>
    /// With a soft dependency on the ExtraSlots plugin, BepInEx loads this plugin after ExtraSlots
    /// when it is installed and still loads it when it is absent.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("shudnal.ExtraSlots", BepInDependency.DependencyFlags.SoftDependency)]
    public class CofreFijoPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "velratec.cofrefijo";
        public const string PluginName = "CofreFijo";
        public const string PluginVersion = "1.1.5";

        /// <summary>
        /// Awake sets this before anything else, so static code can reach the config-backed members
        /// such as Rango and CofresCercanos through one instance.
        /// </summary>
        internal static CofreFijoPlugin Instancia;

        /// <summary>
        /// Harmony's AccessTools looks this up once by name, and it can find non-public methods. If
        /// the lookup returns null, Guardar skips saving.
        /// </summary>
        private static readonly MethodInfo MetodoGuardarCofre =
            AccessTools.Method(typeof(Container), "Save");

        #region Configuración

        private ConfigEntry<KeyboardShortcut> _teclaVincular;
        private ConfigEntry<KeyboardShortcut> _teclaEnviar;
        private ConfigEntry<KeyboardShortcut> _teclaRellenar;
        private ConfigEntry<float> _rango;
        private ConfigEntry<bool> _incluirEquipado;
        private ConfigEntry<int> _dejarMinimoPorItem;
        private ConfigEntry<int> _dejarMinimoMunicion;
        private ConfigEntry<string> _listaPieles;
        private ConfigEntry<string> _listaMinerales;
        private ConfigEntry<string> _listaMadera;
        private ConfigEntry<string> _listaSemillas;
        private ConfigEntry<string> _listaMonstruos;
        private ConfigEntry<string> _categoriasPropias;
        private ConfigEntry<bool> _autoVincular;
        private ConfigEntry<KeyboardShortcut> _teclaCategorias;
        private ConfigEntry<string> _reglasPorItem;
        private ConfigEntry<bool> _buscadorActivo;
        private ConfigEntry<bool> _buscadorSoloVinculados;
        private ConfigEntry<Vector2> _buscadorPosicion;
        private ConfigEntry<bool> _buscadorMinimizado;

        internal Vector2 BuscadorPosicion
        {
            // Before Awake binds the entry, the getter returns (-1,-1), which is the same value
            // the config default uses to mean "center the window".
            get => _buscadorPosicion != null ? _buscadorPosicion.Value : new Vector2(-1f, -1f);
            // The setter writes only when the value differs, so assigning the same position every
            // frame does not set the config entry again.
            set { if (_buscadorPosicion != null && _buscadorPosicion.Value != value) _buscadorPosicion.Value = value; }
        }

        internal bool BuscadorMinimizado
        {
            get => _buscadorMinimizado != null && _buscadorMinimizado.Value;
            set { if (_buscadorMinimizado != null && _buscadorMinimizado.Value != value) _buscadorMinimizado.Value = value; }
        }

        internal bool AutoVincularNuevos => _autoVincular != null && _autoVincular.Value;

        /// <summary>
        /// Si el buscador se abre al abrir el inventario.
        /// </summary>
        internal bool BuscadorActivo => _buscadorActivo != null && _buscadorActivo.Value;

        /// <summary>Si el buscador solo mira los cofres vinculados o los del área.</summary>
        internal bool BuscadorSoloVinculados => _buscadorSoloVinculados != null && _buscadorSoloVinculados.Value;

        /// <summary>
        /// Rango de los cofres, igual que el de enviar y rellenar.
        /// Se lee de configuración en cada uso; devuelve el valor por defecto
        /// si la entrada ya no existe.
        /// </summary>
        internal float Rango => _rango != null ? _rango.Value : 20f;

        #endregion

        private void Awake()
        {
            Instancia = this;

            _teclaVincular = Config.Bind("1 - Teclas", "TeclaVincular",
                new KeyboardShortcut(KeyCode.K),
                "Mirando un cofre, lo vincula. Si ya estaba vinculado, lo desvincula.");

            _teclaEnviar = Config.Bind("1 - Teclas", "TeclaEnviar",
                new KeyboardShortcut(KeyCode.J),
                "Reparte tu inventario entre los cofres vinculados que esten dentro del rango.");

            _teclaRellenar = Config.Bind("1 - Teclas", "TeclaRellenar",
                new KeyboardShortcut(KeyCode.U),
                "Rellena desde los cofres las pilas que ya traes, hasta su maximo. No trae items nuevos.");

            // AcceptableValueRange limits the range to 1–200 m. Rango falls back to the same 20 m
            // default when the entry is missing.
            _rango = Config.Bind("2 - General", "Rango", 20f,
                new ConfigDescription("Distancia maxima en metros entre tu personaje y un cofre para poder enviarle cosas.",
                    new AcceptableValueRange<float>(1f, 200f)));

            _incluirEquipado = Config.Bind("2 - General", "IncluirEquipado", false,
                "Si esta activo, tambien envia lo que traes equipado. Recomendado dejarlo apagado.");

            // A reserve of 0 turns the feature off, and ReservaPendiente then returns 0 at once
            // without scanning the inventory.
            _dejarMinimoPorItem = Config.Bind("3 - Reservas", "DejarMinimoPorItem", 0,
                new ConfigDescription("Unidades de cada item que siempre se quedan contigo. 0 = mandar todo.",
                    new AcceptableValueRange<int>(0, 100)));

            _dejarMinimoMunicion = Config.Bind("3 - Reservas", "DejarMinimoMunicion", 0,
                new ConfigDescription("Unidades de cada tipo de municion que siempre se quedan contigo (flechas, etc). 0 = mandar todo.",
                    new AcceptableValueRange<int>(0, 500)));

            // Each keyword list is comma separated and is parsed into the Categorias arrays by
            // RecargarListas through Categorias.ParseLista.
            _listaPieles = Config.Bind("4 - Categorias", "Pieles",
                "hide,pelt,leather,scale",
                "Textos que, si aparecen en el nombre interno del item, lo marcan como piel. Separados por coma.");

            _listaMinerales = Config.Bind("4 - Categorias", "Minerales",
                "ore,ingot,scrap,metal,coal,copper,tin,bronze,iron,silver,flametal,obsidian,flint,stone",
                "Textos que marcan un material como mineral. Separados por coma.");

            _listaMadera = Config.Bind("4 - Categorias", "Madera",
                "wood,log,beech,fir,oak,birch,yggdrasil,resin",
                "Textos que marcan un material como madera. Separados por coma.");

            _listaSemillas = Config.Bind("4 - Categorias", "Semillas",
                "seed,sapling",
                "Textos que marcan un material como semilla. Separados por coma.");

            _listaMonstruos = Config.Bind("4 - Categorias", "Monstruos",
                "greydwarfeye,bonefragments,witheredbone,entrails,necktail,wolffang,freezegland,ticksack,chitin,carapace,guck,bloodbag,softtissue",
                "Textos que marcan un material como despojo de monstruo. Separados por coma.");

            _categoriasPropias = Config.Bind("5 - Categorias propias", "Propias", "",
                "Tus propias categorias, ademas de las que trae el mod. Formato: Nombre=palabra1,palabra2;Otro\n" +
                "Las palabras son opcionales: con ellas se clasifican solos los items cuyo nombre interno las contenga, y sin ellas la categoria solo se usa al asignarla a mano desde la ventana. Ejemplo: Pociones=mead,potion;Gemas");

            _autoVincular = Config.Bind("2 - General", "AutoVincularNuevos", true,
                "Vincula automaticamente cada cofre nuevo que construyas.");

            _teclaCategorias = Config.Bind("1 - Teclas", "TeclaCategorias",
                new KeyboardShortcut(KeyCode.F6),
                "Abre la ventana para elegir a mano la categoria de cada item.");

            // After Iniciar, ReglasItems owns this entry: it reads it and rewrites it whenever a
            // rule is assigned or removed from the window.
            _reglasPorItem = Config.Bind("6 - Reglas por item", "CategoriasElegidas", "",
                "Categorias elegidas a mano desde la ventana. Formato: item=Categoria;item=Categoria");

            _buscadorActivo = Config.Bind("7 - Buscador de cofres", "VerAlAbrirInventario", true,
                "Al abrir el inventario muestra, a un lado, lo que hay en los cofres del area, con buscador y botones para traerlo.");

            _buscadorSoloVinculados = Config.Bind("7 - Buscador de cofres", "SoloVinculados", false,
                "Si lo enciendes, el buscador solo mira los cofres vinculados. Apagado mira todos los del area a los que tengas acceso. El area es la misma distancia de '2 - General / Rango'.");

            // The (-1,-1) default tells the window to center itself, and the BuscadorPosicion
            // getter returns the same value.
            _buscadorPosicion = Config.Bind("7 - Buscador de cofres", "Posicion", new Vector2(-1f, -1f),
                "Donde dejaste la ventana, en pixeles desde la esquina de arriba a la izquierda. Se guarda sola al cerrar el inventario. Con -1 vuelve a salir en el centro de la pantalla.");

            _buscadorMinimizado = Config.Bind("7 - Buscador de cofres", "Minimizado", false,
                "Si la ventana estaba minimizada. Se guarda sola al cerrar el inventario.");

            // The manual rules and the keyword lists are loaded before PatchAll, so they are
            // filled in before any patched game method can run.
            ReglasItems.Iniciar(_reglasPorItem);
            RecargarListas();

            // A change to any one of the six list entries re-parses all of them, so the Categorias
            // data stays consistent while the game runs.
            _listaPieles.SettingChanged += (s, e) => RecargarListas();
            _listaMinerales.SettingChanged += (s, e) => RecargarListas();
            _listaMadera.SettingChanged += (s, e) => RecargarListas();
            _listaSemillas.SettingChanged += (s, e) => RecargarListas();
            _listaMonstruos.SettingChanged += (s, e) => RecargarListas();
            _categoriasPropias.SettingChanged += (s, e) => RecargarListas();

            // This patches every Harmony-attributed class in this assembly, using the plugin GUID
            // as the Harmony id.
            new Harmony(PluginGuid).PatchAll(Assembly.GetExecutingAssembly());
            Logger.LogInfo("CofreFijo " + PluginVersion + " cargado.");
        }

        /// <summary>
        /// It replaces each built-in keyword array as a whole and reloads the custom categories. It
        /// runs once at startup and again on every list edit.
        /// </summary>
        private void RecargarListas()
        {
            Categorias.Pieles = Categorias.ParseLista(_listaPieles.Value);
            Categorias.Minerales = Categorias.ParseLista(_listaMinerales.Value);
            Categorias.Madera = Categorias.ParseLista(_listaMadera.Value);
            Categorias.Semillas = Categorias.ParseLista(_listaSemillas.Value);
            Categorias.Monstruos = Categorias.ParseLista(_listaMonstruos.Value);
            Categorias.CargarPropias(_categoriasPropias.Value);
        }

        private void OnGUI()
        {
            // Both windows are drawn here on every OnGUI call, with no condition at this level.
            VentanaCategorias.Dibujar();
            BuscadorCofres.Dibujar();
        }

        private void Update()
        {
            // This runs before any early return, so the chest browser keeps updating while the
            // player types or a menu is open.
            BuscadorCofres.Actualizar();

            // Typing in chat, in the console or in a text prompt must not fire any shortcut,
            // including the category window toggle.
            if (EscribiendoTexto())
                return;

            // The category key is checked before the window-open guard, so the same key closes the
            // window again.
            if (_teclaCategorias.Value.IsDown())
            {
                VentanaCategorias.Alternar();
                return;
            }

            // While the category window is open, only Escape is handled and every other mod
            // shortcut is ignored.
            if (VentanaCategorias.Abierta)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                    VentanaCategorias.Cerrar();
                return;
            }

            Player jugador = Player.m_localPlayer;
            if (jugador == null)
                return;

            // This check comes after the category keys, so the category window can be toggled even
            // with the inventory or the menu open.
            if (InterfazBloquea())
                return;

            // The else-if chain runs at most one action per frame. Linking wins over sending, and
            // sending wins over refilling, when several shortcuts fire together.
            if (_teclaVincular.Value.IsDown())
                AlternarCofreApuntado(jugador);
            else if (_teclaEnviar.Value.IsDown())
                Enviar(jugador);
            else if (_teclaRellenar.Value.IsDown())
                Rellenar(jugador);
        }

        /// <summary>
        /// Con el menú, el inventario o un campo de texto abiertos no se
        /// atienden las teclas del mod.
        /// </summary>
        private static bool InterfazBloquea()
        {
            return Menu.IsVisible() || InventoryGui.IsVisible() || EscribiendoTexto();
        }

        private static bool EscribiendoTexto()
        {
            if (TextInput.IsVisible() || Console.IsVisible())
                return true;
            // Chat is checked on its own because it can be on screen without focus, and only
            // focused chat blocks the shortcuts.
            Chat chat = Chat.instance;
            return chat != null && chat.HasFocus();
        }

        private void AlternarCofreApuntado(Player jugador)
        {
            GameObject apuntado = jugador.GetHoverObject();
            // GetComponentInParent lets the hover land on a child object of the chest and still
            // find its Container.
            Container cofre = apuntado != null ? apuntado.GetComponentInParent<Container>() : null;
            if (cofre == null)
            {
                Mensaje("Apunta a un cofre para vincularlo");
                return;
            }

            // This is a toggle: a linked chest is unlinked and an unlinked one is linked. A false
            // return from Marcar only produces the failure message.
            bool vincular = !Vinculo.EstaVinculado(cofre);
            if (!Vinculo.Marcar(cofre, vincular))
            {
                Mensaje("No pude cambiar ese cofre, inténtalo de nuevo");
                return;
            }

            if (!vincular)
            {
                Mensaje("Cofre desvinculado");
                return;
            }

            // The category shown is derived from the chest's current contents. Ninguna means none
            // could be derived, and in that case ElegirDestino can later give it the category of
            // the first item it accepts.
            Categoria actual = Categorias.DeCofre(cofre.GetInventory());
            Mensaje(actual == Categoria.Ninguna
                ? "Cofre vinculado y libre: se le asignará categoría sola"
                : "Cofre vinculado: " + Categorias.Nombre(actual));
        }

        #region Enviar

        private void Enviar(Player jugador)
        {
            // Only linked chests within range that are not in use and are accessible get in,
            // sorted nearest first, and network ownership of each one is claimed while collecting
            // them.
            List<Destino> destinos = ReunirDestinos(jugador);
            if (destinos.Count == 0)
            {
                Mensaje("No hay cofres vinculados dentro de " + _rango.Value.ToString("0") + " m");
                return;
            }

            Inventory mio = jugador.GetInventory();
            if (mio == null)
                return;

            // movidos counts stacks moved, not units. pendientes counts stacks left behind, and
            // their categories are collected for the summary message.
            int movidos = 0;
            int pendientes = 0;
            // This is a set so that each chest is saved once even if it received several stacks.
            HashSet<Container> tocados = new HashSet<Container>();
            HashSet<Categoria> categoriasPendientes = new HashSet<Categoria>();

            // Items in external slots are fetched once. They are never moved, but ReservaPendiente
            // counts them toward the reserve of their item.
            HashSet<ItemDrop.ItemData> enSlots = SlotsExternos.ItemsEnSlots();
            foreach (GrupoItems grupo in AgruparMovibles(mio, enSlots))
            {
                // Lo que no se puede mover del mismo item descuenta de la reserva.
                int reserva = ReservaPendiente(mio, grupo, enSlots);
                // The reserve is taken from the first stacks of the group. Example: with a reserve
                // of 5 and stacks of 3 and 10, the 3 stays whole and 2 are still owed, so 8 of the
                // 10 are sent.
                foreach (ItemDrop.ItemData item in grupo.Items)
                {
                    int cantidad = item.m_stack - reserva;
                    if (cantidad <= 0)
                    {
                        reserva -= item.m_stack;
                        continue;
                    }
                    // Once a stack has covered what is left of the reserve, the later stacks of
                    // the group are sent in full.
                    reserva = 0;

                    // The destination is chosen again for every stack, so stacks of one item can
                    // land in different chests when the first chest fills up.
                    Destino destino = ElegirDestino(destinos, item, cantidad);
                    if (destino != null && Mover(mio, destino.Inventario, item, cantidad))
                    {
                        movidos++;
                        tocados.Add(destino.Cofre);
                    }
                    else
                    {
                        pendientes++;
                        // DescribirPendientes drops Ninguna from the names it lists, so an
                        // uncategorized stack only adds to the count.
                        categoriasPendientes.Add(Categorias.DeItem(item));
                    }
                }
            }

            // Saving happens after all moves, once per chest that received something.
            foreach (Container cofre in tocados)
                Guardar(cofre);

            string falta = DescribirPendientes(pendientes, categoriasPendientes);
            if (movidos == 0)
            {
                // When nothing moved, the message is either the leftover summary or, when no stack
                // was even tried, that there was nothing to send.
                Mensaje(pendientes > 0 ? falta : "No hay nada que enviar");
                return;
            }

            // Example: 4 stacks sent into 2 chests gives "Enviados 4 objetos a 2 cofres".
            string enviados = "Enviados " + movidos + (movidos == 1 ? " objeto a " : " objetos a ") +
                              tocados.Count + (tocados.Count == 1 ? " cofre" : " cofres");
            Mensaje(pendientes > 0 ? enviados + ". " + falta : enviados);
        }

        /// <summary>
        /// Explica por qué algo se quedó en el inventario, agrupando por categoría
        /// para no listar el nombre de cada item uno por uno: "falta cofre de
        /// consumibles, minerales" se lee de un vistazo y dice qué hay que hacer.
        /// </summary>
        private static string DescribirPendientes(int sinDestino, HashSet<Categoria> categorias)
        {
            // Example: 3 stacks left behind with the categories {Minerales, Ninguna} gives "3
            // objetos se quedaron: falta cofre de" followed by the name Categorias.Nombre returns
            // for Minerales.
            string resumen = sinDestino + (sinDestino == 1 ? " objeto se quedó" : " objetos se quedaron");
            List<string> nombres = new List<string>();
            foreach (Categoria c in categorias)
            {
                if (c != Categoria.Ninguna)
                    nombres.Add(Categorias.Nombre(c));
            }
            // When every leftover stack was uncategorized, the only reason left to report is a
            // lack of space.
            if (nombres.Count == 0)
                return resumen + ": no hay cofre con espacio";
            // The ordinal sort makes the text independent of the HashSet iteration order.
            nombres.Sort(StringComparer.Ordinal);
            return resumen + ": falta cofre de " + string.Join(", ", nombres.ToArray());
        }

        #endregion

        #region Rellenar

        /// <summary>
        /// Completa las pilas abiertas que ya traes hasta su máximo, tomando de los
        /// cofres. A diferencia de enviar, esto empieza por lo que te falta y no por
        /// lo que te sobra, así que no necesita categorías ni reservas.
        /// Solo usa lo que ya traes: si un objeto no está en tu inventario, no lo
        /// trae.
        /// </summary>
        private void Rellenar(Player jugador)
        {
            List<Destino> destinos = ReunirDestinos(jugador);
            if (destinos.Count == 0)
            {
                Mensaje("No hay cofres vinculados dentro de " + _rango.Value.ToString("0") + " m");
                return;
            }

            Inventory mio = jugador.GetInventory();
            if (mio == null)
                return;

            int movidos = 0;
            HashSet<Container> tocados = new HashSet<Container>();
            // The demand is computed once before any move, so stacks that grow during this call
            // are not measured again.
            List<Faltante> faltantes = CalcularFaltantes(mio);

            foreach (Faltante falta in faltantes)
            {
                int pendiente = falta.Falta;
                // Chests are visited nearest first, in the order ReunirDestinos sorted them.
                foreach (Destino destino in destinos)
                {
                    if (pendiente <= 0)
                        break;

                    // Recorrer una copia porque el inventario se modifica al mover.
                    foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(destino.Inventario.GetAllItems()))
                    {
                        if (pendiente <= 0)
                            break;
                        // Only the same internal name with the same quality counts, so a chest
                        // stack of another quality never fills an open stack.
                        if (item.m_shared == null || !string.Equals(item.m_shared.m_name, falta.Nombre, StringComparison.Ordinal) ||
                            item.m_quality != falta.Calidad)
                            continue;

                        // Example: if 25 are still needed and the chest stack holds 10, all 10 are
                        // taken and 15 are left for the next chest stack or chest.
                        int cantidad = Math.Min(pendiente, item.m_stack);

                        // Antes de mover, medir lo que cabe.
                        ItemDrop.ItemData muestra = item.Clone();
                        muestra.m_stack = cantidad;
                        // The clone is added to the player before the chest is reduced, so when
                        // the add fails the chest stack stays untouched and the loop goes on to
                        // the next one.
                        if (mio.CanAddItem(muestra, cantidad) && mio.AddItem(muestra))
                        {
                            destino.Inventario.RemoveItem(item, cantidad);
                            tocados.Add(destino.Cofre);
                            pendiente -= cantidad;
                            // This counts units, unlike Enviar, which counts stacks.
                            movidos += cantidad;
                        }
                    }
                }
            }

            foreach (Container cofre in tocados)
                Guardar(cofre);

            if (movidos == 0)
            {
                Mensaje("No hay nada con qué rellenar");
                return;
            }
            Mensaje("Rellenadas " + movidos + (movidos == 1 ? " unidad desde " : " unidades desde ") +
                    tocados.Count + (tocados.Count == 1 ? " cofre" : " cofres"));
        }

        /// <summary>
        /// Lo que falta en cada pila abierta, agrupado por nombre y calidad: varias
        /// pilas del mismo item se completan con lo mismo.
        /// </summary>
        private static List<Faltante> CalcularFaltantes(Inventory inventario)
        {
            Dictionary<string, Faltante> porItem = new Dictionary<string, Faltante>();
            foreach (ItemDrop.ItemData item in inventario.GetAllItems())
            {
                ItemDrop.ItemData.SharedData datos = item.m_shared;
                // Unstackable items, items with an empty name and full stacks add nothing to the
                // demand.
                if (datos == null || datos.m_maxStackSize <= 1 || string.IsNullOrEmpty(datos.m_name))
                    continue;
                int falta = datos.m_maxStackSize - item.m_stack;
                if (falta <= 0)
                    continue;

                // The key is name plus quality. Example: with a maximum of 50 and stacks of 30 and
                // 45 at the same quality, the missing amount is 20 + 5 = 25.
                string clave = datos.m_name + "#" + item.m_quality;
                if (!porItem.TryGetValue(clave, out Faltante bolsa))
                {
                    bolsa = new Faltante { Nombre = datos.m_name, Calidad = item.m_quality };
                    porItem[clave] = bolsa;
                }
                bolsa.Falta += falta;
            }
            return new List<Faltante>(porItem.Values);
        }

        #endregion

        private List<Destino> ReunirDestinos(Player jugador)
        {
            List<Destino> destinos = new List<Destino>();
            foreach (CofreCercano cofre in CofresCercanos(jugador, true))
            {
                // Network ownership of each chest is claimed before Enviar or Rellenar reads or
                // changes its inventory.
                cofre.Vista.ClaimOwnership();
                destinos.Add(new Destino
                {
                    Cofre = cofre.Cofre,
                    Inventario = cofre.Inventario,
                    Categoria = Categorias.DeCofre(cofre.Inventario),
                    Distancia = cofre.Distancia
                });
            }
            return destinos;
        }

        internal class CofreCercano
        {
            internal Container Cofre;
            internal ZNetView Vista;
            internal Inventory Inventario;
            internal float Distancia;
        }

        /// <summary>
        /// Each call scans every Container loaded in the scene, so its cost grows with the number
        /// of loaded chests.
        /// </summary>
        internal List<CofreCercano> CofresCercanos(Player jugador, bool soloVinculados)
        {
            List<CofreCercano> cercanos = new List<CofreCercano>();
            Vector3 centro = jugador.transform.position;
            Container[] todos = UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None);
            foreach (Container cofre in todos)
            {
                if (cofre == null)
                    continue;
                // The linked check comes first, so unlinked chests skip the distance and access
                // checks when only linked chests are wanted.
                if (soloVinculados && !Vinculo.EstaVinculado(cofre))
                    continue;

                float distancia = Vector3.Distance(centro, cofre.transform.position);
                if (distancia > _rango.Value)
                    continue;

                // Chests that are currently in use are skipped.
                if (cofre.IsInUse())
                    continue;

                // PrivateArea.CheckAccess drops chests at positions the player has no access to.
                if (!PrivateArea.CheckAccess(cofre.transform.position, 0f, false, false))
                    continue;

                ZNetView vista = cofre.GetComponent<ZNetView>();
                // A chest without a valid network view is dropped along with its inventory.
                if (vista == null || !vista.IsValid())
                    continue;

                Inventory inventario = cofre.GetInventory();
                if (inventario == null)
                    continue;

                cercanos.Add(new CofreCercano { Cofre = cofre, Vista = vista, Inventario = inventario, Distancia = distancia });
            }

            // The list is sorted by ascending distance, so a caller that takes the first match
            // gets the nearest chest.
            cercanos.Sort((a, b) => a.Distancia.CompareTo(b.Distancia));
            return cercanos;
        }

        private class Destino
        {
            internal Container Cofre;
            internal Inventory Inventario;
            internal Categoria Categoria;
            internal float Distancia;
        }

        private class GrupoItems
        {
            internal string Clave;
            internal readonly List<ItemDrop.ItemData> Items = new List<ItemDrop.ItemData>();
        }

        private class Faltante
        {
            internal string Nombre;
            internal int Calidad;
            internal int Falta;
        }

        /// <summary>
        /// Guarda el cofre de inmediato, llamando al guardado propio del juego.
        /// </summary>
        internal static void Guardar(Container cofre)
        {
            if (cofre != null && MetodoGuardarCofre != null)
                MetodoGuardarCofre.Invoke(cofre, null);
        }

        /// <summary>
        /// Elige el cofre para un item: primero uno que ya lo tenga, luego uno de
        /// su categoría y, si no hay, uno libre que toma esa categoría. Un cofre
        /// no guarda su categoría, solo la deduce de lo que hay dentro.
        /// </summary>
        private static Destino ElegirDestino(List<Destino> destinos, ItemDrop.ItemData item, int cantidad)
        {
            Categoria cat = Categorias.DeItem(item);
            string nombre = item.m_shared != null ? item.m_shared.m_name : null;

            Destino mejor = null;
            int puntaje = 0;
            foreach (Destino destino in destinos)
            {
                int valor = 0;
                // A chest already holding the same internal name scores 2, and a chest whose
                // category matches scores 1. An uncategorized item can only score 2.
                if (!string.IsNullOrEmpty(nombre) && destino.Inventario.ContainsItemByName(nombre))
                    valor = 2;
                else if (cat != Categoria.Ninguna && destino.Categoria == cat)
                    valor = 1;

                if (valor == 0)
                    continue;
                // Capacity is checked for the full amount, so a chest that can only take part of
                // it is skipped.
                if (!destino.Inventario.CanAddItem(item, cantidad))
                    continue;
                // The strict comparison keeps the first chest at the top score, which is the
                // nearest one because destinos is sorted by distance.
                if (valor > puntaje)
                {
                    mejor = destino;
                    puntaje = valor;
                }
            }

            // Uncategorized items never claim a free chest: with no scored match they stay in the
            // inventory.
            if (mejor != null || cat == Categoria.Ninguna)
                return mejor;

            // Cofre libre: se le asigna la categoría de lo que le toca.
            foreach (Destino destino in destinos)
            {
                if (destino.Categoria != Categoria.Ninguna)
                    continue;
                if (!destino.Inventario.CanAddItem(item, cantidad))
                    continue;
                // This changes only the in-memory Destino, so later stacks in the same Enviar call
                // see this chest as having that category.
                destino.Categoria = cat;
                return destino;
            }

            return null;
        }

        private static bool Mover(Inventory origen, Inventory destino, ItemDrop.ItemData item, int cantidad)
        {
            if (cantidad <= 0)
                return false;

            // For a whole stack, the item itself is added to the chest and then removed from the
            // origin. A partial amount goes through a clone instead.
            if (cantidad >= item.m_stack)
            {
                if (!destino.CanAddItem(item, item.m_stack))
                    return false;
                if (!destino.AddItem(item))
                    return false;
                // An equipped item is taken off as it leaves, so the character stops using it.
                if (item.m_equipped)
                    Player.m_localPlayer.UnequipItem(item);
                origen.RemoveItem(item);
                return true;
            }

            // Example: for a stack of 10 with 8 to send, a clone of 8 goes into the chest and
            // RemoveItem leaves 2 with the player.
            ItemDrop.ItemData parte = item.Clone();
            parte.m_stack = cantidad;
            // The player keeps wearing the original; the part in the chest is not equipped.
            parte.m_equipped = false;
            if (!destino.CanAddItem(parte, cantidad))
                return false;
            if (!destino.AddItem(parte))
                return false;
            // The origin is reduced only after the add has succeeded. When either check fails, the
            // origin is left untouched.
            origen.RemoveItem(item, cantidad);
            return true;
        }

        /// <summary>
        /// Junta los items que se pueden mover, por nombre interno y no por referencia.
        /// Asi la reserva se aplica a cada tipo de item, aunque venga en varias pilas.
        /// </summary>
        private List<GrupoItems> AgruparMovibles(Inventory inventario, HashSet<ItemDrop.ItemData> enSlotsEspeciales)
        {
            // The list keeps the order in which each name was first seen, and the send loop
            // follows it. The dictionary only finds the group for a key.
            List<GrupoItems> lista = new List<GrupoItems>();
            Dictionary<string, GrupoItems> porNombre = new Dictionary<string, GrupoItems>();
            foreach (ItemDrop.ItemData item in inventario.GetAllItems())
            {
                if (!EsMovible(item, enSlotsEspeciales))
                    continue;

                string clave = item.m_shared != null ? item.m_shared.m_name : Categorias.NombreInterno(item);
                if (string.IsNullOrEmpty(clave))
                    continue;

                if (!porNombre.TryGetValue(clave, out GrupoItems grupo))
                {
                    grupo = new GrupoItems { Clave = clave };
                    porNombre[clave] = grupo;
                    lista.Add(grupo);
                }
                grupo.Items.Add(item);
            }
            return lista;
        }

        private bool EsMovible(ItemDrop.ItemData item, HashSet<ItemDrop.ItemData> enSlotsEspeciales)
        {
            if (item == null || item.m_shared == null)
                return false;

            // Fila 0 del inventario: la barra rápida.
            if (item.m_gridPos.y == 0)
                return false;

            if (enSlotsEspeciales != null && enSlotsEspeciales.Contains(item))
                return false;

            // Equipped items are movable only when IncluirEquipado is on.
            return _incluirEquipado.Value || !item.m_equipped;
        }

        /// <summary>
        /// Cuantas unidades del item que se reparte hay que dejar todavia, descontando
        /// las que no pueden moverse por equipadas, en la fila 0 o en un slot externo.
        /// </summary>
        private int ReservaPendiente(Inventory inventario, GrupoItems grupo, HashSet<ItemDrop.ItemData> enSlotsEspeciales)
        {
            // Ammunition uses its own reserve, judged by the category of the first stack in the
            // group.
            int reserva = Categorias.DeItem(grupo.Items[0]) == Categoria.Municion
                ? _dejarMinimoMunicion.Value
                : _dejarMinimoPorItem.Value;
            if (reserva <= 0)
                return 0;

            // Stacks of the same name that cannot be sent already stay with the player and count
            // toward the reserve. Example: with a reserve of 5 and 2 on the hotbar, 3 are left to
            // hold back from the movable stacks.
            int fijos = 0;
            foreach (ItemDrop.ItemData item in inventario.GetAllItems())
            {
                if (EsMovible(item, enSlotsEspeciales))
                    continue;
                if (item.m_shared != null && string.Equals(item.m_shared.m_name, grupo.Clave, StringComparison.Ordinal))
                    fijos += item.m_stack;
            }

            int pendiente = reserva - fijos;
            return pendiente > 0 ? pendiente : 0;
        }

        private static void Mensaje(string texto)
        {
            MessageHud hud = MessageHud.instance;
            // The message is shown centered on the HUD and is dropped without error when there is
            // no HUD instance.
            if (hud != null)
                hud.ShowMessage(MessageHud.MessageType.Center, texto);
        }
    }
}
