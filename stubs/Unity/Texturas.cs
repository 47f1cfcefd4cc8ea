// Stand-in for Unity's textures and UI art: Texture, Texture2D, RenderTexture, Graphics.Blit,
// Sprite and Font, plus UnityEngine.UI (Image, Button) and TMPro (TMP_Text, TMP_FontAsset).
// No GPU: a texture is an array of colours, and Blit and ReadPixels copy them.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum RenderTextureFormat { ARGB32 }

    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        internal Color[] Pixeles;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            Pixeles = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        public Color[] GetPixels() => (Color[])Pixeles.Clone();

        public void SetPixels(Color[] colores) => Array.Copy(colores, Pixeles, Pixeles.Length);

        public void SetPixel(int x, int y, Color color) => Pixeles[y * width + x] = color;

        /// <summary>Nothing to upload without a GPU.</summary>
        public void Apply() { }

        /// <summary>Copies the rectangle of RenderTexture.active into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect origen, int destX, int destY)
        {
            RenderTexture activa = RenderTexture.active;
            for (int y = 0; y < (int)origen.height; y++)
                for (int x = 0; x < (int)origen.width; x++)
                    SetPixel(destX + x, destY + y, activa.Pixeles[((int)origen.y + y) * activa.width + (int)origen.x + x]);
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temporal) => Destroy(temporal);
    }

    public static class Graphics
    {
        /// <summary>Copies every pixel, sampling the nearest one when the sizes differ.</summary>
        public static void Blit(Texture origen, RenderTexture destino)
        {
            for (int y = 0; y < destino.height; y++)
                for (int x = 0; x < destino.width; x++)
                    destino.Pixeles[y * destino.width + x] =
                        origen.Pixeles[y * origen.height / destino.height * origen.width + x * origen.width / destino.width];
        }
    }

    public class Sprite : Object
    {
        /// <summary>For the host: a part of an atlas texture, with its nine-slice border.</summary>
        public Sprite(string name, Texture2D texture, Rect textureRect, Vector4 border)
        {
            this.name = name;
            this.texture = texture;
            this.textureRect = textureRect;
            this.border = border;
        }

        public Texture2D texture { get; }
        public Rect textureRect { get; }
        public Vector4 border { get; }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Type type { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Button : MonoBehaviour { }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
        public UnityEngine.Font sourceFontFile { get; set; }
    }

    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public TMP_FontAsset font { get; set; }
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
    }
}
