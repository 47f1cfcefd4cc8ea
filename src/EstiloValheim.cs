using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CofreFijo
{
    /// El estilo que usan las ventanas de Valheim: su fuente, su fondo de madera y
    /// el tono dorado que marca el menu. El juego lo lleva por dentro, asi que no
    /// hay ningún recurso propio que distribuir con la mod: se miran los recursos
    /// de la interfaz cargada y se calcan aqui.
    internal static class EstiloValheim
    {
        private static readonly Color Dorado = new Color(1f, 0.73f, 0.31f);
        private static readonly Color TextoClaro = new Color(0.93f, 0.89f, 0.80f);
        private static readonly Color TextoTenue = new Color(0.72f, 0.66f, 0.56f);
        private static readonly Color FondoDeReserva = new Color(0.17f, 0.11f, 0.06f, 0.94f);

        internal static bool Listo { get; private set; }
        internal static GUISkin Skin { get; private set; }
        internal static GUIStyle Ventana { get; private set; }
        internal static GUIStyle Titulo { get; private set; }
        internal static GUIStyle Texto { get; private set; }
        internal static GUIStyle TextoPequeno { get; private set; }
        internal static GUIStyle Boton { get; private set; }
        internal static GUIStyle BotonMinimizar { get; private set; }
        internal static GUIStyle CampoTexto { get; private set; }
        internal static GUIStyle Fila { get; private set; }
        internal static GUIStyle BarraVertical { get; private set; }
        internal static GUIStyle PulgarVertical { get; private set; }
        internal static Texture2D FondoCasilla { get; private set; }

        /// Las imagenes de un panel que cubren menos que esto no son su fondo: son
        /// decoraciones dentro del panel.
        private const float FraccionMinimaFondo = 0.5f;

        /// Palabras que delatan una imagen que no es el fondo: los efectos, las
        /// sombras y los viñetados de los paneles.
        private static readonly string[] PalabrasNoFondo =
        {
            "darken", "shadow", "blob", "glow", "mask", "selected", "highlight"
        };

        private static Color _colorTitulo = Dorado;

        private static bool _intentado;
        private static bool _recursosListos;
        private static Font _fuenteTitulo;
        private static Font _fuenteTexto;
        private static Texture2D _fondoVentana;
        private static RectOffset _bordeVentana;
        private static Texture2D _fondoBoton;
        private static RectOffset _bordeBoton;

        /// Se puede llamar cada vez que se abre el buscador: no hace nada hasta que
        /// la interfaz del juego existe, y despues copia los recursos una sola vez.
        /// Los estilos se arman aparte, con Asegurar.
        internal static void Preparar()
        {
            // Sets the flag only once the UI exists, so calls made before that keep retrying.
            // After that there is exactly one attempt, whether it works or not.
            if (_intentado) return;

            InventoryGui gui = InventoryGui.instance;
            if (gui == null || gui.m_container == null) return;
            _intentado = true;

            try
            {
                SacarRecursos(gui);
                _recursosListos = true;
            }
            catch (Exception error)
            {
                Debug.LogWarning("[CofreFijo] No se pudo copiar el estilo del cofre; se usa el de por defecto. " + error.Message);
            }
        }

        /// Arma los estilos. Se puede llamar cada frame; solo lo intenta una vez.
        internal static bool Asegurar()
        {
            if (!Listo && _recursosListos)
            {
                // The flag is cleared before the try, so a failed build is never repeated each
                // frame; Listo then stays false and the default skin is used.
                _recursosListos = false;   // un solo intento
                try
                {
                    ConstruirEstilos();
                    Listo = true;
                }
                catch (Exception error)
                {
                    Debug.LogWarning("[CofreFijo] No se pudo armar el estilo del cofre; se usa el de por defecto. " + error.Message);
                }
            }
            return Listo;
        }

        // ---- recursos copiados del juego -----------------------------------

        private static void SacarRecursos(InventoryGui gui)
        {
            // Las fuentes se sacan de los textos del propio cofre; si no se puede,
            // se buscan por nombre ("Norse" y "Averia").
            _fuenteTitulo = FuenteDe(gui.m_containerName, "Norse");
            _fuenteTexto = FuenteDe(gui.m_takeAllButton != null ? gui.m_takeAllButton.GetComponentInChildren<TMP_Text>(true) : null, "Averia");
            // The title copies the colour of the chest's own name text, and keeps Dorado if that
            // text is missing.
            if (gui.m_containerName != null) _colorTitulo = gui.m_containerName.color;

            // Se elige la imagen mas grande entre las que cubren al menos la mitad
            // del panel y no son efectos.
            Image panel = FondoDelPanel(gui.m_container) ?? FondoDelPanel(gui.m_player)
                          ?? FondoDelPanel(gui.m_crafting);
            // If no image qualifies, the window gets a flat, nearly opaque brown and no border, so
            // nothing gets stretched.
            if (panel != null)
            {
                _fondoVentana = Copiar(panel);
                _bordeVentana = Borde(panel.sprite);
            }
            else
            {
                _fondoVentana = Plano(FondoDeReserva);
                _bordeVentana = new RectOffset(0, 0, 0, 0);
            }

            Image boton = ImagenDe(gui.m_takeAllButton);
            // If there is no button image, _fondoBoton stays null and buttons keep the default
            // skin background.
            if (boton != null)
            {
                _fondoBoton = Copiar(boton);
                _bordeBoton = Borde(boton.sprite);
            }

            // Las casillas: se reutiliza el fondo de las del inventario.
            Image casilla = gui.m_playerGrid != null && gui.m_playerGrid.m_elementPrefab != null
                ? ImagenDe(gui.m_playerGrid.m_elementPrefab.transform) : null;
            FondoCasilla = casilla != null ? Copiar(casilla) : Plano(new Color(0f, 0f, 0f, 0.4f));

            Debug.Log("[CofreFijo] Estilo del buscador: fondo " + Describir(panel)
                + ", botón " + Describir(boton) + ", casilla " + Describir(casilla)
                + ", fuentes " + (_fuenteTitulo != null ? _fuenteTitulo.name : "-")
                + " / " + (_fuenteTexto != null ? _fuenteTexto.name : "-"));
        }

        // ---- construccion del estilo ---------------------------------------

        private static void ConstruirEstilos()
        {
            // Uses GUI.skin, so this must run inside OnGUI. That is why it is kept separate from
            // Preparar.
            Ventana = new GUIStyle(GUI.skin.window);
            Ventana.padding = new RectOffset(16, 16, 12, 16);
            Ventana.contentOffset = Vector2.zero;
            // Every window state gets the same background, so the look does not change when the
            // window gains or loses focus.
            if (_fondoVentana != null)
            {
                Ventana.normal.background = _fondoVentana;
                Ventana.onNormal.background = _fondoVentana;
                Ventana.focused.background = _fondoVentana;
                Ventana.onFocused.background = _fondoVentana;
                Ventana.border = _bordeVentana;
            }

            Titulo = Estilo(GUI.skin.label, _fuenteTitulo, 26, _colorTitulo);
            Titulo.alignment = TextAnchor.MiddleCenter;
            Texto = Estilo(GUI.skin.label, _fuenteTexto, 15, TextoClaro);
            TextoPequeno = Estilo(GUI.skin.label, _fuenteTexto, 13, TextoTenue);

            Boton = Estilo(GUI.skin.button, _fuenteTexto, 14, TextoClaro);
            Boton.hover.textColor = Dorado;
            Boton.active.textColor = Dorado;
            Boton.margin = new RectOffset(2, 2, 2, 2);
            if (_fondoBoton != null)
            {
                Boton.normal.background = _fondoBoton;
                Boton.hover.background = _fondoBoton;
                Boton.active.background = _fondoBoton;
                Boton.border = _bordeBoton;
            }
            // Copied from Boton after it is fully set up, so it inherits its backgrounds and
            // colours and only changes size and padding.
            BotonMinimizar = new GUIStyle(Boton);
            BotonMinimizar.fontSize = 18;
            BotonMinimizar.padding = new RectOffset(0, 0, 0, 2);

            CampoTexto = Estilo(GUI.skin.textField, _fuenteTexto, 15, TextoClaro);
            Texture2D fondoCampo = Plano(new Color(0f, 0f, 0f, 0.45f));
            CampoTexto.normal.background = fondoCampo;
            CampoTexto.hover.background = fondoCampo;
            CampoTexto.focused.background = Plano(new Color(0f, 0f, 0f, 0.6f));
            CampoTexto.focused.textColor = Color.white;
            CampoTexto.border = new RectOffset(0, 0, 0, 0);
            CampoTexto.padding = new RectOffset(6, 6, 4, 4);

            Fila = new GUIStyle();
            Fila.normal.background = Plano(new Color(0f, 0f, 0f, 0.18f));
            Fila.padding = new RectOffset(4, 4, 3, 3);
            Fila.margin = new RectOffset(0, 0, 1, 1);

            BarraVertical = new GUIStyle(GUI.skin.verticalScrollbar);
            BarraVertical.normal.background = Plano(new Color(0f, 0f, 0f, 0.35f));
            BarraVertical.border = new RectOffset(0, 0, 0, 0);
            BarraVertical.fixedWidth = 8f;

            PulgarVertical = new GUIStyle(GUI.skin.verticalScrollbarThumb);
            PulgarVertical.normal.background = Plano(new Color(0.6f, 0.45f, 0.25f, 0.9f));
            PulgarVertical.border = new RectOffset(0, 0, 0, 0);
            PulgarVertical.fixedWidth = 8f;

            // Una copia propia del tema por defecto, con estos estilos en sus sitios.
            Skin = Object.Instantiate(GUI.skin);
            Skin.hideFlags = HideFlags.HideAndDontSave;
            Skin.window = Ventana;
            Skin.label = Texto;
            Skin.button = Boton;
            Skin.textField = CampoTexto;
            Skin.verticalScrollbar = BarraVertical;
            Skin.verticalScrollbarThumb = PulgarVertical;
        }

        private static GUIStyle Estilo(GUIStyle baseStyle, Font fuente, int tamano, Color color)
        {
            var estilo = new GUIStyle(baseStyle);
            estilo.fontSize = tamano;
            if (fuente != null) estilo.font = fuente;
            // Without wrapping and with clipping on, long names are cut at the edge of the control
            // instead of growing the row.
            estilo.wordWrap = false; estilo.clipping = TextClipping.Clip;
            estilo.normal.textColor = color;
            estilo.hover.textColor = color;
            estilo.active.textColor = color;
            estilo.focused.textColor = color;
            return estilo;
        }

        // ---- busqueda de la pieza de fondo ----------------------------------

        private static Image FondoDelPanel(RectTransform panel)
        {
            if (panel == null) return null;

            // Max with 1 avoids a zero area when the panel has not been laid out yet.
            float areaPanel = Mathf.Max(1f, panel.rect.width * panel.rect.height);
            Image[] imagenes = panel.GetComponentsInChildren<Image>(true);
            // Only logs the images that cover at least 10% of the panel, for diagnosis; it does
            // not affect which one is chosen.
            foreach (Image uno in imagenes.Where(i => i.rectTransform.rect.width * i.rectTransform.rect.height >= areaPanel * 0.1f))
            {
                Debug.Log("[CofreFijo]   imagen en " + panel.name + ": " + Describir(uno) + ", " + uno.rectTransform.rect.width.ToString("0") + "x" + uno.rectTransform.rect.height.ToString("0"));
            }
            // The image must be visible, at least half opaque, sliced or tiled, have no effect
            // word in its sprite name, and cover at least half the panel. For a 400x600 panel that
            // means 120000 px² or more. The largest one that passes wins.
            return imagenes
                .Where(i => i.sprite != null && i.enabled && i.color.a >= 0.5f)
                .Where(i => i.type == Image.Type.Sliced || i.type == Image.Type.Tiled)
                .Where(i => !PalabrasNoFondo.Any(p => i.sprite.name.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
                .Where(i => i.rectTransform.rect.width * i.rectTransform.rect.height >= areaPanel * FraccionMinimaFondo)
                .OrderByDescending(i => i.rectTransform.rect.width * i.rectTransform.rect.height)
                .FirstOrDefault();
        }

        private static Image ImagenDe(Component componente)
        {
            Image imagen = componente != null ? componente.GetComponent<Image>() : null;
            return imagen != null && imagen.sprite != null ? imagen : null;
        }

        private static string Describir(Image imagen)
        {
            return imagen == null ? "(ninguno)"
                : imagen.name + " [" + (imagen.sprite != null ? imagen.sprite.name : "sin sprite") + ", color " + imagen.color + ", " + imagen.type + "]";
        }

        private static Font FuenteDe(TMP_Text texto, string parteDelNombre)
        {
            Font archivo = texto != null && texto.font != null ? texto.font.sourceFontFile : null;
            if (archivo != null) return archivo;

            return Resources.FindObjectsOfTypeAll<Font>()
                .FirstOrDefault(f => f.name.IndexOf(parteDelNombre, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        // ---- sprites -> texturas con sus bordes ------------------------------

        /// "border" en el Sprite va en orden izq, abajo, der, arriba; el RectOffset
        /// de GUIStyle lo espera en orden izq, der, arriba, abajo.
        private static RectOffset Borde(Sprite sprite)
        {
            Vector4 b = sprite.border;
            // Example: a sprite border of (10,5,12,8) gives RectOffset(10,12,8,5).
            return new RectOffset((int)b.x, (int)b.z, (int)b.w, (int)b.y);
        }

        /// Saca del atlas la parte que pinta esta imagen con su tinte aplicado.
        private static Texture2D Copiar(Image imagen)
        {
            Texture2D t = Copiar(imagen.sprite);

            // Si el tinte es blanco el resultado es idéntico y basta con esto.
            Color tinte = imagen.color;
            // The tint is multiplied into every pixel, alpha included, so the copy already looks
            // the way the tinted Image looks on screen.
            if (tinte != Color.white)
            {
                Color[] pixeles = t.GetPixels();
                for (int i = 0; i < pixeles.Length; i++) pixeles[i] *= tinte;
                t.SetPixels(pixeles);
                t.Apply();
            }
            return t;
        }

        private static Texture2D Copiar(Sprite sprite)
        {
            Texture2D atlas = sprite.texture;
            Rect rect = sprite.textureRect;

            // La textura del atlas no siempre se puede leer directamente;
            // copiandola a un RenderTexture normal no hay ese problema.
            RenderTexture temporal = RenderTexture.GetTemporary(atlas.width, atlas.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            RenderTexture anterior = RenderTexture.active;
            try
            {
                // Blit copies the whole atlas and ReadPixels then reads only the sprite's
                // rectangle, from the active RenderTexture.
                Graphics.Blit(atlas, temporal);
                RenderTexture.active = temporal;

                var resultado = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
                resultado.wrapMode = TextureWrapMode.Clamp;
                resultado.hideFlags = HideFlags.HideAndDontSave;
                resultado.ReadPixels(rect, 0, 0);
                resultado.Apply();
                return resultado;
            }
            finally
            {
                // The previously active RenderTexture is restored and the temporary one released
                // even if the read fails, so the game's rendering is left as it was.
                RenderTexture.active = anterior;
                RenderTexture.ReleaseTemporary(temporal);
            }
        }

        private static Texture2D Plano(Color color)
        {
            var t = new Texture2D(1, 1);
            t.hideFlags = HideFlags.HideAndDontSave;
            t.SetPixel(0, 0, color);
            t.Apply();
            return t;
        }
    }
}
