// Stand-in for the Unity engine (not the engine itself): textures that keep their pixels in
// memory, materials, meshes and renderers. Nothing is drawn: there is no GPU behind them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Textures keep 32-bit pixels in an array whatever their format, and the format only sets the
    /// byte order of raw data; materials store what is set on them, and nothing is drawn.
    /// </summary>
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, PVRTC_RGB4 = 32, ETC_RGB4 = 34, ETC2_RGB = 45, ASTC_4x4 = 48, ASTC_RGB_4x4 = 48 }

    public class Texture : Object
    {
        private static long _lastNativePtr = 0;
        private readonly IntPtr _nativePtr = new IntPtr(++_lastNativePtr);

        public int width { get; protected set; }
        public int height { get; protected set; }

        /// <summary>A handle unique to this texture.</summary>
        public IntPtr GetNativeTexturePtr() { return _nativePtr; }
    }

    /// <summary>Pixels are kept bottom row first, 4 bytes each (RGBA, or ARGB for ARGB32).</summary>
    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public bool isReadable { get { return true; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            mipmapCount = mipChain ? (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) + 1 : 1;
            Resize(width, height);
        }

        /// <summary>
        /// Ignores nativeTex and linear and makes a blank texture, whereas Unity wraps the given
        /// native texture.
        /// </summary>
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            return new Texture2D(width, height, format, mipChain);
        }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color32[w * h];
        }

        /// <summary>
        /// Out-of-range coordinates throw here, or read the next row when x runs past a row's end,
        /// whereas Unity clamps or repeats them by the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return _pixels[y * width + x]; }
        public void SetPixel(int x, int y, Color color) { _pixels[y * width + x] = color; }
        public Color32[] GetPixels32() { return (Color32[])_pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, width, height, colors); }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, _pixels, (y + row) * width + x, blockWidth);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] colors = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    colors[row * blockWidth + col] = GetPixel(x + col, y + row);
            return colors;
        }

        /// <summary>
        /// Always 4 bytes per pixel of the top mip level here, whereas Unity returns data in the
        /// texture's own format with every mip level.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            byte[] data = new byte[_pixels.Length * 4];
            for (int i = 0; i < _pixels.Length; i++)
            {
                Color32 c = _pixels[i];
                if (format == TextureFormat.ARGB32) { data[i * 4] = c.a; data[i * 4 + 1] = c.r; data[i * 4 + 2] = c.g; data[i * 4 + 3] = c.b; }
                else { data[i * 4] = c.r; data[i * 4 + 1] = c.g; data[i * 4 + 2] = c.b; data[i * 4 + 3] = c.a; }
            }
            return data;
        }

        /// <summary>
        /// Short data fills only the leading pixels here, whereas Unity throws when given less data
        /// than the texture needs.
        /// </summary>
        public void LoadRawTextureData(IntPtr data, int size)
        {
            byte[] bytes = new byte[Math.Min(size, _pixels.Length * 4)];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            for (int i = 0; i < bytes.Length / 4; i++)
            {
                _pixels[i] = format == TextureFormat.ARGB32
                    ? new Color32(bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3], bytes[i * 4])
                    : new Color32(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]);
            }
        }

        /// <summary>Decodes a PNG or JPEG image into the texture, resizing it to the image.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                using (Bitmap bitmap = new Bitmap(new MemoryStream(data)))
                {
                    Resize(bitmap.Width, bitmap.Height);
                    BitmapData locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    byte[] bgra = new byte[width * 4];
                    for (int row = 0; row < height; row++)
                    {
                        Marshal.Copy(locked.Scan0 + row * locked.Stride, bgra, 0, bgra.Length);
                        for (int col = 0; col < width; col++)
                            _pixels[(height - 1 - row) * width + col] = new Color32(bgra[col * 4 + 2], bgra[col * 4 + 1], bgra[col * 4], bgra[col * 4 + 3]);
                    }
                    bitmap.UnlockBits(locked);
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>Uploads to the GPU in Unity; the stand-in has no GPU, its pixels are already current.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height;

        public RenderTextureDescriptor(int width, int height) { this.width = width; this.height = height; }
    }

    /// <summary>Holds no pixels: nothing renders into it.</summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(RenderTextureDescriptor desc) { width = desc.width; height = desc.height; }
    }

    public static class Graphics
    {
        /// <summary>A GPU copy in Unity; the stand-in's render textures hold no pixels to copy.</summary>
        public static void CopyTexture(Texture src, Texture dst) { }
    }

    /// <summary>A material without a shader: it has the properties that were set on it.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> _properties = new Dictionary<string, float>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;
        public Vector2 mainTextureOffset;

        public bool HasProperty(string name) { return _properties.ContainsKey(name); }
        public void SetFloat(string name, float value) { _properties[name] = value; }
        public float GetFloat(string name) { float value; _properties.TryGetValue(name, out value); return value; }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }

        public void SetOverrideTag(string tag, string val) { _tags[tag] = val; }
        public string GetTag(string tag, bool searchFallbacks) { string value; return _tags.TryGetValue(tag, out value) ? value : ""; }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];

        public Bounds bounds
        {
            get
            {
                Bounds b = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        private Material _material;

        public bool enabled = true;

        public Material material
        {
            // Gives a new empty material here, whereas Unity gives a copy of the shared material.
            get { return _material ?? (_material = new Material()); }
            set { _material = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public int sortingOrder;
    }
}
