using System;
using System.Collections.Generic;
using UnityEngine;
namespace WebSlinger;
/// <summary>
/// Draws the web textures pixel by pixel from a skin's colours, once per skin (and seed). Line
/// textures run along x (U, tiled) and across y (V), and must wrap in x.
/// </summary>
public static class WebTextures
{
    private static readonly Dictionary<(string, int, int), Texture2D> _cache = new();
    private const float Tau = (float)Math.PI * 2f;
    public static Texture2D Strand(int skin) => Get("Strand", skin, 0, 128, 32, StrandPx);
    public static Texture2D Cable(int skin) => Get("Cable", skin, 0, 128, 32, CablePx);
    public static Texture2D Fibre(int skin) => Get("Fibre", skin, 0, 64, 16, FibrePx);
    public static Texture2D Splat(int skin, int seed) => Get("Splat", skin, seed, 128, 128, SplatPx);
    public static Texture2D AimIcon() => Get("AimIcon", -1, 0, 64, 64, AimPx);
    private delegate Color Pixel(WebSkinStyle s, float u, float v);
    private static Texture2D Get(string kind, int skin, int seed, int w, int h, Pixel px)
    {
        if (_cache.TryGetValue((kind, skin, seed), out Texture2D t) && t != null)
        {
            return t;
        }
        WebSkinStyle s = WebSkins.Get(skin);
        // One generator per texture draws its layout before the pixels.
        System.Random rnd = new System.Random(kind.Length * 7919 + skin * 104729 + seed);
        for (int i = 0; i < _layout.Length; i++)
        {
            _layout[i] = (float)rnd.NextDouble();
        }
        Color32[] cols = new Color32[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                cols[y * w + x] = px(s, (x + 0.5f) / w, (y + 0.5f) / h * 2f - 1f);
            }
        }
        t = new Texture2D(w, h, TextureFormat.RGBA32, false);
        t.SetPixels32(cols);
        t.Apply();
        // The aim icon (skin -1) is white for every skin.
        t.name = "Web " + kind + (skin < 0 ? "" : " " + s.Name);
        t.hideFlags = HideFlags.DontUnloadUnusedAsset;
        _cache[(kind, skin, seed)] = t;
        return t;
    }
    private static Color C(float[] c, float a) => new Color(c[0], c[1], c[2], a);
    /// <summary>
    /// Repeatable value noise in 0..1 from integer cells.
    /// </summary>
    private static float Hash(int x, int y)
    {
        uint n = (uint)(x * 374761393 + y * 668265263);
        n = (n ^ (n >> 13)) * 1274126177u;
        return ((n ^ (n >> 16)) & 0xFFFF) / 65535f;
    }
    // Layout of the texture being built, drawn by Get.
    private static readonly float[] _layout = new float[64];
    /// <summary>
    /// Old look: a soft body with a bright core, lengthwise fibres, a shine band and wisps that
    /// wander across it (count from Wisps).
    /// </summary>
    private static Color StrandPx(WebSkinStyle s, float u, float v)
    {
        int n = Mathf.Clamp(Mathf.RoundToInt(5f * s.Wisps), 1, 12);
        float av = Mathf.Abs(v);
        Color c = Color.Lerp(C(s.Shadow, 0f), C(s.Core, 1f), 1f - av / 0.85f);
        c.a = av < 0.3f ? 1f : (av < 0.85f ? s.BodyAlpha * (1f - (av - 0.3f) / 0.55f * 0.5f) : 0f);
        float fib = 0.85f + 0.15f * Mathf.Sin(v * 19f + 1.3f * Mathf.Sin(u * Tau * 2f));
        c.r *= fib; c.g *= fib; c.b *= fib;
        float sh = Mathf.Clamp01(1f - Mathf.Abs(v + 0.25f) / 0.09f);
        c = Color.Lerp(c, C(s.Shine, Mathf.Max(c.a, sh)), sh * 0.6f);
        for (int k = 0; k < n; k++)
        {
            float wv = (0.55f + 0.4f * _layout[k * 3]) * Mathf.Sin(u * Tau * (1 + (int)(_layout[k * 3 + 1] * 3f)) + _layout[k * 3 + 2] * Tau);
            float d = Mathf.Abs(v - wv) / 0.07f;
            if (d < 1f)
            {
                float wa = 0.8f * (1f - d);
                c = Color.Lerp(c, C(s.Wisp, Mathf.Max(c.a, wa)), wa);
            }
        }
        return c;
    }
    /// <summary>
    /// New look: three plies twisting along the cable, each rounded and darker in the grooves,
    /// the whole rounded across its width and lit by a shine on the crests.
    /// </summary>
    private static Color CablePx(WebSkinStyle s, float u, float v)
    {
        int n = Mathf.Clamp(Mathf.RoundToInt(3f * s.Wisps), 0, 8);
        float round = Mathf.Sqrt(Mathf.Max(0f, 1f - v * v));
        float q = u * 9f + (v + 1f) * 0.75f;
        float ply = Mathf.Sin((q - Mathf.Floor(q)) * (float)Math.PI);
        Color c = Color.Lerp(C(s.Shadow, 1f), C(s.Core, 1f), ply * (0.55f + 0.45f * round));
        if (ply > 0.85f && v < 0.2f)
        {
            c = Color.Lerp(c, C(s.Shine, 1f), (ply - 0.85f) / 0.15f * 0.7f);
        }
        c.a = Mathf.Clamp01(Mathf.Lerp(s.BodyAlpha, 1f, round) * Mathf.Clamp01((1f - Mathf.Abs(v)) / 0.15f));
        for (int k = 0; k < n; k++)
        {
            float wv = Mathf.Sin(u * Tau * 2f + _layout[k] * Tau) * (0.85f + 0.1f * _layout[k + 8]);
            float d = Mathf.Abs(v - wv) / 0.05f;
            if (d < 1f)
            {
                c = Color.Lerp(c, C(s.Wisp, Mathf.Max(c.a, 0.6f)), 0.6f * (1f - d));
            }
        }
        return c;
    }
    /// <summary>
    /// One silk fibre for the 3D splat strands: round, with streaks along it.
    /// </summary>
    private static Color FibrePx(WebSkinStyle s, float u, float v)
    {
        float round = Mathf.Sqrt(Mathf.Max(0f, 1f - v * v));
        float streak = 0.8f + 0.2f * Hash((int)(v * 8f + 8f), (int)(u * 4f));
        Color c = Color.Lerp(C(s.Shadow, 1f), C(s.Core, 1f), round * streak);
        c = Color.Lerp(c, C(s.Shine, 1f), Mathf.Clamp01(1f - Mathf.Abs(v + 0.3f) / 0.2f) * 0.5f);
        c.a = Mathf.Pow(round, 1.5f) * Mathf.Lerp(0.6f, 1f, s.BodyAlpha);
        return c;
    }
    /// <summary>
    /// A flat splat seen from above: a wad in the centre, 7 to 11 tapering spokes and sagging rings
    /// between them, with a soft shadow halo. The seed picks the layout.
    /// </summary>
    private static Color SplatPx(WebSkinStyle s, float u, float v)
    {
        int n = 7 + (int)(_layout[62] * 5f);
        float x = u * 2f - 1f, y = v;
        float r = Mathf.Sqrt(x * x + y * y);
        float th = (float)Math.Atan2(y, x) / Tau + 0.5f;
        float phase = _layout[63];
        float line = 0f;
        float step = 1f / n;
        for (int k = 0; k < n; k++)
        {
            float len = 0.7f + 0.28f * _layout[k];
            float ang = phase + (k + (_layout[k + 16] - 0.5f) * 0.35f) * step;
            float da = Mathf.Abs(th - ang);
            da = Mathf.Min(da - Mathf.Floor(da), 1f - (da - Mathf.Floor(da)));
            float w = 0.03f * (1f - 0.6f * r);
            if (r < len)
            {
                line = Mathf.Max(line, Mathf.Clamp01(1f - da * Tau * r / w));
            }
        }
        // Rings at three radii, sagging inward between neighbouring spokes.
        float between = (th - phase) / step;
        float f = between - Mathf.Floor(between);
        for (int j = 0; j < 3; j++)
        {
            float rj = 0.28f + 0.2f * j + 0.05f * _layout[j + 32];
            float ringR = rj * (1f - 0.1f * Mathf.Sin(f * (float)Math.PI));
            line = Mathf.Max(line, 0.85f * Mathf.Clamp01(1f - Mathf.Abs(r - ringR) / 0.012f));
        }
        float wad = Mathf.Clamp01(1f - r / 0.14f);
        float body = Mathf.Max(line, Mathf.Sqrt(wad));
        Color c = Color.Lerp(C(s.Shadow, 1f), C(s.Core, 1f), body);
        c = Color.Lerp(c, C(s.Shine, 1f), wad * wad * 0.5f);
        float halo = Mathf.Clamp01(1f - r) * s.BodyAlpha * 0.25f;
        c.a = Mathf.Max(body, halo * (0.7f + 0.3f * Hash((int)(u * 32f), (int)(v * 32f))));
        return c;
    }
    /// <summary>
    /// White ring with four ticks and a centre dot; the tint comes from the material.
    /// </summary>
    private static Color AimPx(WebSkinStyle s, float u, float v)
    {
        float x = u * 2f - 1f;
        float r = Mathf.Sqrt(x * x + v * v);
        float a = Mathf.Clamp01(1f - Mathf.Abs(r - 0.75f) / 0.08f);
        if ((Mathf.Abs(x) < 0.05f || Mathf.Abs(v) < 0.05f) && r > 0.35f && r < 0.95f)
        {
            a = 1f;
        }
        a = Mathf.Max(a, Mathf.Clamp01(1f - r / 0.12f));
        return new Color(1f, 1f, 1f, a);
    }
}
