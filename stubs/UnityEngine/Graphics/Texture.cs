// Stand-in for UnityEngine's textures: Texture, Texture2D (pixels kept as Color[], PNG/JPG through StbImageSharp), Cubemap, RenderTexture.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63,
        RG16 = 62
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGB64 = 10,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        ARGBInt = 17,
        RGInt = 18,
        RInt = 19
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public enum CubemapFace
    {
        Unknown = -1,
        PositiveX = 0,
        NegativeX = 1,
        PositiveY = 2,
        NegativeY = 3,
        PositiveZ = 4,
        NegativeZ = 5
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width { get { return m_Width; } set { throw new NotSupportedException("Texture.width can't be set on this texture type."); } }
        public virtual int height { get { return m_Height; } set { throw new NotSupportedException("Texture.height can't be set on this texture type."); } }

        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapModeW { get; set; }

        public TextureWrapMode wrapMode
        {
            get { return wrapModeU; }
            set { wrapModeU = wrapModeV = wrapModeW = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount { get { return 1; } }
        public virtual bool isReadable { get { return false; } }
        public Vector2 texelSize { get { return new Vector2(1f / Math.Max(1, width), 1f / Math.Max(1, height)); } }

        /// <summary>
        /// Gives IntPtr.Zero in this stub, unlike Unity, which returns the texture's native
        /// graphics resource.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        TextureFormat m_Format;
        bool m_MipChain;
        bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0)
                throw new ArgumentException("Texture dimensions can't be negative.");
            m_Format = textureFormat;
            m_MipChain = mipChain;
            this.linear = linear;
            Allocate(width, height);
        }

        void Allocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[w * h];
            // A new ("empty") texture reads as zeros, in the channels its format has.
            Color init = Normalize(new Color(0f, 0f, 0f, 0f));
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = init;
        }

        public TextureFormat format { get { return m_Format; } }
        public bool linear { get; private set; }
        public override int mipmapCount { get { return m_MipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; } }
        public override bool isReadable { get { return m_Readable; } }

        static Texture2D s_White, s_Black;

        public static Texture2D whiteTexture { get { return s_White ?? (s_White = Solid("UnityWhite", Color.white)); } }
        public static Texture2D blackTexture { get { return s_Black ?? (s_Black = Solid("UnityBlack", new Color(0f, 0f, 0f, 0f))); } }

        static Texture2D Solid(string name, Color c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            t.name = name;
            for (int i = 0; i < t.m_Pixels.Length; i++)
                t.m_Pixels[i] = c;
            return t;
        }

        // The value a pixel keeps in this format: 8-bit channels are quantised, channels the format lacks read as Unity returns them.
        Color Normalize(Color c)
        {
            switch (m_Format)
            {
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                case TextureFormat.BGRA32:
                    return new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
                case TextureFormat.RGB24:
                    return new Color(Q(c.r), Q(c.g), Q(c.b), 1f);
                case TextureFormat.Alpha8:
                    return new Color(0f, 0f, 0f, Q(c.a));
                case TextureFormat.R8:
                    return new Color(Q(c.r), 0f, 0f, 1f);
                case TextureFormat.RG16:
                    return new Color(Q(c.r), Q(c.g), 0f, 1f);
                case TextureFormat.RFloat:
                case TextureFormat.RHalf:
                case TextureFormat.R16:
                    return new Color(c.r, 0f, 0f, 1f);
                case TextureFormat.RGFloat:
                case TextureFormat.RGHalf:
                    return new Color(c.r, c.g, 0f, 1f);
                default:
                    return c;
            }
        }

        static float Q(float v)
        {
            return (float)Math.Round(Math.Clamp(v, 0f, 1f) * 255f) / 255f;
        }

        void CheckReadable()
        {
            if (!m_Readable)
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }

        static int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (size <= 0)
                return 0;
            switch (mode)
            {
                case TextureWrapMode.Clamp:
                    return Math.Clamp(v, 0, size - 1);
                case TextureWrapMode.Mirror:
                    {
                        int period = size * 2;
                        int m = ((v % period) + period) % period;
                        return m < size ? m : period - 1 - m;
                    }
                case TextureWrapMode.MirrorOnce:
                    {
                        int m = v < 0 ? -v - 1 : v;
                        return Math.Clamp(m, 0, size - 1);
                    }
                default:
                    return ((v % size) + size) % size;
            }
        }

        // ---- pixels (row 0 is the bottom row, as in Unity) ----

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            if (m_Pixels.Length == 0)
                return Color.clear;
            return m_Pixels[Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU)];
        }

        /// <summary>
        /// The mip level is ignored because only one level of pixels is kept, so this reads level
        /// 0, unlike Unity, which reads the given level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) { return GetPixel(x, y); }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
                return;
            m_Pixels[y * m_Width + x] = Normalize(color);
        }

        /// <summary>
        /// The mip level is ignored and level 0 is written, unlike Unity, which writes the given
        /// level.
        /// </summary>
        public void SetPixel(int x, int y, Color color, int mipLevel) { SetPixel(x, y, color); }

        /// <summary>Bilinear sample at normalised coordinates, with the texture's wrap mode.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            if (m_Pixels.Length == 0)
                return Color.clear;
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color c00 = GetPixel(x0, y0), c10 = GetPixel(x0 + 1, y0);
            Color c01 = GetPixel(x0, y0 + 1), c11 = GetPixel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(c00, c10, tx), Color.Lerp(c01, c11, tx), ty);
        }

        /// <summary>
        /// The mip level is ignored and level 0 is sampled, unlike Unity.
        /// </summary>
        public Color GetPixelBilinear(float u, float v, int mipLevel) { return GetPixelBilinear(u, v); }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }

        /// <summary>
        /// The mip level is ignored and level 0 is returned, unlike Unity.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(m_Pixels, (y + j) * m_Width + x, result, j * blockWidth, blockWidth);
            return result;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return GetPixels(x, y, blockWidth, blockHeight); }

        public Color32[] GetPixels32() { return Array.ConvertAll(GetPixels(), c => (Color32)c); }

        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }

        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            if (colors == null)
                throw new ArgumentNullException("colors");
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = Normalize(colors[j * blockWidth + i]);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { SetPixels(x, y, blockWidth, blockHeight, colors); }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }

        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null)
                throw new ArgumentNullException("colors");
            SetPixels(x, y, blockWidth, blockHeight, Array.ConvertAll(colors, c => (Color)c));
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel) { SetPixels32(x, y, blockWidth, blockHeight, colors); }

        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + "," + y + "," + w + "," + h + ") for a " + m_Width + "x" + m_Height + " texture.");
        }

        /// <summary>Uploads to the GPU in Unity; here it only honours makeNoLongerReadable.</summary>
        public void Apply() { Apply(true, false); }

        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            if (makeNoLongerReadable)
                m_Readable = false;
        }

        public bool Reinitialize(int width, int height) { return Reinitialize(width, height, m_Format, m_MipChain); }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            CheckReadable();
            m_Format = format;
            m_MipChain = hasMipMap;
            Allocate(width, height);
            return true;
        }

        public bool Resize(int width, int height) { return Reinitialize(width, height); }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { return Reinitialize(width, height, format, hasMipMap); }

        // ---- raw data ----

        int BytesPerPixel()
        {
            switch (m_Format)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.R8: return 1;
                case TextureFormat.RG16: return 2;
                case TextureFormat.RGB24: return 3;
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                case TextureFormat.BGRA32:
                case TextureFormat.RFloat: return 4;
                case TextureFormat.RGBAFloat: return 16;
                // Formats not listed here, such as the half formats, R16, DXT1 or DXT5, throw in
                // this stub, whereas Unity returns or loads raw data for them as well.
                default: throw new NotSupportedException("Raw texture data of format " + m_Format + " is not supported by the stand-in.");
            }
        }

        static byte B(float v) { return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f); }

        public byte[] GetRawTextureData()
        {
            CheckReadable();
            int bpp = BytesPerPixel();
            // Only the top level is written, even when the texture has a mip chain, unlike Unity,
            // whose raw data holds every mip level in turn.
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color c = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: data[o] = B(c.a); break;
                    case TextureFormat.R8: data[o] = B(c.r); break;
                    case TextureFormat.RG16: data[o] = B(c.r); data[o + 1] = B(c.g); break;
                    case TextureFormat.RGB24: data[o] = B(c.r); data[o + 1] = B(c.g); data[o + 2] = B(c.b); break;
                    case TextureFormat.RGBA32: data[o] = B(c.r); data[o + 1] = B(c.g); data[o + 2] = B(c.b); data[o + 3] = B(c.a); break;
                    case TextureFormat.ARGB32: data[o] = B(c.a); data[o + 1] = B(c.r); data[o + 2] = B(c.g); data[o + 3] = B(c.b); break;
                    case TextureFormat.BGRA32: data[o] = B(c.b); data[o + 1] = B(c.g); data[o + 2] = B(c.r); data[o + 3] = B(c.a); break;
                    case TextureFormat.RFloat: BitConverter.TryWriteBytes(new Span<byte>(data, o, 4), c.r); break;
                    case TextureFormat.RGBAFloat:
                        BitConverter.TryWriteBytes(new Span<byte>(data, o, 4), c.r);
                        BitConverter.TryWriteBytes(new Span<byte>(data, o + 4, 4), c.g);
                        BitConverter.TryWriteBytes(new Span<byte>(data, o + 8, 4), c.b);
                        BitConverter.TryWriteBytes(new Span<byte>(data, o + 12, 4), c.a);
                        break;
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            CheckReadable();
            int bpp = BytesPerPixel();
            if (data == null || data.Length < m_Pixels.Length * bpp)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            const float k = 1f / 255f;
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                Color c;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: c = new Color(0f, 0f, 0f, data[o] * k); break;
                    case TextureFormat.R8: c = new Color(data[o] * k, 0f, 0f, 1f); break;
                    case TextureFormat.RG16: c = new Color(data[o] * k, data[o + 1] * k, 0f, 1f); break;
                    case TextureFormat.RGB24: c = new Color(data[o] * k, data[o + 1] * k, data[o + 2] * k, 1f); break;
                    case TextureFormat.RGBA32: c = new Color(data[o] * k, data[o + 1] * k, data[o + 2] * k, data[o + 3] * k); break;
                    case TextureFormat.ARGB32: c = new Color(data[o + 1] * k, data[o + 2] * k, data[o + 3] * k, data[o] * k); break;
                    case TextureFormat.BGRA32: c = new Color(data[o + 2] * k, data[o + 1] * k, data[o] * k, data[o + 3] * k); break;
                    case TextureFormat.RFloat: c = new Color(BitConverter.ToSingle(data, o), 0f, 0f, 1f); break;
                    default:
                        c = new Color(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4),
                            BitConverter.ToSingle(data, o + 8), BitConverter.ToSingle(data, o + 12));
                        break;
                }
                m_Pixels[i] = c;
            }
        }

        // ---- image files ----

        // Pixels as 8-bit RGBA (or RGB), top row first, as image files store them.
        byte[] TopDownBytes(int comp)
        {
            var data = new byte[m_Width * m_Height * comp];
            for (int y = 0; y < m_Height; y++)
            {
                int row = (m_Height - 1 - y) * m_Width;
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = m_Pixels[y * m_Width + x];
                    int o = (row + x) * comp;
                    data[o] = B(c.r);
                    data[o + 1] = B(c.g);
                    data[o + 2] = B(c.b);
                    if (comp == 4)
                        data[o + 3] = B(c.a);
                }
            }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            CheckReadable();
            bool rgb = m_Format == TextureFormat.RGB24;
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDownBytes(rgb ? 3 : 4), m_Width, m_Height,
                    rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        public byte[] EncodeToJPG(int quality)
        {
            CheckReadable();
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownBytes(3), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, quality);
                return ms.ToArray();
            }
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        /// <summary>Decodes a PNG or JPG into this texture, resizing it; PNG gives RGBA32/ARGB32, JPG gives RGB24.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0)
                return false;
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // Undecodable data leaves the texture as it was in this stub, while Unity replaces
                // it with a small placeholder image before returning false.
                return false;
            }
            bool jpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            if (jpg)
                m_Format = TextureFormat.RGB24;
            else if (m_Format != TextureFormat.RGBA32)
                m_Format = TextureFormat.ARGB32;
            m_Readable = true;
            Allocate(img.Width, img.Height);
            const float k = 1f / 255f;
            for (int y = 0; y < img.Height; y++)
            {
                int row = (img.Height - 1 - y) * img.Width;
                for (int x = 0; x < img.Width; x++)
                {
                    int o = (row + x) * 4;
                    m_Pixels[y * m_Width + x] = Normalize(new Color(img.Data[o] * k, img.Data[o + 1] * k, img.Data[o + 2] * k, img.Data[o + 3] * k));
                }
            }
            if (markNonReadable)
                m_Readable = false;
            return true;
        }

        protected internal override Object CloneObject()
        {
            var copy = (Texture2D)MemberwiseClone();
            copy.m_Pixels = (Color[])m_Pixels.Clone();
            return copy;
        }
    }

    /// <summary>Image file helpers; the same as Texture2D's methods.</summary>
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex) { return tex.EncodeToPNG(); }
        public static byte[] EncodeToJPG(Texture2D tex) { return tex.EncodeToJPG(); }
        public static byte[] EncodeToJPG(Texture2D tex, int quality) { return tex.EncodeToJPG(quality); }
        public static bool LoadImage(Texture2D tex, byte[] data) { return tex.LoadImage(data); }
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) { return tex.LoadImage(data, markNonReadable); }
    }

    public sealed class Cubemap : Texture
    {
        readonly Color[][] m_Faces = new Color[6][];

        /// <summary>
        /// The mipChain argument is ignored, so mipmapCount stays 1, unlike Unity, where a cubemap
        /// made with a mip chain reports all its levels.
        /// </summary>
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = m_Height = width;
            format = textureFormat;
            for (int i = 0; i < 6; i++)
                m_Faces[i] = new Color[width * width];
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(CubemapFace face, int x, int y)
        {
            return m_Faces[(int)face][Math.Clamp(y, 0, m_Height - 1) * m_Width + Math.Clamp(x, 0, m_Width - 1)];
        }

        /// <summary>
        /// Colors are stored as given, with no quantising to the format's channels as Texture2D
        /// does here, so a read returns the exact value; Unity keeps only what the format can hold.
        /// </summary>
        public void SetPixel(CubemapFace face, int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
                m_Faces[(int)face][y * m_Width + x] = color;
        }

        public void Apply() { }

        /// <summary>
        /// makeNoLongerReadable is ignored, so GetPixel still works afterwards, unlike Unity, where
        /// a cubemap made unreadable can no longer be read from scripts.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        protected internal override Object CloneObject()
        {
            var copy = new Cubemap(m_Width, format, false) { name = name };
            for (int i = 0; i < 6; i++)
                copy.m_Faces[i] = (Color[])m_Faces[i].Clone();
            return copy;
        }
    }

    /// <summary>A render target: its settings are kept, nothing is rendered into it.</summary>
    public class RenderTexture : Texture
    {
        bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            sRGB = readWrite == RenderTextureReadWrite.sRGB;
        }

        public override int width { get { return m_Width; } set { m_Width = value; } }
        public override int height { get { return m_Height; } set { m_Height = value; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool sRGB { get; private set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }

        public static RenderTexture active { get; set; }

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public bool IsCreated() { return m_Created; }

        public void Release() { m_Created = false; }

        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default); }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default); }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default); }

        /// <summary>
        /// Always makes a new texture, unlike Unity, which keeps released temporaries in a pool and
        /// hands back a matching one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format, readWrite);
            rt.Create();
            return rt;
        }

        /// <summary>
        /// Only marks the texture as not created; nothing is pooled for reuse as in Unity.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
                temp.Release();
        }
    }
}
