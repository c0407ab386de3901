// Stand-in for Unity rendering: line renderers, meshes, materials, shaders, textures, cameras, lights.
// Nothing is drawn; each object keeps what the mod sets so host/ can report it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.Rendering;

namespace UnityEngine
{
    internal static class RenderData
    {
        public static T[] Copy<T>(Il2CppArrayBase<T> a)
        {
            if (a == null) return null;
            var r = new T[a.Length];
            for (int i = 0; i < r.Length; i++) r[i] = a[i];
            return r;
        }
        public static Il2CppStructArray<T> Wrap<T>(T[] a) => a == null ? null : new Il2CppStructArray<T>((T[])a.Clone());
    }

    public partial class Camera : Behaviour
    {
        // Copies the lens and the pose, as the mod's comment at the call expects.
        public void CopyFrom(Camera other)
        {
            // Unity's CopyFrom copies every camera setting and the layer as well as the transform;
            // this stub copies only these three values and the pose, and it skips the pose when
            // either transform is null.
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; stereoTargetEye = other.stereoTargetEye;
            if (transform != null && other.transform != null) transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
        public float fieldOfView { get; set; } = 60f;
        public static Camera main { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        // Nothing is drawn: the target gets a blank (black, opaque) frame.
        public void Render()
        {
            var rt = targetTexture;
            if (rt == null) return;
            rt.Pixels = new Color32[rt.width * rt.height];
            Array.Fill(rt.Pixels, new Color32(0, 0, 0, 255));
        }
        public StereoTargetEyeMask stereoTargetEye { get; set; }
        public RenderTexture targetTexture { get; set; }
    }
    public partial class ImageConversion
    {
        public static Il2CppStructArray<byte> EncodeToPNG(Texture2D tex) => new Il2CppStructArray<byte>(Png(tex.width, tex.height, tex.Pixels, tex.format != TextureFormat.RGB24));

        static uint[] _crc;
        static uint Crc(byte[] b, int from, int n)
        {
            if (_crc == null)
            {
                _crc = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    _crc[i] = c;
                }
            }
            uint x = 0xFFFFFFFFu;
            for (int i = from; i < from + n; i++) x = _crc[(x ^ b[i]) & 0xFF] ^ (x >> 8);
            return x ^ 0xFFFFFFFFu;
        }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            BinaryPrimitives.WriteUInt32BigEndian(b, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(8 + data.Length), Crc(b, 4, data.Length + 4));
            s.Write(b, 0, b.Length);
        }

        // 8-bit RGB or RGBA, filter 0 on every row. Unity's row 0 is the bottom row, PNG's is the top.
        internal static byte[] Png(int w, int h, Color32[] px, bool alpha)
        {
            int bpp = alpha ? 4 : 3;
            var raw = new byte[(w * bpp + 1) * h];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    var c = px != null && px.Length == w * h ? px[y * w + x] : new Color32(0, 0, 0, 255);
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw, 0, raw.Length);
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var hdr = new byte[13];
            BinaryPrimitives.WriteUInt32BigEndian(hdr, (uint)w); BinaryPrimitives.WriteUInt32BigEndian(hdr.AsSpan(4), (uint)h);
            hdr[8] = 8; hdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(ms, "IHDR", hdr);
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }
    }
    public partial class LineRenderer : Renderer
    {
        Vector3[] _pos = Array.Empty<Vector3>();
        public Color endColor { get; set; } = Color.white;
        public float endWidth { get; set; } = 1f;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public int positionCount
        {
            get => _pos.Length;
            set => Array.Resize(ref _pos, Math.Max(0, value));
        }
        public Vector3 GetPosition(int index) => _pos[index];
        public void SetPosition(int index, Vector3 position) => _pos[index] = position;
        public void SetPositions(Il2CppStructArray<Vector3> positions)
        {
            for (int i = 0; i < _pos.Length && i < positions.Length; i++) _pos[i] = positions[i];
        }
        public Color startColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public LineTextureMode textureMode { get; set; }
        public bool useWorldSpace { get; set; } = true;
    }
    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1,
    }
    public partial class Material : Object
    {
        readonly Dictionary<string, object> _props = new();
        readonly HashSet<string> _keywords = new();
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : "Material"; }
        public Shader shader { get; set; }
        string MainColor => HasProperty("_BaseColor") ? "_BaseColor" : "_Color";
        public Color color { get => GetColor(MainColor); set => SetColor(MainColor, value); }
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public bool HasProperty(string name) => shader != null && shader.Props.Contains(name);
        public int renderQueue { get; set; } = 2000;
        public Color GetColor(string name) => _props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public Texture GetTexture(string name) => _props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetColor(string name, Color value) => _props[name] = value;
        public void SetFloat(string name, float value) => _props[name] = value;
        public void SetInt(string name, int value) => _props[name] = value;
        public void SetOverrideTag(string tag, string val) => _props["tag:" + tag] = val;
        public void SetTexture(string name, Texture value) => _props[name] = value;
    }
    public partial class Mesh : Object
    {
        Vector3[] _v; Vector2[] _uv; Color[] _c;
        readonly List<int[]> _sub = new() { Array.Empty<int>() };
        public Bounds bounds { get; set; }
        public void Clear() { _v = null; _uv = null; _c = null; _sub.Clear(); _sub.Add(Array.Empty<int>()); }
        public Il2CppStructArray<Color> colors { get => RenderData.Wrap(_c); set => _c = RenderData.Copy(value); }
        public IndexFormat indexFormat { get; set; }
        public int vertexCount => _v?.Length ?? 0;
        public void RecalculateBounds()
        {
            if (_v == null || _v.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 lo = _v[0], hi = _v[0];
            foreach (var p in _v)
            {
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        // Normals are only for shading, which nothing here does.
        public void RecalculateNormals() { }
        public int[] GetTriangles(int submesh) => (int[])_sub[submesh].Clone();
        public void SetTriangles(Il2CppStructArray<int> triangles, int submesh)
        {
            var t = RenderData.Copy(triangles);
            foreach (int i in t)
                if (i < 0 || i >= vertexCount) throw new ArgumentException($"Mesh.SetTriangles: index {i} is out of the {vertexCount} vertices");
            // Unity's SetTriangles and triangles setter recalculate the bounds by default; this
            // stub leaves bounds unchanged, so they stay as they were until RecalculateBounds is
            // called.
            _sub[submesh] = t;
        }
        public int subMeshCount
        {
            get => _sub.Count;
            set { while (_sub.Count < value) _sub.Add(Array.Empty<int>()); if (value > 0 && _sub.Count > value) _sub.RemoveRange(value, _sub.Count - value); }
        }
        public Il2CppStructArray<int> triangles
        {
            get { var all = new List<int>(); foreach (var t in _sub) all.AddRange(t); return new Il2CppStructArray<int>(all.ToArray()); }
            set { subMeshCount = 1; SetTriangles(value, 0); }
        }
        public Il2CppStructArray<Vector2> uv { get => RenderData.Wrap(_uv); set => _uv = RenderData.Copy(value); }
        public Il2CppStructArray<Vector3> vertices { get => RenderData.Wrap(_v); set => _v = RenderData.Copy(value); }
    }
    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
    public partial class MeshRenderer : Renderer
    {
    }
    public partial class Renderer : Component
    {
        Material[] _mats = Array.Empty<Material>();
        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material sharedMaterial
        {
            get => _mats.Length > 0 ? _mats[0] : null;
            set => _mats = new[] { value };
        }
        public Il2CppReferenceArray<Material> sharedMaterials
        {
            get => (Material[])_mats.Clone();
            set => _mats = RenderData.Copy(value) ?? Array.Empty<Material>();
        }
    }
    public partial class RenderTexture : Texture
    {
        internal Color32[] Pixels;
        /// <summary>
        /// Unity keeps the depth and format; this stub ignores both, and Pixels stays null until a
        /// Camera.Render targets this texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;
        public void Release() => Pixels = null;
    }
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }
    public partial class ScreenCapture
    {
        const int Width = 1280, Height = 720;
        // The headset view: the main camera's blank frame.
        public static void CaptureScreenshot(string filename)
        {
            var px = new Color32[Width * Height];
            Array.Fill(px, new Color32(0, 0, 0, 255));
            // Unity writes the file at the end of the frame; this stub writes it before returning,
            // always at 1280 by 720 and without alpha.
            File.WriteAllBytes(filename, ImageConversion.Png(Width, Height, px, false));
        }
    }
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> _known = new();
        /// <summary>
        /// HasProperty answers from this fixed set, which is the same for every shader apart from
        /// _Smoothness, rather than from the shader's real properties as Unity does.
        /// </summary>
        internal readonly HashSet<string> Props = new() { "_BaseColor", "_Color", "_BaseMap", "_MainTex", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite", "_Cull", "_Cutoff", "_AlphaClip" };
        // host/ registers the game's shaders; lit ones also have a smoothness.
        public static void Register(string name)
        {
            var s = new Shader { name = name };
            if (name.Contains("Lit") && !name.Contains("Unlit")) s.Props.Add("_Smoothness");
            _known[name] = s;
        }
        public static Shader Find(string name) => name != null && _known.TryGetValue(name, out var s) && s != null ? s : null;
    }
    public enum StereoTargetEyeMask
    {
        None = 0,
    }
    public partial class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public partial class Texture2D : Texture
    {
        internal Color32[] Pixels;
        public TextureFormat format { get; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            Pixels = new Color32[width * height];
        }
        bool _readable = true;
        /// <summary>
        /// Unity uploads pixel changes to the GPU on Apply; nothing is uploaded here, and the only
        /// effect is that makeNoLongerReadable blocks later SetPixels32 calls.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) _readable = false; }
        public void Apply() { }
        /// <summary>
        /// Unity throws for a texture that is no longer readable; this stub returns the pixels
        /// anyway.
        /// </summary>
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        // Copies from RenderTexture.active; source rows start at the bottom, as in Unity.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            // With no active RenderTexture, Unity reads from the screen; this stub leaves the
            // pixels unchanged, as it also does after Release.
            if (rt == null || rt.Pixels == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height) Pixels[dy * width + dx] = rt.Pixels[sy * rt.width + sx];
                }
        }
        public void SetPixels32(Il2CppStructArray<Color32> colors)
        {
            if (!_readable) throw new InvalidOperationException("Texture2D is not readable");
            var c = RenderData.Copy(colors);
            if (c.Length != Pixels.Length) throw new ArgumentException("SetPixels32: wrong pixel count");
            Pixels = c;
        }
    }
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }
    public enum TextureWrapMode
    {
        Clamp = 1,
    }
    public enum LightType
    {
        Directional = 1,
        Point = 2,
    }
    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }
    public static partial class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
