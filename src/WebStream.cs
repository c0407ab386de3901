using System;
using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// One string of web fired from the hand, simulated as a Verlet rope.
    ///
    /// Particles inherit the hand's velocity when they are emitted and then fall under
    /// gravity with air drag. Particles that hit something stick where they hit.
    /// </summary>
    public sealed class WebStream
    {
        /// <summary>
        /// P, V and Stuck are parallel lists indexed by particle, with index 0 the head, the oldest
        /// particle. Rest always holds one entry fewer, one per segment.
        /// </summary>
        public readonly List<Vector3> P = new List<Vector3>();
        public readonly List<Vector3> V = new List<Vector3>();
        public readonly List<bool>    Stuck = new List<bool>();
        /// <summary>Rest length of the segment between P[i] and P[i+1].</summary>
        public readonly List<float>   Rest = new List<float>();
        /// <summary>
        /// Positions at the start of Step. The collision casts and the derived velocities use them.
        /// The list grows to the largest particle count seen and never shrinks.
        /// </summary>
        readonly List<Vector3>        _old = new List<Vector3>();

        public float Spacing = 1.2f;      // metres of rope per particle
        public float Drag    = 0.6f;      // air drag, 1/s
        public int   Iterations = 4;

        /// <summary>The line cast used to find what a particle hits. Set by the caller.</summary>
        public LineCast Collide;

        public int  Count => P.Count;
        public bool HeadStuck => Stuck.Count > 0 && Stuck[0];

        /// <summary>
        /// Age is the total time stepped. HeadTravel is the distance the head covered while loose.
        /// </summary>
        public float Age, HeadTravel;
        /// <summary>True for exactly one step after the head attaches.
        /// Reset at the start of every Step.</summary>
        public bool HeadJustStuck;
        public Vector3 HeadFrom, HeadHit, HeadNormal;
        /// <summary>
        /// Length paid out but not yet turned into a particle, carried over between Emit calls.
        /// </summary>
        float _acc;

        public void Begin(Vector3 nozzle, Vector3 vel)
        {
            P.Clear(); V.Clear(); Stuck.Clear(); Rest.Clear();
            Age = 0; HeadTravel = 0; HeadJustStuck = false; _acc = 0;
            Add(nozzle, vel, Spacing);
        }

        /// <summary>Rebuilds the stream from a list of points, at rest. Each segment's rest
        /// length is a little longer than the distance between its points.</summary>
        public void FromPoints(List<Vector3> pts)
        {
            P.Clear(); V.Clear(); Stuck.Clear(); Rest.Clear();
            for (int i = 0; i < pts.Count; i++)
                Add(pts[i], Vector3.zero, i > 0 ? Vector3.Distance(pts[i - 1], pts[i]) * 1.05f + .01f : 0);
        }

        void Add(Vector3 p, Vector3 v, float rest)
        {
            // The first particle has no segment before it. The 0.05 m floor applies where
            // FromPoints finds repeated points: 0 * 1.05 + 0.01 becomes 0.05.
            if (P.Count > 0) Rest.Add(Mathf.Max(rest, .05f));
            P.Add(p); V.Add(v); Stuck.Add(false);
        }

        public void Emit(Vector3 nozzle, Vector3 vel, Vector3 gravity, float dt)
        {
            float speed = vel.magnitude;
            // Below 0.5 m/s nothing is paid out and _acc does not grow.
            if (speed < .5f) return;
            _acc += speed * dt;
            // At most 16 particles per call. Each sample is placed where a particle fired
            // from the nozzle with this velocity would be after the leftover time:
            // moved by vel * t and dropped by half g * t².
            int n = 0;
            // When the cap is hit, _acc stays at or above Spacing and the backlog comes out in
            // later calls.
            while (_acc >= Spacing && n++ < 16)
            {
                _acc -= Spacing;
                // Speed 30, Spacing 1.2, dt 0.1 gives _acc 3.0 and two particles, at t = 0.06 and
                // t = 0.02, leaving 0.6. The farther particle is added first, so order runs from
                // head toward nozzle.
                float t = _acc / speed;
                Add(nozzle + vel * t + gravity * (.5f * t * t), vel, Spacing);
            }
        }

        /// <summary>
        /// Advances the rope by dt. HeadFrom / HeadHit / HeadNormal record where the head
        /// came from and the contact point and normal of the cast that stuck it.
        /// </summary>
        public void Step(float dt, Vector3 gravity)
        {
            HeadJustStuck = false;
            if (dt <= 0 || P.Count == 0) return;
            Age += dt;
            int n = P.Count;
            while (_old.Count < n) _old.Add(Vector3.zero);
            // The clamp keeps a large Drag * dt from reversing velocity. At 90 Hz with Drag 0.6 it
            // is about 0.993.
            float damp = Mathf.Clamp01(1f - Drag * dt);

            for (int i = 0; i < n; i++)
            {
                _old[i] = P[i];
                if (Stuck[i]) continue;           // pinned to a wall — the cord hangs from it
                Vector3 u = (V[i] + gravity * dt) * damp;
                V[i] = u;
                P[i] += u * dt;
            }

            // Distance constraints. Stuck particles have infinite mass, so the fixed end
            // of the cord does not move when a loose particle is pulled away from it.
            for (int pass = 0; pass < Iterations; pass++)
            {
                for (int i = 0; i < n - 1; i++)
                {
                    Vector3 d = P[i + 1] - P[i];
                    float dist = d.magnitude, rest = Rest[i];
                    if (dist <= rest || dist < 1e-6f) continue;  // ropes pull, never push
                    // With both ends loose each moves half the excess. With one end stuck, the
                    // loose end takes all of it. Rest 1.2, dist 1.5, both loose: each moves 0.15.
                    float wa = Stuck[i] ? 0 : 1, wb = Stuck[i + 1] ? 0 : 1;
                    if (wa + wb <= 0) continue;
                    Vector3 c = d * ((dist - rest) / dist / (wa + wb));
                    P[i]     += c * wa;
                    P[i + 1] -= c * wb;
                }
            }

            // Collision along each particle's path; particles that miss take their velocity
            // from the constrained positions.
            for (int i = 0; i < n; i++)
            {
                if (Stuck[i]) continue;
                Vector3 o = _old[i], p = P[i], hit, nrm;
                // Particles that did not move cast nothing. With no Collide set, nothing ever
                // sticks.
                if ((p - o).sqrMagnitude > 1e-8f && Collide != null && Collide(o, p, out hit, out nrm))
                {
                    // The pinned point sits 1 cm off the surface along the hit normal rather than
                    // on it.
                    P[i] = hit + nrm * .01f;
                    V[i] = Vector3.zero;
                    Stuck[i] = true;
                    if (i == 0)
                    {
                        HeadJustStuck = true;
                        HeadFrom = o; HeadHit = hit; HeadNormal = nrm;
                    }
                }
                else V[i] = (p - o) / dt;
            }

            // On the step the head attaches, Stuck[0] is already true, so that last leg is not
            // counted.
            if (!Stuck[0]) HeadTravel += Vector3.Distance(_old[0], P[0]);
        }

        /// <summary>
        /// Hand the leading edge off to its own stream and keep the rest.
        /// Stuck flags follow along. The cut particle ends up in both streams: it is the
        /// new stream's last particle and this stream's P[0].
        /// </summary>
        public WebStream SplitOldest(int count)
        {
            // This stream always keeps at least two particles, one segment.
            count = Mathf.Clamp(count, 1, P.Count - 2);
            var s = new WebStream { Spacing = Spacing, Drag = Drag, Iterations = Iterations,
                                    Collide = Collide, Age = Age, HeadTravel = HeadTravel };
            for (int i = 0; i <= count; i++)
            {
                s.P.Add(P[i]); s.V.Add(V[i]); s.Stuck.Add(Stuck[i]);
                // The new stream gets count + 1 particles and count segments. Removing count from
                // each list leaves Rest still one shorter than P here.
                if (i < count) s.Rest.Add(Rest[i]);
            }
            P.RemoveRange(0, count); V.RemoveRange(0, count);
            Stuck.RemoveRange(0, count); Rest.RemoveRange(0, count);
            return s;
        }

        public bool Settled
        {
            get
            {
                for (int i = 0; i < P.Count; i++)
                    if (!Stuck[i] && V[i].sqrMagnitude > .0025f) return false;
                return true;
            }
        }
    }
}
