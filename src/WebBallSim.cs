using System;
using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// A flying web ball: a spinning wad whose points each sit on a damped spring
    /// driven by the ball's acceleration, plus Verlet tails hanging from the wad.
    /// </summary>
    public sealed class WebBallSim
    {
        /// <summary>
        /// Particles per tail strand. This is separate from WebBallShape.TailPoints.
        /// </summary>
        public const int TailPoints = 6;

        public readonly List<Vector3> Unit = new List<Vector3>();   // equilibrium wad, radius 1
        public readonly List<Vector3> P = new List<Vector3>();
        /// <summary>
        /// Per-point spring state, the same length as Unit and P.
        /// </summary>
        readonly List<Vector3> _off = new List<Vector3>(), _offVel = new List<Vector3>();
        Vector3 _sideA = Vector3.right, _sideB = Vector3.up;
        Vector3 _lastVel;
        float _time, _flutter;
        Vector3 _axis;
        float _spin, _spinRate, _radius;

        /// <summary>
        /// Tails and _root are indexed together and must stay the same length.
        /// </summary>
        public readonly VerletStrand[] Tails = new VerletStrand[4];
        readonly int[] _root = new int[4];
        public float Stretch { get; private set; } = 1;

        public float Wobble = 30f, Damping = .28f;

        public void Init(int seed, Vector3 pos, Vector3 vel, float radius)
        {
            // Mixed seed so these draws differ from the sequence Wad uses.
            var r = new System.Random(seed ^ 0x5BD1E995);
            WebBallShape.Wad(seed, Unit);
            _radius = radius;
            _axis = new Vector3((float)r.NextDouble() - .5f, (float)r.NextDouble() - .5f,
                                (float)r.NextDouble() - .5f);
            if (_axis.sqrMagnitude < 1e-4f) _axis = Vector3.up;
            _axis = _axis.normalized;
            _spin = (float)r.NextDouble() * 360;
            // 300 to 700 degrees per second, in either direction.
            _spinRate = (300 + (float)r.NextDouble() * 400) * (r.NextDouble() < .5 ? -1 : 1);
            P.Clear(); _off.Clear(); _offVel.Clear();
            var rot = Quaternion.AngleAxis(_spin, _axis);
            Vector3 step = vel * (1f / 90);
            Vector3 back = vel.sqrMagnitude > 1e-4f ? -vel.normalized : Vector3.down;
            foreach (var u in Unit)
            {
                P.Add(pos + rot * u * radius);
                _off.Add(Vector3.zero);
                // A random shake plus a shove back against the flight direction,
                // so the wad wobbles from the very first frame.
                var k = new Vector3((float)r.NextDouble() - .5f,
                                    (float)r.NextDouble() - .5f,
                                    (float)r.NextDouble() - .5f);
                // The shake is up to ±6 radii/s per axis. The backward shove is 6 radii/s.
                _offVel.Add(k * (radius * 12f) + back * (radius * 6f));
            }
            _lastVel = vel;
            // Tails start trailing behind the flight direction and already moving with
            // the ball: their previous positions sit one 1/90 s step behind.
            for (int n = 0; n < Tails.Length; n++)
            {
                // Roots are spread evenly over the wad points plus a random 0 to 13 index, wrapped
                // to the point count.
                _root[n] = (n * Unit.Count / Tails.Length + r.Next(14)) % Unit.Count;
                float len = radius * (2.4f + (float)r.NextDouble() * 2f);
                var st = new VerletStrand(TailPoints) { PinStart = true, PinEnd = false };
                Vector3 root = P[_root[n]];
                st.Init(root, root + back * len, len);
                for (int i = 0; i < st.Count; i++)
                    st.Prev[i] = st.P[i] - step;
                Tails[n] = st;
            }
        }

        public void Step(float dt, Vector3 pos, Vector3 vel, Vector3 gravity)
        {
            if (dt <= 0 || P.Count == 0) return;
            // The cap keeps Wobble * dt at or below 1 for the default Wobble of 30 when frames
            // hitch.
            dt = Mathf.Min(dt, 1f / 30);
            float speed = vel.magnitude;
            Vector3 t = speed > 1e-3f ? vel / speed : Vector3.forward;

            // Tumble: the spin rate decays by 60 % of itself per second.
            _spinRate *= 1 - .6f * dt;
            _spin += _spinRate * dt;
            var rot = Quaternion.AngleAxis(_spin, _axis);

            // Stretch follows actual speed: round when slow, long
            // once it's moving. Volume constant, caps at +35 %.
            float stretch = 1 + Mathf.Clamp(speed / 70, 0, .35f);
            Stretch = stretch;
            // Cross axes scale by 1/√stretch so stretch * inv² = 1. At stretch 1.2, inv is 0.913.
            // The cap of 1.35 is reached at 24.5 m/s.
            float inv = 1 / Mathf.Sqrt(stretch);

            // The springs are driven by the ball's own acceleration minus gravity,
            // so the wad lags behind when the ball speeds up or turns.
            Vector3 dv = (vel - _lastVel) / dt - gravity, f = Vector3.ClampMagnitude(-dv, 400);

            // ω² and 2ζω of a damped spring. The defaults give 900 and 16.8.
            float w2 = Wobble * Wobble, c2 = 2 * Damping * Wobble;
            // Offsets are clamped to 1.2 radii so the wad never comes apart.
            float spread = _radius * 1.2f;
            for (int i = 0; i < P.Count; i++)
            {
                Vector3 unit = rot * Unit[i] * _radius;
                float along = Vector3.Dot(unit, t);
                Vector3 dev = t * (along * stretch) + (unit - t * along) * inv;

                // Velocity is updated first and the new velocity moves the offset, in
                // semi-implicit order.
                Vector3 offVel = _offVel[i] + (-w2 * _off[i] - c2 * _offVel[i] + f) * dt;
                Vector3 off = Vector3.ClampMagnitude(_off[i] + offVel * dt, spread);
                _offVel[i] = offVel;
                _off[i] = off;
                P[i] = pos + dev + off;
            }
            _lastVel = vel;

            _time += dt;
            // Sideways axes for flutter — fixed once per tick so every tail keeps its plane.
            _sideA = Vector3.Cross(t, Mathf.Abs(t.y) < .9f ? Vector3.up : Vector3.right).normalized;
            _sideB = Vector3.Cross(t, _sideA);
            // Speed is capped at 50. At radius 0.065 and 50 m/s the amplitude is 0.025 m.
            _flutter = Mathf.Min(speed, 50) * .0005f * _radius / .065f;
            for (int n = 0; n < Tails.Length; n++)
            {
                var st = Tails[n];
                // The pin follows the wad point including its spring offset.
                st.StartPin = P[_root[n]];
                st.Step(dt, gravity, 1.5f, 12);
            }
        }

        /// <summary>Drawn wad points (no tail).</summary>
        public void WadPoints(List<Vector3> into)
        {
            into.Clear();
            // These points include the stretch and spring offsets.
            into.AddRange(P);
        }

        /// <summary>All tail polylines, each retraced back to its root.</summary>
        public void TailPolyline(List<Vector3> into)
        {
            into.Clear();
            for (int n = 0; n < Tails.Length; n++)
            {
                var st = Tails[n];
                int n0 = into.Count;
                for (int i = 0; i < st.Count; i++)
                {
                    // Flutter scales with distance from the root; the phase shifts along
                    // the strand, and the two sideways axes move out of step with each other.
                    float ph = _time * (17f + n * 3.1f) - i * 1.7f + n * 2.3f;
                    // Zero at i = 0 so the root stays on the wad, full at the tip.
                    float amp = _flutter * i / (st.Count - 1f);
                    into.Add(st.P[i] + (_sideA * Mathf.Sin(ph) + _sideB *
                        Mathf.Cos(ph * 1.3f)) * amp);
                }
                // The retrace reuses the already-fluttered points, so the way back matches the way
                // out.
                for (int i = st.Count - 2; i >= 0; i--) into.Add(into[n0 + i]);  // retrace
            }
        }
    }
}
