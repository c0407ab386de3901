using System;
using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// Wad geometry: a ball is several overlapping loops, not one.
    /// Unit balls (radius 1) built from 6 random 3‑D loops.
    /// </summary>
    public static class WebBallShape
    {
        /// <summary>
        /// Wad writes Loops * LoopPoints = 84 points. Tail writes Tails * (2 * TailPoints - 1) = 36
        /// points.
        /// </summary>
        public const int Loops = 6;
        public const int LoopPoints = 14;
        public const int Tails = 4;
        public const int TailPoints = 5;

        /// <summary>
        /// Six loops, each around a random axis with a random phase and radius, and a small
        /// random jitter per point.
        /// </summary>
        public static void Wad(int seed, List<Vector3> into)
        {
            into.Clear();
            // The same seed gives the same wad. Adding or removing any F call shifts every later
            // loop.
            var r = new System.Random(seed);
            for (int l = 0; l < Loops; l++)
            {
                Vector3 a = new Vector3(F(r) * 2 - 1, F(r) * 2 - 1, F(r) * 2 - 1);
                // Near-zero axes are replaced before normalizing so u and v stay defined.
                if (a.sqrMagnitude < .01f) a = Vector3.up;
                a = a.normalized;
                // The helper axis switches to right when a is near vertical, avoiding a near-zero
                // cross product.
                Vector3 u = Vector3.Cross(a, Mathf.Abs(a.y) < .9f ? Vector3.up : Vector3.right).normalized;
                Vector3 v = Vector3.Cross(a, u);
                // Radius 0.65 to 1.0. Jitter of ±12.5% lets points reach 1.125.
                float ph = F(r) * 6.283f, rad = .65f + F(r) * .35f;
                for (int i = 0; i < LoopPoints; i++)
                {
                    // i / (LoopPoints - 1) runs 0 to 1 inclusive, so the last point returns to the
                    // first angle and closes the loop.
                    float t = ph + i / (LoopPoints - 1f) * 6.283f;
                    float jitter = 1 + (F(r) - .5f) * .25f;
                    into.Add((u * Mathf.Cos(t) + v * Mathf.Sin(t)) * (rad * jitter));
                }
            }
        }

        /// <summary>
        /// Four cord tails spread around the z axis, trailing back along -z and bending
        /// a little; each is retraced back to its start.
        /// </summary>
        public static void Tail(int seed, List<Vector3> into)
        {
            into.Clear();
            // A different seed mix, so tails don't reuse the wad's random sequence.
            var r = new System.Random(seed * 31 + 7);
            for (int t = 0; t < Tails; t++)
            {
                float ang = t / (float)Tails * 6.283f + (float)r.NextDouble() * .8f;  // ring-shaped
                var d = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0);
                float reach = 2.2f + (float)r.NextDouble() * 1.8f;
                float flare = .35f + (float)r.NextDouble() * .4f;
                float swirl = ((float)r.NextDouble() - .5f) * .8f;   // turn along the way back
                int n0 = into.Count;
                for (int i = 0; i < TailPoints; i++)
                {
                    float u = i / (TailPoints - 1f);
                    // u goes 0 to 1. The root sits 0.6 out from the axis, and the tip sits reach
                    // behind and flares outward with reach.
                    into.Add(new Vector3(0, 0, -u * reach)
                        + d * (.6f + flare * u * reach * .45f)
                        + new Vector3(-d.y, d.x, 0) * (swirl * u * u));
                }
                // Each tail is 9 points, so one polyline draws out and back.
                for (int i = TailPoints - 2; i >= 0; i--) into.Add(into[n0 + i]);  // retrace
            }
        }

        /// <summary>Transform a unit wad to a drawn ball: fwd is the travel direction, spin is
        /// the wad's rotation about it in degrees, radius is the drawn radius in metres.</summary>
        public static void Place(List<Vector3> unit, Vector3 pos, Vector3 fwd, float spinDeg,
                                 float radius, List<Vector3> into)
        {
            into.Clear();
            fwd = fwd.sqrMagnitude > 1e-6f ? fwd.normalized : Vector3.forward;
            // The reference axis switches near vertical travel so the cross product never
            // vanishes.
            Vector3 a = Vector3.Cross(Mathf.Abs(fwd.y) < .95f ? Vector3.up : Vector3.right, fwd).normalized;
            Vector3 b = Vector3.Cross(fwd, a);
            float c = Mathf.Cos(spinDeg * Mathf.Deg2Rad), s = Mathf.Sin(spinDeg * Mathf.Deg2Rad);
            Vector3 a2 = a * c + b * s, b2 = b * c - a * s;
            foreach (var p in unit)
                into.Add(pos + (a2 * p.x + b2 * p.y + fwd * p.z) * radius);
        }

        static float F(System.Random r) => (float)r.NextDouble();
    }
}
