/*
 * Builds a web splat on a surface that is probed only through the LineCast it is given. The
 * constructor does all the shaping once, from the seed: Crawl walks each spoke out from the origin
 * with normal -z, then the spoke either gets a hanging tail or short forks, and rings are laid
 * between neighbouring spokes at fixed step indices. After that the shape is only read: Inspect,
 * RingSag and LowestHangY query it, and Write turns it into tubes and shadow strips on a
 * WebSplat3D, between Clear and Finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// A web splat on a surface. Spokes crawl outward one step at a time along the surface and hang down where it runs out;
/// spokes that stay on the surface grow short forks, and neighbouring spokes are joined by sagging rings.
/// </summary>
public sealed class SplatSim
{
    const int Steps = 8;
    readonly float R;
    readonly float _ringR;
    readonly bool _small;
    readonly LineCast _surf;

    //Test surface: the plane z = 0, hit when crossing from z <= 0 to z > 0.
    public static bool FlatWall(Vector3 a, Vector3 b, out Vector3 p, out Vector3 n)
    {
        p = n = Vector3.zero;
        // The segment must go from z <= 0 to z > 0, so b.z - a.z is positive and t lies in 0..1;
        // the normal faces the starting side.
        if (a.z > 0 || b.z <= 0) return false;
        float t = -a.z / (b.z - a.z);
        p = a + (b - a) * t;
        p.z = 0;
        n = new Vector3(0, 0, -1);
        return true;
    }

    readonly List<Spoke> _spokes = new();
    readonly List<Vector3[]> _rings = new();
    readonly List<Vector3> _path = new(16);
    readonly List<Vector3> _up = new(16);
    readonly List<float> _h = new(16);

    public SplatSim(float radius, int seed, LineCast surface, Vector3 gravityLocal)
    {
        R = radius;
        _surf = surface;
        // A zero gravity falls back to -y, so the sag and hang directions below always have a
        // length.
        var down = gravityLocal.sqrMagnitude > 1e-6f ? gravityLocal.normalized : new Vector3(0, -1, 0);
        var rnd = new System.Random(seed);
        float Rand() => (float)rnd.NextDouble();
        _ringR = R * 0.0075f;
        _small = radius < 0.25f;
        // Next(2) adds 0 or 1 and Next(4) adds 0..3, so a small splat gets 6–7 spokes and a larger
        // one 8–11.
        int spokes = _small ? 6 + rnd.Next(2) : 8 + rnd.Next(4);
        float phase = Rand() * 6.2832f;
        var normal = new Vector3(0, 0, -1);

        for (int s = 0; s < spokes; s++)
        {
            // Spokes are evenly spaced from a random phase, each moved by up to ±0.175 of its
            // slot.
            float ang = phase + (s + (Rand() - 0.5f) * 0.35f) / spokes * 6.2832f;
            var sp = new Spoke { Len = R * (0.72f + Rand() * 0.28f) };
            var dir = new Vector3(MathF.Cos(ang), MathF.Sin(ang), 0);
            float bend = (Rand() - 0.5f) * 0.22f;
            var endDir = Crawl(Vector3.zero, normal, dir, sp.Len, Steps, sp.S, sp.Nn, bend);
            int got = sp.S.Count;
            // A full crawl holds the start plus Steps points, so 9 entries; fewer means the
            // surface ran out.
            if (got < Steps + 1)
            {
                //The surface ran out: the rest of the spoke hangs, turning from its last direction toward gravity.
                float rest = sp.Len * (Steps + 1 - got) / Steps;
                var hang = new Vector3[6];
                var pos = Centre(sp, got - 1);
                hang[0] = pos;
                for (int i = 1; i < hang.Length; i++)
                {
                    float t = (float)i / (hang.Length - 1);
                    // t * 2.5 reaches 1 at t = 0.4, so from the third hang point on, the tail
                    // points straight along gravity.
                    var d = Vector3.Lerp(endDir, down, Mathf.Clamp01(t * 2.5f)).normalized;
                    pos += d * (rest / (hang.Length - 1));
                    hang[i] = pos;
                }
                sp.Hang = hang;
            }
            else
            {
                // Index 6 and its neighbours 5 and 7 always exist here, because this branch has
                // all 9 points.
                int at = 6;
                int forks = _small ? 1 + (Rand() < 0.5f ? 1 : 0) : 2 + (Rand() < 0.35f ? 1 : 0);
                var n = sp.Nn[at];
                var along = (sp.S[at + 1] - sp.S[at - 1]).normalized;
                for (int k = 0; k < forks; k++)
                {
                    // The turns spread evenly around zero: with 3 forks they are -1, 0 and +1
                    // times 0.55–0.85 radians.
                    float turn = (k - (forks - 1) * 0.5f) * (0.55f + Rand() * 0.3f);
                    var forkS = new List<Vector3>();
                    var forkN = new List<Vector3>();
                    Crawl(sp.S[at], n, Rotate(along, n, turn), R * (0.13f + Rand() * 0.12f), 3, forkS, forkN, 0f);
                    // A fork is kept only if at least one of its 3 crawl steps found the surface.
                    if (forkS.Count >= 2)
                    {
                        sp.ForkS.Add(forkS);
                        sp.ForkN.Add(forkN);
                    }
                }
            }
            _spokes.Add(sp);
        }

        //Rings between neighbouring spokes, sagging toward gravity but never into the surface.
        var heights = _small ? new[] { 0.45f, 0.85f } : new[] { 0.35f, 0.62f, 0.88f };
        for (int s = 0; s < spokes; s++)
        {
            int next = (s + 1) % spokes;
            foreach (float f in heights)
            {
                if (Rand() < 0.12f) continue;
                // Step indices per height: 0.35→3, 0.62→5, 0.88→7 for a larger splat, and 0.45→4,
                // 0.85→7 for a small one.
                int idx = Math.Clamp((int)MathF.Round(f * Steps), 1, Steps);
                // A ring needs both spokes to have reached that index on the surface.
                if (idx >= _spokes[s].S.Count || idx >= _spokes[next].S.Count) continue;
                var a = Centre(_spokes[s], idx);
                var b = Centre(_spokes[next], idx);
                var span = b - a;
                float len = span.magnitude;
                if (len < 0.01f) continue;
                span /= len;
                var n = (_spokes[s].Nn[idx] + _spokes[next].Nn[idx]).normalized;
                var sagDir = down - span * Vector3.Dot(down, span);
                float push = Vector3.Dot(sagDir, n);
                // If gravity points into the surface, that part is removed, so the ring sags only
                // along it or away from it.
                if (push < 0) sagDir -= n * push;
                float slack = 0.04f + Rand() * 0.05f;
                // For a shallow parabola the extra length is about 8·sag²/(3·len), so sag =
                // len·sqrt(3·slack/8); slack 0.06 gives sag = 0.15·len.
                float sag = len * MathF.Sqrt(3f * slack / 8f);
                var ring = new Vector3[6];
                for (int k = 0; k < ring.Length; k++)
                {
                    float t = (float)k / (ring.Length - 1);
                    // 4t(1-t) is 0 at both ends and 1 at t = 0.5; with 6 points the middle index 3
                    // sits at t = 0.6, which gives 0.96·sag.
                    ring[k] = Vector3.Lerp(a, b, t) + sagDir * (sag * 4f * t * (1f - t));
                }
                _rings.Add(ring);
            }
        }
    }

    static Vector3 Rotate(Vector3 v, Vector3 axis, float ang)
    {
        float c = MathF.Cos(ang), s = MathF.Sin(ang);
        // Rodrigues' rotation of v by ang about axis; this holds only when axis has unit length.
        return v * c + Vector3.Cross(axis, v) * s + axis * Vector3.Dot(axis, v) * (1f - c);
    }

    //Walks along the surface from p, one cast per step: straight ahead, then down onto the surface, then back under an edge.
    //Stops where none of them finds a surface and returns the direction it was heading.
    Vector3 Crawl(Vector3 p, Vector3 n, Vector3 dir, float len, int steps, List<Vector3> S, List<Vector3> Nn, float bend)
    {
        S.Add(p);
        Nn.Add(n);
        float stepLen = len / steps;
        for (int i = 1; i <= steps; i++)
        {
            if (bend != 0f)
                dir = Rotate(dir, n, bend * MathF.Cos((float)i / steps * MathF.PI) * MathF.PI / steps);
            // Heading is kept in the surface's tangent plane; it stops if it lines up with the
            // normal.
            dir -= n * Vector3.Dot(dir, n);
            if (dir.sqrMagnitude < 1e-6f) break;
            dir = dir.normalized;
            // The casts start 0.008 off the surface so they do not hit the surface they start on.
            var from = p + n * 0.008f;
            var to = p + dir * stepLen + n * 0.008f;
            if (_surf(from, to, out var hp, out var hn))
            {
                p = hp; n = hn;
            }
            else if (_surf(to, to - n * 0.05f, out hp, out hn))
            {
                p = hp; n = hn;
            }
            else
            {
                var under = to - n * 0.04f;
                // This cast goes from just past the edge, below the old face, back toward the
                // spoke; a hit is the face around the corner, and the heading becomes down that
                // face.
                if (!_surf(under, under - dir * (stepLen + 0.03f), out hp, out hn)) return dir;
                dir = -n;
                p = hp; n = hn;
            }
            S.Add(p);
            Nn.Add(n);
        }
        return dir;
    }

    /// <summary>
    /// Radius tapers from 1.5% to 0.6% of R; the 0.8 power makes it thin a little faster near the
    /// root.
    /// </summary>
    float SpokeR(float t) => R * Mathf.Lerp(0.015f, 0.006f, MathF.Pow(Mathf.Clamp01(t), 0.8f));

    /// <summary>
    /// Centre height is at least 0.9 of the radius, so the tube rests on the surface: for R = 1 at
    /// t = 0, max(0.003, 0.0135) = 0.0135.
    /// </summary>
    float SpokeH(float t) => MathF.Max(0.003f * (1f - Mathf.Clamp01(t)), SpokeR(t) * 0.9f);

    Vector3 Centre(Spoke sp, int i) => sp.S[i] + sp.Nn[i] * SpokeH(i / (float)Steps);

    public void Inspect(Action<Vector3, Vector3> stuck, out int hanging)
    {
        hanging = 0;
        foreach (var sp in _spokes)
        {
            // Only the main spoke's surface samples are reported; forks and hang points are not.
            for (int i = 0; i < sp.S.Count; i++) stuck(sp.S[i], sp.Nn[i]);
            if (sp.Hang != null) hanging++;
        }
    }

    public float RingSag(Vector3 dir)
    {
        float sum = 0;
        int count = 0;
        dir = dir.normalized;
        foreach (var ring in _rings)
        {
            // The middle point is compared with the chord's midpoint, and the average is taken
            // over all rings; with no rings it is 0.
            var mid = ring[ring.Length / 2];
            var chord = (ring[0] + ring[ring.Length - 1]) * 0.5f;
            sum += Vector3.Dot(mid - chord, dir);
            count++;
        }
        return count > 0 ? sum / count : 0f;
    }

    public float LowestHangY()
    {
        // float.MaxValue is returned when no spoke hangs.
        float low = float.MaxValue;
        foreach (var sp in _spokes)
        {
            if (sp.Hang == null) continue;
            foreach (var p in sp.Hang) low = MathF.Min(low, p.y);
        }
        return low;
    }

    public void Write(WebSplat3D g)
    {
        g.Clear();
        g.WadHeight = 0.006f;
        foreach (var sp in _spokes)
        {
            int count = sp.S.Count;
            if (count < 2) continue;
            // The shared buffers are cleared and refilled for each tube.
            _path.Clear(); _up.Clear(); _h.Clear();
            for (int i = 0; i < count; i++)
            {
                _path.Add(Centre(sp, i));
                _up.Add(sp.Nn[i]);
                _h.Add(SpokeH(i / (float)Steps));
            }
            // A shortened spoke uses only the first frac of the taper: count 5 gives 0.5, so its
            // end radius is SpokeR(0.5), not SpokeR(1).
            float frac = (count - 1) / (float)Steps;
            g.Tube(_path, count, t => SpokeR(t * frac), _small ? 4 : 5, _up, _h);
            g.ShadowStrip(sp.S, sp.Nn, count, SpokeR(0.3f) * 2.6f, 0.35f);

            for (int f = 0; f < sp.ForkS.Count; f++)
            {
                var forkS = sp.ForkS[f];
                var forkN = sp.ForkN[f];
                float r0 = R * 0.0085f;
                _path.Clear(); _up.Clear(); _h.Clear();
                for (int i = 0; i < forkS.Count; i++)
                {
                    float r = r0 * Mathf.Lerp(1f, 0.4f, (float)i / (forkS.Count - 1));
                    _path.Add(forkS[i] + forkN[i] * r * 0.9f);
                    _up.Add(forkN[i]);
                    _h.Add(r * 0.9f);
                }
                g.Tube(_path, _path.Count, t => r0 * Mathf.Lerp(1f, 0.4f, t), _small ? 3 : 4, _up, _h);
            }

            if (sp.Hang != null)
            {
                // The hang starts at the spoke's end radius, so the two tubes join, and it thins
                // to half.
                float rEnd = SpokeR(frac);
                g.Tube(sp.Hang, sp.Hang.Length, t => rEnd * Mathf.Lerp(1f, 0.5f, t), _small ? 3 : 4, null, null);
            }
        }

        foreach (var ring in _rings)
        {
            _h.Clear();
            for (int i = 0; i < ring.Length; i++) _h.Add(_ringR);
            // Rings pass no up vectors, and their height list equals their constant radius, 0.75%
            // of R.
            g.Tube(ring, ring.Length, _ => _ringR, _small ? 3 : 4, null, _h);
        }
        g.Finish();
    }

    sealed class Spoke
    {
        public float Len;
        public Vector3[] Hang;
        /// <summary>
        /// S holds the surface points and Nn their normals, index for index; Hang stays null while
        /// the spoke is still on the surface.
        /// </summary>
        public readonly List<Vector3> S = new();
        public readonly List<Vector3> Nn = new();
        public readonly List<List<Vector3>> ForkS = new();
        public readonly List<List<Vector3>> ForkN = new();
    }
}
