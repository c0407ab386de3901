/*
 * Creates and caches the materials, line renderers and splat objects used to draw webs. A shader
 * is chosen once by Make, through FindShader, and its name is kept in ShaderName for later
 * lookups. Materials are cached per skin in dictionaries and rebuilt if a cached one has been
 * destroyed. Splats come from LiveSplat in the new look, or otherwise from a procedural
 * two-submesh mesh. PlaceSplat records each mesh so SweepSplats can free it once its object is
 * gone. Warm builds the common materials ahead of use.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
namespace WebSlinger;
public static class WebLook
{
    private static Material _plain;
    private static bool _searched;
    public const int SplatVariants = 4;
    public const float Band = 1.8f;
    private static float _sweepAt;
    private static readonly Dictionary<int, Material> _webs = new Dictionary<int, Material>();
    private static readonly Dictionary<int, Material[]> _splats = new Dictionary<int, Material[]>();
    public static string ShaderName = "(none)";
    public static Color WebColor = new Color(0.94f, 0.95f, 0.97f, 1f);
    public static int LocalSkin
    {
        get
        {
            return (int)Prefs.Skin.Value;
        }
    }
    /// <summary>
    /// A non-negative skin wraps around the skin table (with five skins, 7 becomes 2). A negative
    /// skin means the local preference, which is not wrapped.
    /// </summary>
    private static int SkinIndex(int skin)
    {
        if (skin >= 0)
        {
            return skin % WebSkins.All.Length;
        }
        return LocalSkin;
    }
    /// <summary>
    /// Tries the preferred names in order with Shader.Find, then scans all loaded shaders for an
    /// exact match. Failing that, it falls back to the first shader whose name contains "Unlit" but
    /// not "Hidden". Returns null if none qualify.
    /// </summary>
    private static Shader FindShader()
    {
        string[] preferred = new string[7] { "Sprites/Default", "Universal Render Pipeline/Unlit", "SLZ/Unlit", "Unlit/Transparent", "Unlit/Color", "Universal Render Pipeline/Simple Lit", "Universal Render Pipeline/Lit" };
        foreach (string n in preferred)
        {
            Shader f = Shader.Find(n);
            if (f != null)
            {
                return f;
            }
        }
        Shader fallback = null;
        Shader[] all = Resources.FindObjectsOfTypeAll<Shader>();
        foreach (Shader sh in all)
        {
            if (sh == null)
            {
                continue;
            }
            string nm = sh.name;
            foreach (string p in preferred)
            {
                if (nm == p)
                {
                    return sh;
                }
            }
            if (fallback == null && nm.IndexOf("Unlit", StringComparison.OrdinalIgnoreCase) >= 0 && nm.IndexOf("Hidden", StringComparison.OrdinalIgnoreCase) < 0)
            {
                fallback = sh;
            }
        }
        return fallback;
    }
    /// <summary>
    /// The shader search and its log message happen once. Later calls look the stored name up again
    /// and run a fresh search if that fails, for example when ShaderName holds "(none found)". With
    /// no shader at all this returns null, and callers cache that null.
    /// </summary>
    private static Material Make(Color c, Texture2D tex)
    {
        if (!_searched)
        {
            _searched = true;
            Shader found = FindShader();
            ShaderName = ((found != null) ? found.name : "(none found)");
            Core.Log.Msg("Web shader: " + ShaderName);
        }
        Shader sh = Shader.Find(ShaderName) ?? FindShader();
        if (sh == null)
        {
            return null;
        }
        Material m = new Material(sh);
        // Keeps the material from being freed by unused-asset unloading while it is only
        // referenced from here.
        m.hideFlags = HideFlags.DontUnloadUnusedAsset;
        Tint(m, c);
        if (m.HasProperty("_Cull"))
        {
            m.SetFloat("_Cull", 0f);
        }
        if (m.HasProperty("_Smoothness"))
        {
            m.SetFloat("_Smoothness", 0.35f);
        }
        if (tex != null)
        {
            if (m.HasProperty("_MainTex"))
            {
                m.SetTexture("_MainTex", tex);
            }
            if (m.HasProperty("_BaseMap"))
            {
                m.SetTexture("_BaseMap", tex);
            }
            // Only textured materials on a Universal Render Pipeline shader are switched to a
            // transparent, non-depth-writing setup. Plain materials keep the shader's defaults.
            if (ShaderName.StartsWith("Universal Render Pipeline", StringComparison.Ordinal))
            {
                m.SetFloat("_Surface", 1f);
                m.SetFloat("_Blend", 0f);
                m.SetOverrideTag("RenderType", "Transparent");
                m.SetInt("_SrcBlend", 5);
                m.SetInt("_DstBlend", 10);
                m.SetInt("_ZWrite", 0);
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                m.renderQueue = 3000;
            }
        }
        return m;
    }
    public static Material MakeMaterial(Color c, Texture2D tex)
    {
        return Make(c, tex);
    }
    public static void Tint(Material m, Color c)
    {
        if (m != null)
        {
            if (m.HasProperty("_BaseColor"))
            {
                m.SetColor("_BaseColor", c);
            }
            if (m.HasProperty("_Color"))
            {
                m.SetColor("_Color", c);
            }
        }
    }
    /// <summary>
    /// Cable and strand materials share one dictionary. The new look adds 1000 to the key so skin 2
    /// is stored under 1002 or 2 and the two never collide. If the texture fails, the warning is
    /// logged and the material is built without a texture.
    /// </summary>
    public static Material WebFor(int skin)
    {
        skin = SkinIndex(skin);
        bool cable = Prefs.NewLook;
        int key = skin + (cable ? 1000 : 0);
        if (_webs.TryGetValue(key, out var mat))
        {
            // A cached entry that has become null (destroyed, or never built) falls through and is
            // rebuilt.
            if (mat != null)
            {
                return mat;
            }
        }
        Texture2D tex = null;
        try
        {
            tex = (cable ? WebTextures.Cable(skin) : WebTextures.Strand(skin));
        }
        catch (Exception ex)
        {
            Core.Log.Warning("Web texture: " + ex.Message);
        }
        mat = Make(Color.white, tex);
        _webs[key] = mat;
        return mat;
    }
    public static Material Web
    {
        get
        {
            return WebFor(-1);
        }
    }
    public static Material Plain
    {
        get
        {
            if (_plain == null)
            {
                _plain = Make(Color.white, null);
            }
            return _plain;
        }
    }
    /// <summary>
    /// Keeps SplatVariants lazily built materials per skin. Any index, including negative seeds, is
    /// wrapped into range: i = −1 gives ((−1 % 4) + 4) % 4 = 3. Each variant uses a fixed texture
    /// seed, 1000 + i × 7919, so a variant looks the same every time it is built.
    /// </summary>
    public static Material SplatMat(int skin, int i)
    {
        skin = SkinIndex(skin);
        if (!_splats.TryGetValue(skin, out var list) || list == null)
        {
            list = new Material[SplatVariants];
            _splats[skin] = list;
        }
        i = (i % SplatVariants + SplatVariants) % SplatVariants;
        if (list[i] == null)
        {
            Texture2D tex = null;
            try
            {
                tex = WebTextures.Splat(skin, 1000 + i * 7919);
            }
            catch (Exception ex)
            {
                Core.Log.Warning("Splat texture: " + ex.Message);
            }
            list[i] = Make(Color.white, tex);
        }
        return list[i];
    }
    public static Color SkinColor(int skin)
    {
        WebSkinStyle s = WebSkins.Get(SkinIndex(skin));
        return new Color(s.Core[0], s.Core[1], s.Core[2], 1f);
    }
    /// <summary>
    /// Builds the local skin's web and plain materials, plus either the fibre material (new look)
    /// or all splat variants, so the first use doesn't pay for texture generation. The time is
    /// logged only when it reaches at least 1 ms.
    /// </summary>
    public static void Warm()
    {
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        _ = Web;
        _ = Plain;
        if (Prefs.NewLook)
        {
            FibreFor(-1);
        }
        else
        {
            for (int i = 0; i < SplatVariants; i++)
            {
                SplatMat(-1, i);
            }
        }
        if (sw.ElapsedMilliseconds > 0)
        {
            Core.Log.Msg($"Web textures ready ({sw.ElapsedMilliseconds} ms).");
        }
    }
    public static void Recolor()
    {
    }
    /// <summary>
    /// Textured lines tile the web texture along their length and are widened by Band and the
    /// skin's width factor. Untextured lines use the plain material and get two cap vertices. The
    /// renderer starts with no positions, so nothing shows until points are set.
    /// </summary>
    public static LineRenderer NewLine(string name, float width, bool textured = true, int skin = -1)
    {
        LineRenderer lr = new GameObject(name).AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.sharedMaterial = (textured ? WebFor(skin) : Plain);
        if (textured)
        {
            lr.textureMode = LineTextureMode.Tile;
            width *= Band * WebSkins.Get(SkinIndex(skin)).Width;
        }
        lr.startWidth = width;
        lr.endWidth = width;
        lr.numCapVertices = (textured ? 0 : 2);
        lr.numCornerVertices = 1;
        lr.startColor = (lr.endColor = Color.white);
        lr.shadowCastingMode = ShadowCastingMode.Off;
        lr.receiveShadows = false;
        lr.positionCount = 0;
        return lr;
    }
    private static readonly Dictionary<int, Material> _fibres = new Dictionary<int, Material>();
    /// <summary>
    /// Same lazy, rebuild-if-null caching as WebFor, keyed by skin only.
    /// </summary>
    public static Material FibreFor(int skin)
    {
        skin = SkinIndex(skin);
        if (_fibres.TryGetValue(skin, out var mat))
        {
            if (mat != null)
            {
                return mat;
            }
        }
        Texture2D tex = null;
        try
        {
            tex = WebTextures.Fibre(skin);
        }
        catch (Exception ex)
        {
            Core.Log.Warning("Fibre texture: " + ex.Message);
        }
        mat = Make(Color.white, tex);
        _fibres[skin] = mat;
        return mat;
    }
    /// <summary>
    /// Builds a deterministic mesh from the seed. Submesh 0 holds three stacked quads, each
    /// randomly rotated, with widths 1, 0.72 and 0.45 of the radius. They are offset further along
    /// −z at each layer (for radius 0.3: 0.004, 0.016 and 0.034), and every odd layer mirrors its u
    /// coordinate. Submesh 1 holds one or two barb ribbons. That order matches MakeSplat's material
    /// array: splat texture first, then the web texture.
    /// </summary>
    public static Mesh SplatMesh(float radius, int seed)
    {
        System.Random rnd = new System.Random(seed);
        float R() => (float)rnd.NextDouble();
        List<Vector3> v = new List<Vector3>();
        List<Vector2> u = new List<Vector2>();
        List<int> tris = new List<int>();
        List<int> barbTris = new List<int>();
        float[] offs = new float[3] { 0.004f, 0.016f, 0.034f };
        float[] wr = new float[3] { 1f, 0.72f, 0.45f };
        for (int i = 0; i < offs.Length; i++)
        {
            float half = radius * wr[i] * (0.9f + R() * 0.2f);
            float ang = R() * (float)Math.PI * 2f;
            Vector3 right = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f) * half;
            Vector3 up = new Vector3(-Mathf.Sin(ang), Mathf.Cos(ang), 0f) * half;
            Vector3 cen = new Vector3((R() - 0.5f) * radius * 0.08f, (R() - 0.5f) * radius * 0.08f, -offs[i] * (radius / 0.3f));
            bool flip = i % 2 == 1;
            int first = v.Count;
            v.Add(cen - right - up);
            v.Add(cen + right - up);
            v.Add(cen + right + up);
            v.Add(cen - right + up);
            u.Add(new Vector2(flip ? 1f : 0f, 0f));
            u.Add(new Vector2(!flip ? 1f : 0f, 0f));
            u.Add(new Vector2(!flip ? 1f : 0f, 1f));
            u.Add(new Vector2(flip ? 1f : 0f, 1f));
            tris.Add(first);
            tris.Add(first + 1);
            tris.Add(first + 2);
            tris.Add(first);
            tris.Add(first + 2);
            tris.Add(first + 3);
        }
        // rnd.Next(2) returns 0 or 1, giving one or two barbs.
        int strands = 1 + rnd.Next(2);
        for (int s = 0; s < strands; s++)
        {
            float ang = R() * (float)Math.PI * 2f;
            Vector3 ax = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f);
            Vector3 side = new Vector3(-ax.y, ax.x, 0f);
            float r0 = radius * (0.03f + R() * 0.1f);
            float len = radius * (0.3f + R() * 0.25f);
            float bulge = radius * (0.08f + R() * 0.16f);
            float width = 0.007f + R() * 0.005f;
            int first = v.Count;
            float d = 0f;
            Vector3 prev = Vector3.zero;
            // Nine cross-sections per barb, two vertices each, joined into eight quads. Each barb
            // arches toward −z with a sine bulge, narrows to 0.45 of its width at the tip, and
            // uses its running length as u so the web texture tiles along it.
            for (int k = 0; k <= 8; k++)
            {
                float t = k / 8f;
                Vector3 pos = ax * Mathf.Lerp(r0, len, t) + Vector3.back * (bulge * Mathf.Sin(t * (float)Math.PI) * (1f - 0.35f * t) + 0.004f) + side * (Mathf.Sin(t * 3.1f + s) * radius * 0.03f);
                if (k > 0)
                {
                    d += Vector3.Distance(prev, pos);
                }
                prev = pos;
                float w = width * Mathf.Lerp(1f, 0.45f, t) * Band;
                v.Add(pos - side * w * 0.5f);
                v.Add(pos + side * w * 0.5f);
                u.Add(new Vector2(d, 0f));
                u.Add(new Vector2(d, 1f));
                if (k > 0)
                {
                    int q = first + (k - 1) * 2;
                    barbTris.Add(q);
                    barbTris.Add(q + 1);
                    barbTris.Add(q + 3);
                    barbTris.Add(q);
                    barbTris.Add(q + 3);
                    barbTris.Add(q + 2);
                }
            }
        }
        Mesh m = new Mesh();
        m.vertices = v.ToArray();
        m.uv = u.ToArray();
        Color[] cols = new Color[v.Count];
        for (int c = 0; c < cols.Length; c++)
        {
            cols[c] = Color.white;
        }
        m.colors = cols;
        m.subMeshCount = 2;
        m.SetTriangles((Il2CppStructArray<int>)tris.ToArray(), 0);
        m.SetTriangles((Il2CppStructArray<int>)barbTris.ToArray(), 1);
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }
    /// <summary>
    /// Pairs each placed splat object with its mesh, so SweepSplats can destroy a mesh left behind
    /// after its object is gone.
    /// </summary>
    private static readonly List<(GameObject, Mesh)> _splatMeshes = new List<(GameObject, Mesh)>();
    /// <summary>
    /// Any failure while recording the mesh is swallowed; the splat is still returned.
    /// </summary>
    public static GameObject PlaceSplat(Vector3 point, Vector3 normal, Transform parent, float radius, int skin = -1)
    {
        GameObject made = MakeSplat(point, normal, parent, radius, skin);
        try
        {
            MeshFilter mf = (made != null) ? made.GetComponent<MeshFilter>() : null;
            if (mf != null && mf.sharedMesh != null)
            {
                _splatMeshes.Add((made, mf.sharedMesh));
            }
        }
        catch
        {
        }
        return made;
    }
    /// <summary>
    /// Runs at most once per second of the supplied time. Walking backwards keeps RemoveAt from
    /// skipping entries.
    /// </summary>
    public static void SweepSplats(float now)
    {
        if (now < _sweepAt)
        {
            return;
        }
        _sweepAt = now + 1f;
        for (int i = _splatMeshes.Count - 1; i >= 0; i--)
        {
            (GameObject, Mesh) e = _splatMeshes[i];
            if (e.Item1 == null)
            {
                if (e.Item2 != null)
                {
                    Object.Destroy(e.Item2);
                }
                _splatMeshes.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// In the new look LiveSplat is tried first. If it throws, the warning is logged and the
    /// procedural mesh is used instead.
    /// </summary>
    private static GameObject MakeSplat(Vector3 point, Vector3 normal, Transform parent, float radius, int skin)
    {
        if (Prefs.NewLook)
        {
            try
            {
                return LiveSplat.Place(point, normal, parent, radius, skin, Plain, FibreFor(skin), WebSkins.Get(SkinIndex(skin)));
            }
            catch (Exception ex)
            {
                Core.Log.Warning("3D splat: " + ex.Message);
            }
        }
        GameObject go = new GameObject("Web Splat");
        int seed = Random.Range(0, 1048576);
        go.AddComponent<MeshFilter>().sharedMesh = SplatMesh(radius, seed);
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        Il2CppReferenceArray<Material> mats = new Il2CppReferenceArray<Material>(2L);
        // The random seed also selects the texture variant through SplatMat's wrap.
        mats[0] = SplatMat(skin, seed);
        mats[1] = WebFor(skin);
        mr.sharedMaterials = mats;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;
        // A near-zero normal is replaced with up so LookRotation gets a usable direction.
        if (normal.sqrMagnitude < 0.0001f)
        {
            normal = Vector3.up;
        }
        go.transform.position = point + normal * 0.002f;
        // LookRotation(−normal) points local +z into the surface, so the mesh layers offset along
        // −z stack outward from it. The splat is also lifted 0.002 along the normal and given a
        // random spin about its facing axis.
        go.transform.rotation = Quaternion.LookRotation(-normal) * Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward);
        try
        {
            WebLit.LightObject(go, point, normal, 0.04f + WebSkins.Get(SkinIndex(skin)).Glow * 0.6f);
        }
        catch
        {
        }
        if (parent != null)
        {
            // Passing true keeps the world pose already set above when the splat is attached to
            // the parent.
            go.transform.SetParent(parent, true);
        }
        return go;
    }
}
