// Stand-in for Unity's immediate-mode GUI: GUI, GUILayout, GUILayoutUtility, GUIUtility, Event,
// GUIStyle, GUIStyleState and GUISkin. No renderer and no layout engine: a window runs its
// function, and each label, button and text field is written down in draw order (Dibujo), so
// the host can read what a window shows, click a button of a given row and type into a field.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, Repaint = 7, Layout = 8, Used = 12 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public void Use() => type = EventType.Used;
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }

    public enum TextClipping { Overflow, Clip }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.white;
        internal GUIStyleState Copia() => new GUIStyleState { background = background, textColor = textColor };
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle otro)
        {
            normal = otro.normal.Copia(); hover = otro.hover.Copia(); active = otro.active.Copia();
            focused = otro.focused.Copia(); onNormal = otro.onNormal.Copia(); onFocused = otro.onFocused.Copia();
            padding = Copia(otro.padding); margin = Copia(otro.margin); border = Copia(otro.border);
            contentOffset = otro.contentOffset; fontSize = otro.fontSize; font = otro.font; alignment = otro.alignment;
            wordWrap = otro.wordWrap; clipping = otro.clipping; fixedWidth = otro.fixedWidth;
        }

        private static RectOffset Copia(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset(4, 4, 2, 2);
        public RectOffset margin { get; set; } = new RectOffset(4, 4, 2, 2);
        public RectOffset border { get; set; } = new RectOffset();
        public Vector2 contentOffset { get; set; }
        public int fontSize { get; set; }
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle();
        public GUIStyle scrollView { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>Unity's own skin, given back whenever no other is set.</summary>
        internal static readonly GUISkin PorDefecto = new GUISkin { name = "Unity" };
        private static GUISkin _skin;

        public static GUISkin skin { get => _skin ?? PorDefecto; set => _skin = value; }
        public static Color color { get; set; } = Color.white;

        public static void DragWindow() => Dibujo.Arrastrar();
        public static string GetNameOfFocusedControl() => Dibujo.NombreConFoco();
        public static void SetNextControlName(string name) => Dibujo.SiguienteNombre = name;
        /// <summary>
        /// Both texture calls draw and record nothing, so textures never show in Pantalla; Unity
        /// draws them.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Always at (0, 0) with the asked size, whereas Unity reserves the space in the current
        /// layout group and returns where it was placed.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0f, 0f, width, height);
    }

    public static class GUILayout
    {
        /// <summary>
        /// The window function runs at once inside this call, whereas Unity lays the window out
        /// over its own passes. With a height of 0 or less, the height returned is 30 plus 24 per
        /// line recorded after the title, so a title with three lines gives 102.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
            => Dibujo.Ventana(id, screenRect, func, text);

        /// <summary>
        /// Horizontal groups only join their controls into one printed line, separated by " | "; no
        /// layout is computed, unlike Unity.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) => Dibujo.Horizontal(true);
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => Dibujo.Horizontal(true);
        public static void EndHorizontal() => Dibujo.Horizontal(false);
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// The position passed in comes back unchanged, so these scroll views never scroll; Unity
        /// returns it moved by the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        /// <summary>
        /// Styles and options are ignored, and a label is printed with its GUI.color noted when
        /// that is not white.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options) => Dibujo.Texto(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Dibujo.Texto(text);
        /// <summary>
        /// True only in the pass that carries the host's matching click request, whose event it
        /// then uses; Unity's button answers real mouse input over its rect.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => Dibujo.Boton(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Dibujo.Boton(text);
        /// <summary>
        /// While the field has the keyboard, every KeyDown is used, even one with no character,
        /// such as Return; there is no Backspace, cursor or selection, unlike Unity's TextField.
        /// </summary>
        public static string TextField(string text, params GUILayoutOption[] options) => Dibujo.Campo(text);
    }

    /// <summary>A click or a focus that the host asks for: the first control of its kind (and
    /// text) drawn after a label that contains the row's text.</summary>
    internal sealed class Peticion
    {
        private readonly string _tipo, _texto, _fila;
        private bool _armada, _hecha;

        internal Peticion(string tipo, string texto, string fila)
        {
            _tipo = tipo; _texto = texto; _fila = fila; _armada = fila == null;
        }

        internal bool Ver(string tipo, string texto)
        {
            if (_hecha) return false;
            if (tipo == "texto" && _fila != null && texto.Contains(_fila)) _armada = true;
            _hecha = _armada && tipo == _tipo && (_texto == null || _texto == texto);
            return _hecha;
        }
    }

    /// <summary>What one GUI pass drew: its controls, their windows and the lines a reader sees.</summary>
    internal static class Dibujo
    {
        internal sealed class Control
        {
            internal string Tipo, Texto;
            internal int Ventana;
        }

        internal static List<Control> Controles = new List<Control>();
        internal static List<Rect> Ventanas = new List<Rect>();
        internal static List<string> Lineas = new List<string>();
        internal static string SiguienteNombre;
        private static readonly Dictionary<int, string> Nombres = new Dictionary<int, string>();
        private static Peticion _peticion;
        private static StringBuilder _linea;
        private static int _horizontal, _ids;
        private static Rect _ventana;

        internal static void Empezar(Peticion peticion)
        {
            Controles = new List<Control>(); Ventanas = new List<Rect>(); Lineas = new List<string>();
            _peticion = peticion; _horizontal = 0; _ids = 0;
        }

        /// <summary>Without a height the window takes the height of what it holds.</summary>
        internal static Rect Ventana(int id, Rect rect, GUI.WindowFunction funcion, string titulo)
        {
            _ventana = rect;
            Ventanas.Add(rect);
            int primera = Lineas.Count;
            Lineas.Add("== " + (string.IsNullOrEmpty(titulo) ? "ventana" : titulo) + " en " + rect.position + ", skin " + GUI.skin.name + " ==");
            funcion(id);
            if (_ventana.height <= 0f) _ventana.height = 30f + 24f * (Lineas.Count - primera - 1);
            Ventanas[Ventanas.Count - 1] = _ventana;
            return _ventana;
        }

        internal static void Horizontal(bool abre)
        {
            if (abre && _horizontal++ == 0) _linea = new StringBuilder();
            else if (!abre && --_horizontal == 0 && _linea.Length > 0) Lineas.Add(_linea.ToString());
        }

        private static void Anotar(string tipo, string texto, string visto)
        {
            Controles.Add(new Control { Tipo = tipo, Texto = texto, Ventana = Ventanas.Count - 1 });
            if (_horizontal == 0) Lineas.Add(visto);
            else _linea.Append(_linea.Length > 0 ? " | " : string.Empty).Append(visto);
        }

        private static int NuevoId()
        {
            int id = ++_ids;
            if (SiguienteNombre != null) Nombres[id] = SiguienteNombre;
            else Nombres.Remove(id);
            SiguienteNombre = null;
            return id;
        }

        internal static string NombreConFoco()
        {
            return Nombres.TryGetValue(GUIUtility.keyboardControl, out string nombre) ? nombre : string.Empty;
        }

        internal static void Texto(string texto)
        {
            _peticion?.Ver("texto", texto);
            Anotar("texto", texto, GUI.color == Color.white ? texto
                : texto + " [" + (GUI.color == Color.gray ? "gris" : GUI.color.ToString()) + "]");
        }

        internal static bool Boton(string texto)
        {
            NuevoId();
            Anotar("boton", texto, "[" + texto + "]");
            if (_peticion == null || !_peticion.Ver("boton", texto)) return false;
            Event.current.Use();
            return true;
        }

        /// <summary>A click gives the field the keyboard; while it has it, typed characters are added to its text.</summary>
        internal static string Campo(string texto)
        {
            int id = NuevoId();
            Event ev = Event.current;
            if (_peticion != null && _peticion.Ver("campo", null))
            {
                GUIUtility.keyboardControl = id;
                ev.Use();
            }
            else if (ev.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                if (ev.character != '\0') texto += ev.character;
                ev.Use();
            }
            Anotar("campo", texto, "«" + texto + (GUIUtility.keyboardControl == id ? "_" : string.Empty) + "»");
            return texto;
        }

        internal static void Arrastrar()
        {
            Event ev = Event.current;
            if (ev.type != EventType.MouseDrag || !_ventana.Contains(ev.mousePosition)) return;
            _ventana.position = _ventana.position + ev.delta;
            ev.Use();
        }

        /// <summary>Where a request would land in the pass last drawn: the middle of its window.</summary>
        internal static Vector2? Donde(Peticion peticion)
        {
            foreach (Control control in Controles)
                if (peticion.Ver(control.Tipo, control.Texto)) return Ventanas[control.Ventana].center;
            return null;
        }
    }
}
