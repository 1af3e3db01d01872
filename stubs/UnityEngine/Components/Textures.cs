// Stand-in of the Unity engine API (UnityEngine.Texture, Texture2D, Cubemap, RenderTexture, Sprite and their enums): not the real engine. Textures hold a size and no pixels.
using System;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    public class Texture : Object
    {
        int m_Width;
        int m_Height;

        protected Texture()
        {
        }

        public virtual int width { get { return m_Width; } set { m_Width = value; } }

        public virtual int height { get { return m_Height; } set { m_Height = value; } }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Reads the size from a PNG or JPEG header; false when the data is neither.
        internal bool LoadImageData(byte[] data)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            width = w;
            height = h;
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public class Cubemap : Texture
    {
        Cubemap(int width)
        {
            this.width = width;
            this.height = width;
        }

        /// <summary>
        /// format, mipmap and nativeTex are ignored; the engine's method wraps the given native
        /// texture.
        /// </summary>
        public static Cubemap CreateExternalTexture(int width, TextureFormat format, bool mipmap, IntPtr nativeTex)
        {
            return new Cubemap(width);
        }
    }

    public class RenderTexture : Texture
    {
        bool m_Created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool IsCreated()
        {
            return m_Created;
        }

        /// <summary>
        /// Nothing is allocated, and success is always reported; the engine allocates the texture
        /// on the GPU and can fail.
        /// </summary>
        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
        }
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;

        Sprite()
        {
        }

        public Texture2D texture { get { return m_Texture; } }

        // 100 pixels per unit, as the engine's default; the pivot is normalized.
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / 100f, m_Rect.height / 100f, 0f);
                Vector3 center = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = pivot;
            if ((object)texture != null) s.name = texture.name;
            return s;
        }
    }
}
