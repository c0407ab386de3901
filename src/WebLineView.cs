/*
 * Draws one web line as four LineRenderers: a main textured line, two helical fibre lines that
 * wind around it, and a set of loose strands. Draw and DrawPath fill the shared point list _pts
 * and then call Render. Render sizes the main line and, unless PerfMode is on, animates the fibres
 * through Animate and Fibre. It then applies lighting and rebuilds the loose strands from the same
 * points. Fade scales every width, Hide empties the lines while keeping their objects, and Destroy
 * removes the objects.
 */
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
namespace WebSlinger;
public sealed class WebLineView
{
    public const int StrandPoints = 18;
    private readonly LineRenderer _main;
    private readonly LineRenderer _twist;
    private float _width;
    private readonly LineRenderer _wisp;
    private readonly LineRenderer _loose;
    private readonly int _seed;
    /// <summary>
    /// Random start angle for the fibre helices, so separate lines don't twist in step.
    /// </summary>
    private readonly float _phase;
    public readonly int Skin;
    private readonly WebSkinStyle _style;
    /// <summary>
    /// One scratch buffer shared by every instance: each Fibre call clears and refills it before
    /// handing it to LineBuf.Set.
    /// </summary>
    private static readonly List<Vector3> _fib = new List<Vector3>(64);
    public readonly VerletStrand Strand = new VerletStrand(StrandPoints);
    private readonly List<Vector3> _pts = new List<Vector3>(64);
    public float Fade = 1f;
    private readonly List<Vector3> _lpts = new List<Vector3>(160);
    private readonly WebLit _lit = new WebLit();
    public bool Alive
    {
        get
        {
            return _main != null;
        }
    }
    public WebLineView(float width, int skin = -1)
    {
        // A negative skin means the local player's chosen skin.
        Skin = ((skin < 0) ? WebLook.LocalSkin : skin);
        _style = WebSkins.Get(Skin);
        // Only this stored width is scaled by the skin style here; NewLine also applies its own
        // Band and skin-width factor to each renderer's starting width.
        _width = width * _style.Width;
        _main = WebLook.NewLine("Web Line", width, textured: true, Skin);
        _twist = WebLook.NewLine("Web Line Thread", width * 0.4f, textured: true, Skin);
        _wisp = WebLook.NewLine("Web Line Wisp", width * 0.3f, textured: true, Skin);
        _phase = Random.Range(0f, 6.283f);
        _loose = WebLook.NewLine("Web Line Loose Strands", width * 0.22f, textured: true, Skin);
        // Per-instance seed handed to LooseStrands.Build each frame, so each line keeps its own
        // strand layout.
        _seed = Random.Range(1, 1073741824);
    }
    /// <summary>
    /// Builds the path from every fixed point except the last, then every current strand point.
    /// With null or a single fixed point, only the strand is drawn.
    /// </summary>
    public void Draw(List<Vector3> fixedPts)
    {
        if (_main != null)
        {
            _pts.Clear();
            if (fixedPts != null && fixedPts.Count > 1)
            {
                for (int i = 0; i < fixedPts.Count - 1; i++)
                {
                    _pts.Add(fixedPts[i]);
                }
            }
            for (int i = 0; i < Strand.Count; i++)
            {
                _pts.Add(Strand.P[i]);
            }
            Render();
        }
    }
    /// <summary>
    /// Copies the given path unchanged and renders it, bypassing the strand.
    /// </summary>
    public void DrawPath(List<Vector3> path)
    {
        if (_main != null)
        {
            _pts.Clear();
            _pts.AddRange(path);
            Render();
        }
    }
    public void SetParent(Transform parent)
    {
        if (_main != null)
        {
            _main.transform.SetParent(parent, false);
        }
        if (_twist != null)
        {
            _twist.transform.SetParent(parent, false);
        }
        if (_wisp != null)
        {
            _wisp.transform.SetParent(parent, false);
        }
        if (_loose != null)
        {
            _loose.transform.SetParent(parent, false);
        }
    }
    public Color LitColor
    {
        get
        {
            if (_twist == null)
            {
                return Color.white;
            }
            return _twist.startColor;
        }
    }
    /// <summary>
    /// Example: _width 0.01 and Fade 0.5 give w = 0.009, so the main line tapers from 0.00675 at
    /// its start to 0.009 at its end. Fade is clamped, so values above 1 don't widen the line. In
    /// PerfMode the fibres are emptied and brightness stays at 1.
    /// </summary>
    private void Render()
    {
        LineBuf.Set(_main, _pts);
        float w = _width * Mathf.Clamp01(Fade) * 1.8f;
        _main.startWidth = w * 0.75f;
        _main.endWidth = w;
        float bright = 1f;
        if (Prefs.PerfMode.Value)
        {
            if (_twist != null)
            {
                _twist.positionCount = 0;
            }
            if (_wisp != null)
            {
                _wisp.positionCount = 0;
            }
        }
        else
        {
            bright = Animate(_style, _main, _twist, _wisp, _pts, w, _phase);
        }
        _lit.Apply(_main, _twist, _wisp, _pts, bright, 0.04f + _style.Glow * 0.6f);
        if (_loose == null)
        {
            return;
        }
        if (Prefs.PerfMode.Value || Fade < 0.05f)
        {
            _loose.positionCount = 0;
            return;
        }
        // Loose strands are skipped in PerfMode or once Fade drops below 0.05. Otherwise they take
        // the fibre line's start colour, read after _lit.Apply has run.
        LooseStrands.Build(_pts, Time.time, _seed, 0.07f, _lpts);
        LineBuf.Set(_loose, _lpts);
        Color c = (_twist != null) ? _twist.startColor : Color.white;
        _loose.startColor = c;
        _loose.endColor = c;
        _loose.startWidth = (_loose.endWidth = w * 0.22f);
    }
    /// <summary>
    /// Flicker skins make the fibre phase jump in discrete steps 14 times per second and dim
    /// brightness by up to Flicker × 0.35. Other skins return full brightness and let Squirm (d)
    /// drive a smooth pulse: e swings between 1 − 0.9d and 1 + 0.9d, and the spin speed grows with
    /// d. With d = 0 the helices hold still at a constant radius. The new look uses thinner,
    /// tighter fibres.
    /// </summary>
    public static float Animate(WebSkinStyle st, LineRenderer main, LineRenderer a, LineRenderer b, List<Vector3> pts, float w, float phase)
    {
        float t = Time.time;
        float d = st.Squirm;
        if (st.Flicker > 0f)
        {
            float bright = 1f - st.Flicker * 0.35f * Mathf.PerlinNoise(t * 23f, phase);
            float flickerStep = Mathf.Floor(t * 14f) * 1.7f;
            Fibre(a, pts, w * 0.4f, 0.006f, 3.5f, phase + flickerStep, 2.5f);
            Fibre(b, pts, w * 0.3f, 0.009f, -4.5f, phase + flickerStep * 1.3f, 4f);
            return bright;
        }
        float e = 1f + d * 0.9f * Mathf.Sin(t * 5f + phase);
        if (Prefs.NewLook)
        {
            Fibre(a, pts, w * 0.3f, 0.0018f * e, 0.9f + d * 0.6f, phase + t * d * 4f, 2.5f + d * 3f);
            Fibre(b, pts, w * 0.22f, 0.003f * (2f - e * 0.5f), -0.6f - d * 0.8f, phase + 2.1f - t * d * 5f, 4f + d * 4f);
        }
        else
        {
            Fibre(a, pts, w * 0.4f, 0.004f * e, 0.9f + d * 0.6f, phase + t * d * 4f, 2.5f + d * 3f);
            Fibre(b, pts, w * 0.3f, 0.007f * (2f - e * 0.5f), -0.6f - d * 0.8f, phase + 2.1f - t * d * 5f, 4f + d * 4f);
        }
        return 1f;
    }
    /// <summary>
    /// Uses the same width formula as Render, so changing Fade takes effect without rebuilding any
    /// positions.
    /// </summary>
    public void SetWidths()
    {
        if (_main != null)
        {
            float w = _width * Mathf.Clamp01(Fade) * 1.8f;
            _main.startWidth = w * 0.75f;
            _main.endWidth = w;
            if (_twist != null)
            {
                // These tapers match what Fibre sets when Animate passes w × 0.4 and w × 0.3.
                _twist.startWidth = w * 0.32f;
                _twist.endWidth = w * 0.4f;
            }
            if (_wisp != null)
            {
                _wisp.startWidth = w * 0.24f;
                _wisp.endWidth = w * 0.3f;
            }
            if (_loose != null)
            {
                _loose.startWidth = (_loose.endWidth = w * 0.22f);
            }
        }
    }
    /// <summary>
    /// Resamples the polyline at even arc-length steps of about 0.6 m, clamped to 2..60 samples (a
    /// 3 m path gives ceil(5) + 1 = 6). Each sample is offset from the path, perpendicular to its
    /// tangent. The angle advances by turnsPerMeter full turns per metre plus phase, tracing a
    /// helix. Within the last 1.2 m the radius grows toward radius × (1 + fray).
    /// </summary>
    public static void Fibre(LineRenderer lr, List<Vector3> pts, float width, float radius, float turnsPerMeter, float phase, float fray)
    {
        if (lr == null)
        {
            return;
        }
        float total = 0f;
        for (int i = 1; i < pts.Count; i++)
        {
            total += Vector3.Distance(pts[i - 1], pts[i]);
        }
        int steps = Mathf.Clamp(Mathf.CeilToInt(total / 0.6f) + 1, 2, 60);
        _fib.Clear();
        int seg = 1;
        float segStart = 0f;
        float segLen = ((pts.Count > 1) ? Vector3.Distance(pts[0], pts[1]) : 0f);
        for (int k = 0; k < steps; k++)
        {
            float acc = total * k / (steps - 1);
            // Advances to the segment containing distance acc. The seg < Count − 1 bound stops
            // rounding at the very end from running past the last point.
            while (seg < pts.Count - 1 && acc > segStart + segLen)
            {
                segStart += segLen;
                seg++;
                segLen = Vector3.Distance(pts[seg - 1], pts[seg]);
            }
            Vector3 A = pts[Mathf.Max(seg - 1, 0)];
            Vector3 B = pts[Mathf.Min(seg, pts.Count - 1)];
            Vector3 sp = ((segLen > 1E-05f) ? Vector3.Lerp(A, B, (acc - segStart) / segLen) : A);
            Vector3 tan = (((B - A).sqrMagnitude > 1E-08f) ? (B - A).normalized : Vector3.forward);
            // The side axis comes from crossing the tangent with up. For a near-vertical tangent
            // that cross product collapses, so right is used instead.
            Vector3 axis = Vector3.Cross(tan, Vector3.up);
            if (axis.sqrMagnitude < 0.0001f)
            {
                axis = Vector3.Cross(tan, Vector3.right);
            }
            axis.Normalize();
            Vector3 other = Vector3.Cross(tan, axis);
            float toEnd = total - acc;
            float r = radius * (1f + fray * Mathf.Clamp01(1f - toEnd / 1.2f));
            float a = acc * turnsPerMeter * ((float)System.Math.PI * 2f) + phase;
            _fib.Add(sp + (axis * Mathf.Cos(a) + other * Mathf.Sin(a)) * r);
        }
        LineBuf.Set(lr, _fib);
        lr.startWidth = width * 0.8f;
        lr.endWidth = width;
    }
    /// <summary>
    /// Clears positions but keeps the objects, so the line can be drawn again later.
    /// </summary>
    public void Hide()
    {
        if (_main != null)
        {
            _main.positionCount = 0;
        }
        if (_twist != null)
        {
            _twist.positionCount = 0;
        }
        if (_loose != null)
        {
            _loose.positionCount = 0;
        }
        if (_wisp != null)
        {
            _wisp.positionCount = 0;
        }
    }
    public void Destroy()
    {
        if (_main != null)
        {
            Object.Destroy(_main.gameObject);
        }
        if (_twist != null)
        {
            Object.Destroy(_twist.gameObject);
        }
        if (_loose != null)
        {
            Object.Destroy(_loose.gameObject);
        }
        if (_wisp != null)
        {
            Object.Destroy(_wisp.gameObject);
        }
    }
}
