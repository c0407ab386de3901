/*
 * Spawns and animates landing shockwaves, each drawn as a pair of looping line renderers on the
 * ground. Spawn builds a ring whose lifetime grows with strength and keeps only the newest four.
 * Update, given the frame's delta time, ages every ring, eases its radius outward, fades it and
 * redraws both lines through Draw. A ring is destroyed through Remove once its life runs out or
 * its line is gone, and Clear destroys them all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// The landing shockwave. A bright flat ring races out along the ground and a
    /// lagging inner ring follows it.
    /// </summary>
    public static class ShockRing
    {
        private sealed class Ring
        {
            public LineRenderer Line;
            public LineRenderer Inner;
            public Vector3 At;
            public float Radius;
            public float Age;
            public float Life;
            public float Strength;
        }

        /// <summary>
        /// Live rings, oldest first, so trimming from index 0 drops the oldest.
        /// </summary>
        private static readonly List<Ring> _all = new List<Ring>();
        /// <summary>
        /// One point buffer shared by every Draw call; its capacity of 48 covers the 40 segments.
        /// </summary>
        private static readonly List<Vector3> _ring = new List<Vector3>(48);

        public static void Spawn(Vector3 at, float radius, float strength)
        {
            // Strength 1 gives a life of 0.55 + 0.3 = 0.85 s; the 4 cm lift keeps the ring from
            // sinking into the ground.
            var r = new Ring
            {
                At = at + Vector3.up * 0.04f,
                Radius = radius,
                Life = 0.55f + strength * 0.3f,
                Strength = strength
            };
            r.Line = WebLook.NewLine("Landing Ring", 0.12f);
            r.Inner = WebLook.NewLine("Landing Ring Inner", 0.05f);
            r.Line.loop = true;
            r.Inner.loop = true;

            _all.Add(r);
            while (_all.Count > 4) Remove(0);
        }

        public static void Update(float dt)
        {
            // Walks backwards because Remove deletes by index inside the loop.
            for (int i = _all.Count - 1; i >= 0; i--)
            {
                var r = _all[i];
                r.Age += dt;
                float t = r.Age / r.Life;
                if (t >= 1f || r.Line == null) { Remove(i); continue; }

                // shockwaves start fast and decelerate
                float ease = 1f - (1f - t) * (1f - t);
                // Ease-out: at t = 0.5, ease is 0.75, so a 4 m ring has already reached 3 m.
                float cur = r.Radius * ease;
                float fade = (1f - t);

                // At strength 1, the outer width shrinks from 0.26 to 0.06 over the ring's life.
                Draw(r.Line, r.At, cur, fade * 0.55f, 0.06f + 0.2f * r.Strength * (1f - t));
                Draw(r.Inner, r.At, cur * 0.6f, fade * 0.35f, 0.04f);
            }
        }

        private static void Draw(LineRenderer lr, Vector3 at, float radius, float alpha, float width)
        {
            _ring.Clear();
            const int seg = 40;
            for (int i = 0; i < seg; i++)
            {
                float a = (float)i / seg * Mathf.PI * 2f;
                // faint breakup, so it reads as a wave and not a perfect circle
                float wobble = 1f + Mathf.Sin(a * 7f + radius * 3f) * 0.04f;
                _ring.Add(at + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (radius * wobble));
            }
            LineBuf.Set(lr, _ring);
            var col = new Color(0.85f, 0.83f, 0.80f, alpha);
            lr.startColor = lr.endColor = col;
            lr.startWidth = lr.endWidth = width;
        }

        private static void Remove(int i)
        {
            var r = _all[i];
            // Destroys the whole line objects, not just the renderer components.
            if (r.Line != null) UnityEngine.Object.Destroy(r.Line.gameObject);
            if (r.Inner != null) UnityEngine.Object.Destroy(r.Inner.gameObject);
            _all.RemoveAt(i);
        }

        public static void Clear()
        {
            for (int i = _all.Count - 1; i >= 0; i--) Remove(i);
        }
    }
}
