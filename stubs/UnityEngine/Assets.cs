// Stand-in for Unity's asset types (UnityEngine.CoreModule/AudioModule/AssetBundleModule): TextAsset, Texture,
// Texture2D, RenderTexture, Sprite, Material, Shader, AudioClip, AssetBundle, Hash128, Caching. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }

        public string text
        {
            get
            {
                // A UTF-8 byte order mark is not part of the text.
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public override string ToString() { return text; }
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    // Pixels are kept in memory (row 0 at the bottom, as Unity). LoadImage decodes 8-bit non-interlaced PNG;
    // of other PNG and of JPEG data it takes the size only (the pixels stay clear).
    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        int m_Width, m_Height;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The textureFormat and mipChain arguments are ignored here. Pixels are always held as
        /// Color values with no mipmaps, whereas Unity allocates the texture in the given format
        /// and with a mip chain when one is asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public override int width { get { return m_Width; } set { } }
        public override int height { get { return m_Height; } set { } }

        void Resize(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge here. Unity clamps or
            // repeats them according to the texture's wrap mode, and its default wrap mode
            // repeats.
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels.Length == 0 ? Color.clear : m_Pixels[y * m_Width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new UnityException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array.");
            Array.Copy(colors, m_Pixels, colors.Length);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Does nothing here, because GetPixel already reads what SetPixel and SetPixels wrote. In
        /// Unity, Apply is what uploads those changes to the GPU.
        /// </summary>
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            Resize(w, h);
            if (data[0] == 0x89)
            {
                try { DecodePng(data); } catch (Exception) { }
            }
            return true;
        }

        void DecodePng(byte[] d)
        {
            int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = (d[pos] << 24) | (d[pos + 1] << 16) | (d[pos + 2] << 8) | d[pos + 3];
                string type = Encoding.ASCII.GetString(d, pos + 4, 4);
                int start = pos + 8;
                if (type == "IHDR") { bitDepth = d[start + 8]; colorType = d[start + 9]; interlace = d[start + 12]; }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(d, start, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, start, trns, 0, len); }
                else if (type == "IDAT") idat.Write(d, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (bitDepth != 8 || interlace != 0) return;
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (channels == 0) return;
            idat.Position = 0;
            byte[] raw;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var ms = new MemoryStream()) { z.CopyTo(ms); raw = ms.ToArray(); }
            int stride = m_Width * channels;
            byte[] prev = new byte[stride], cur = new byte[stride];
            for (int y = 0; y < m_Height; y++)
            {
                int rp = y * (stride + 1);
                byte filter = raw[rp];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = raw[rp + 1 + i], v;
                    switch (filter)
                    {
                        case 1: v = x + a; break;
                        case 2: v = x + b; break;
                        case 3: v = x + ((a + b) >> 1); break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            v = x + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c); break;
                        default: v = x; break;
                    }
                    cur[i] = (byte)v;
                }
                int row = m_Height - 1 - y;
                for (int i = 0; i < m_Width; i++)
                {
                    int o = i * channels;
                    byte r, g, bl, al = 255;
                    switch (colorType)
                    {
                        case 0: r = g = bl = cur[o]; break;
                        case 2: r = cur[o]; g = cur[o + 1]; bl = cur[o + 2]; break;
                        case 3:
                            int k = cur[o];
                            r = palette[k * 3]; g = palette[k * 3 + 1]; bl = palette[k * 3 + 2];
                            if (trns != null && k < trns.Length) al = trns[k];
                            break;
                        case 4: r = g = bl = cur[o]; al = cur[o + 1]; break;
                        default: r = cur[o]; g = cur[o + 1]; bl = cur[o + 2]; al = cur[o + 3]; break;
                    }
                    m_Pixels[row * m_Width + i] = new Color32(r, g, bl, al);
                }
                byte[] t = prev; prev = cur; cur = t;
            }
        }

        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
    }

    public enum SpriteMeshType { Tight = 1 }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        /// <summary>
        /// Only the texture and rect are kept. Pivot, pixelsPerUnit, extrude, meshType and border
        /// are ignored, whereas Unity builds the sprite's pivot and geometry from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public void Expand(Vector3 amount) { size += amount; }
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = Vector3.Min(min, point), hi = Vector3.Max(max, point);
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader carrying the given name, even for a name that matches no
        /// shader. Unity returns null when no shader is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    // Keeps the shader, colour, textures and values set on it.
    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Props = new Dictionary<string, object>(source.m_Props);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public Color GetColor(string name) { object v; return m_Props.TryGetValue(name, out v) && v is Color ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { m_Props[name + "_ST_offset"] = value; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get; internal set; }

        /// <summary>
        /// Frees nothing and always reports success. In Unity this releases the clip's loaded audio
        /// data.
        /// </summary>
        public bool UnloadAudioData() { return true; }

        // A clip made from file data: the length is read from a WAV header where there is one.
        internal static AudioClip FromData(string name, byte[] data)
        {
            AudioClip c = new AudioClip { name = name };
            if (data != null && data.Length >= 44 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F')
            {
                int ch = BitConverter.ToInt16(data, 22), rate = BitConverter.ToInt32(data, 24), bits = BitConverter.ToInt16(data, 34);
                int bytesPerSample = Math.Max(1, ch * bits / 8);
                c.samples = (data.Length - 44) / bytesPerSample;
                c.length = rate > 0 ? (float)c.samples / rate : 0f;
            }
            return c;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    // A bundle is a plain file: a ZIP archive whose entries are its assets (looked up by file name, with or without
    // extension, case-insensitively), or any other file taken as a single asset answering every name.
    // Assets are made by type: TextAsset (text), Texture2D (PNG/JPEG), Sprite, AudioClip, ScriptableObject (JSON
    // read by JsonUtility). Prefabs (GameObject) are engine data and are not there: null.
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> m_Names = new List<string>();
        bool m_Single;

        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        internal static AssetBundle FromBytes(string name, byte[] data)
        {
            AssetBundle b = new AssetBundle { name = name };
            if (data != null && data.Length >= 4 && data[0] == 'P' && data[1] == 'K' && data[2] == 3 && data[3] == 4)
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (var s = e.Open())
                        using (var ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            b.Add(e.FullName, ms.ToArray());
                        }
                    }
                }
            }
            else
            {
                b.m_Single = true;
                b.Add(name ?? "asset", data ?? new byte[0]);
            }
            s_Loaded.Add(b);
            return b;
        }

        void Add(string path, byte[] data)
        {
            string lower = path.ToLowerInvariant();
            m_Names.Add(lower);
            string file = Path.GetFileName(path);
            m_Entries[path] = data;
            m_Entries[file] = data;
            if (!m_Entries.ContainsKey(Path.GetFileNameWithoutExtension(file))) m_Entries[Path.GetFileNameWithoutExtension(file)] = data;
        }

        byte[] Find(string name)
        {
            if (m_Single) return m_Entries[m_Names.Count > 0 ? m_Names[0] : ""];
            byte[] d;
            if (name == null) return null;
            if (m_Entries.TryGetValue(name, out d)) return d;
            if (m_Entries.TryGetValue(Path.GetFileName(name), out d)) return d;
            return null;
        }

        internal static Object MakeAsset(string name, byte[] data, Type type)
        {
            if (data == null) return null;
            string n = Path.GetFileNameWithoutExtension(name ?? "");
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return null;
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D t = new Texture2D(2, 2);
                if (!t.LoadImage(data)) return null;
                t.name = n;
                return t;
            }
            if (type == typeof(Sprite))
            {
                Texture2D t = (Texture2D)MakeAsset(name, data, typeof(Texture2D));
                return t == null ? null : Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(AudioClip)) return AudioClip.FromData(n, data);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                TextAsset ta = new TextAsset(n, data);
                JsonUtility.FromJsonOverwrite(ta.text, so);
                so.name = n;
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(n, data);
            return null;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        public Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed) return null;
            return MakeAsset(name, Find(name), type);
        }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        /// <summary>
        /// The load runs at once and the request is already complete when it is returned. In Unity
        /// an asynchronous load may finish only on a later frame.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            Object a = LoadAsset(name, type);
            r.asset = a;
            r.allAssets = a == null ? new Object[0] : new[] { a };
            r.Complete();
            return r;
        }
        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            var list = new List<Object>();
            foreach (string n in m_Names)
            {
                Object a = MakeAsset(n, m_Entries[n], type);
                if (a != null) list.Add(a);
            }
            AssetBundleRequest r = new AssetBundleRequest { allAssets = list.ToArray(), asset = list.Count > 0 ? list[0] : null };
            r.Complete();
            return r;
        }
        // A bundle of scenes: it holds scene files (*.unity).
        public bool isStreamedSceneAssetBundle { get { return m_Names.Exists(n => n.EndsWith(".unity")); } }
        public string[] GetAllAssetNames() { return m_Names.ToArray(); }
        /// <summary>
        /// The unloadAllLoadedObjects argument is ignored, so assets already made from this bundle
        /// stay usable. In Unity, passing true destroys the objects loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly string m_Hex;

        Hash128(string hex) { m_Hex = hex; }

        public bool isValid { get { return !string.IsNullOrEmpty(m_Hex) && m_Hex.Trim('0').Length > 0; } }

        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").Trim().ToLowerInvariant();
            var sb = new StringBuilder();
            foreach (char c in s) { if (Uri.IsHexDigit(c)) sb.Append(c); else break; }
            string hex = sb.ToString();
            if (hex.Length > 32) hex = hex.Substring(0, 32);
            return new Hash128(hex.PadRight(32, '0'));
        }

        public override string ToString() { return m_Hex ?? new string('0', 32); }
        public bool Equals(Hash128 other) { return ToString() == other.ToString(); }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return ToString().GetHashCode(); }
    }

    // The bundle cache: <persistentDataPath>/UnityCache/<bundle name>/<hash>, filled by
    // UnityWebRequestAssetBundle.GetAssetBundle(url, hash, crc) and read back from there.
    public static class Caching
    {
        /// <summary>
        /// Fixed at true here. In Unity this reports whether the cache system has finished
        /// initialising.
        /// </summary>
        public static bool ready { get { return true; } }

        static string Root { get { return Path.Combine(Application.persistentDataPath, "UnityCache"); } }

        internal static string BundleName(string urlOrName)
        {
            string s = urlOrName ?? "";
            int q = s.IndexOf('?');
            if (q >= 0) s = s.Substring(0, q);
            return Path.GetFileNameWithoutExtension(s.TrimEnd('/'));
        }

        internal static string CachedFile(string urlOrName, Hash128 hash)
        {
            return Path.Combine(Root, BundleName(urlOrName), hash.ToString());
        }

        internal static void Store(string url, Hash128 hash, byte[] data)
        {
            string f = CachedFile(url, hash);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllBytes(f, data);
        }

        public static bool IsVersionCached(string url, Hash128 hash) { return File.Exists(CachedFile(url, hash)); }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            string dir = Path.Combine(Root, BundleName(assetBundleName));
            if (!Directory.Exists(dir)) return false;
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileName(f) != hash.ToString()) File.Delete(f);
            return true;
        }

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            string dir = Path.Combine(Root, BundleName(assetBundleName));
            if (!Directory.Exists(dir)) return;
            foreach (string f in Directory.GetFiles(dir)) outCachedVersions.Add(Hash128.Parse(Path.GetFileName(f)));
        }
    }
}
