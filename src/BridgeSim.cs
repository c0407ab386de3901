using UnityEngine;

namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // Pure simulation (no Unity scene objects) that can be unit-tested headless.
    // ---------------------------------------------------------------------------
    /// <summary>
    /// One spider-silk strand: a 3D catenary between two world points, simulated
    /// by mass-spring integration with a little air drag. No Unity scene — testable headless.
    /// </summary>
    public sealed class BridgeSim
    {
        public readonly int N;
        public readonly Vector3[] P;           // particle positions (world)
        public readonly Vector3[] V;           // particle velocities
        private readonly Vector3[] _f;         // external forces on the particles
        private readonly Vector3[] _accum;
        public readonly Vector3 A, B;          // the two fixed endpoints (anchor world points)
        public readonly float Span;            // A→B distance
        public readonly float Rest;            // rest segment length (catenary with real sag)
        public readonly float K;               // segment stiffness from the standard load
        public readonly float C;               // per-segment linear rate of force vs dv
        public readonly float PointMass;
        public const float PersonWeight = 80f * 9.81f; // an 80 kg person's weight, N
        public float MaxSubstepDt;
        /// <summary>Air drag rate applied to the particle velocities, per second.</summary>
        public float AirDamping = 0.35f;
        private float _loadT = -1f, _loadRadius = 1f, _loadRate;
        private Vector3 _loadVel;

        public BridgeSim(Vector3 a, Vector3 b, float pointMass = 2.5f, float dampingRatio = 0.22f, float bounciness = 1f)
        {
            A = a; B = b;
            Span = Vector3.Distance(a, b);
            // About one particle every 0.5 m, clamped to 5..81. Example: a 10 m span gives 21.
            N = Mathf.Clamp(Mathf.CeilToInt(Span / 0.5f) + 1, 5, 81);
            P = new Vector3[N]; V = new Vector3[N]; _f = new Vector3[N]; _accum = new Vector3[N];
            PointMass = pointMass;
            int segs = N - 1;
            float sag = Catenary.BridgeSag(Span);
            float extraLength = 8f * sag * sag / (3f * Mathf.Max(Span, 0.1f));
            // The rest lengths add up to the arc length of the sagging curve, using the parabolic
            // estimate L ≈ S + 8d²/(3S), so the band hangs slack at its sag before any load.
            Rest = (Span + extraLength) / segs;
            float loadedSag = sag + Mathf.Clamp(Span * 0.03f, 0.1f, 0.8f)
                              * Mathf.Clamp(bounciness, 0.1f, 4f);
            float half = Span * 0.5f;
            // Extra length of a straight-sided V whose apex hangs `loadedSag` below the chord
            // midpoint, beyond the rest length. The 0.01 floor keeps K finite when the two are
            // almost equal.
            float stretched = Mathf.Max(2f * Mathf.Sqrt(half * half + loadedSag * loadedSag) - (Span + extraLength), 0.01f);
            // Tension in a V held at both ends with a point load at the middle: T = W / (2 sin θ),
            // and with sin θ ≈ loadedSag / half this gives W·Span / (4·loadedSag).
            float perSegmentLoad = PersonWeight * Span / (4f * loadedSag);
            // Springs in series: the whole chain stretches by segs times one segment, so
            // per-segment stiffness is segs × load / total stretch, which makes the standard load
            // stretch the chain by exactly `stretched`.
            K = segs * perSegmentLoad / stretched;
            // Critical damping is 2√(K·m); dampingRatio is the fraction of it, so 0.22 leaves a
            // visibly bouncy band.
            C = 2f * dampingRatio * Mathf.Sqrt(K * pointMass);
            // Forward Euler on a spring stays stable only for dt·ω well below 2; 0.5/ω keeps each
            // substep far inside that.
            MaxSubstepDt = 0.5f / Mathf.Sqrt(K / pointMass); // forward-Euler stability cap
            // Replaces the field's default. Example: a 10 m span gets 0.75 per second.
            AirDamping = 0.45f + Span * 0.03f;
            for (int i = 0; i < N; i++) P[i] = Catenary.At(a, b, sag, (float)i / segs);
        }

        /// <summary>
        /// Add force at the closest point on the band to `at` by splitting it
        /// between the two neighbouring particles using a hat weight.
        /// </summary>
        public void AddForce(Vector3 at, Vector3 force)
        {
            float t = ClosestT(at, out _, out _) * (N - 1);
            int i = Mathf.Clamp((int)t, 0, N - 2);
            float w = t - i;
            // Hat split example: t = 3.25 gives 75 % to particle 3 and 25 % to particle 4. A share
            // landing on an endpoint is ignored by Step.
            _f[i] += force * (1f - w);
            _f[i + 1] += force * w;
        }

        /// <summary>
        /// Gaussian load spread over `radius` metres around the closest point,
        /// normalised so the interior particles share the whole force.
        /// </summary>
        public void AddForceSpread(Vector3 at, Vector3 force, float radius)
        {
            float t = ClosestT(at, out _, out _);
            // Pass 1: total weight. Pass 2: deposit normalised shares.
            float total = 0f;
            // The first pass only sums the weights and the second divides by that sum, so the
            // deposited shares add up to exactly `force`. Weights under 0.01 (beyond about 3
            // radii) are skipped in both passes alike.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 1; i < N - 1; i++)
                {
                    float s = ((float)i / (N - 1) - t) * Span;
                    float w = Mathf.Exp(-(s * s) / (2f * radius * radius));
                    if (w < 0.01f) continue;
                    if (pass == 0) total += w; else _f[i] += force * (w / total);
                }
            }
            // When no interior particle is within reach the sum stays zero, the second pass
            // deposits nothing, and the whole force goes to the hat split instead.
            if (total <= 0f) AddForce(at, force);
        }

        /// <summary>
        /// Load for the next step: particles near the grab point are pulled toward
        /// `velocity` at `rate`, weighted by a Gaussian of `radius` metres.
        /// </summary>
        public void SetLoad(Vector3 at, Vector3 velocity, float rate, float radius)
        {
            _loadT = ClosestT(at, out _, out _);
            _loadVel = velocity; _loadRate = rate; _loadRadius = radius;
        }

        /// <summary>
        /// Deposit an instantaneous momentum kick at the closest particle and its
        /// neighbours.
        /// </summary>
        public void AddImpulse(Vector3 at, Vector3 impulse)
        {
            float t = ClosestT(at, out _, out _);
            // Clamped to the interior because the pinned endpoints can't move. The 60/20/20 split
            // drops a neighbour share when that neighbour is an endpoint, so less than the full
            // impulse is deposited there.
            int i = Mathf.Clamp((int)(t * (N - 1)), 1, N - 2);
            V[i] += impulse / PointMass * 0.6f;
            if (i - 1 > 0) V[i - 1] += impulse / PointMass * 0.2f;
            if (i + 1 < N - 1) V[i + 1] += impulse / PointMass * 0.2f;
        }

        /// <summary>
        /// Integrate with forward Euler, sub-stepping so the stiff mass-spring
        /// stays stable. Applies gravity, accumulated load, and air drag.
        /// Endpoints are always pinned at A and B.
        /// </summary>
        public void Step(float dt, Vector3 gravity)
        {
            if (dt <= 0f) return;
            // The substep count is capped at 64, so a dt longer than 64 × MaxSubstepDt steps past
            // the stability limit. Example: dt 0.02 with a cap of 0.004 gives 5 substeps of 0.004.
            int subs = Mathf.Clamp(Mathf.CeilToInt(dt / MaxSubstepDt), 1, 64);
            float ds = dt / subs;
            for (int s = 0; s < subs; s++)
            {
                // external forces, then segment tension
                for (int i = 1; i < N - 1; i++)
                    _accum[i] = _f[i] + gravity * PointMass;
                for (int i = 0; i < N - 1; i++)
                {
                    Vector3 d = P[i + 1] - P[i];
                    float len = d.magnitude;
                    // Segments act like a rope, not a rod: they pull only when longer than Rest
                    // and never push, and a near-zero length is skipped to avoid dividing by it.
                    if (len <= Rest || len < 1e-6f) continue;
                    Vector3 u = d / len;
                    float stretchVel = Vector3.Dot(V[i + 1] - V[i], u);
                    float mag = K * (len - Rest) + C * stretchVel;
                    // The damping term alone could turn the force into a push while the segment is
                    // shortening, so the total is floored at zero.
                    if (mag < 0f) mag = 0f; // no push on slack
                    Vector3 fi = u * mag;
                    // Endpoints take no tension because they are pinned. _accum[0] and _accum[N-1]
                    // are never read.
                    if (i > 0) _accum[i] += fi;
                    if (i + 1 < N - 1) _accum[i + 1] -= fi;
                }
                // Linear drag factor per substep, floored at 0 so a large AirDamping × ds can't
                // reverse the velocity.
                float drag = Mathf.Clamp01(1f - AirDamping * ds);
                for (int i = 1; i < N - 1; i++)
                {
                    V[i] = (V[i] + _accum[i] * (ds / PointMass)) * drag;
                    if (_loadT >= 0f)
                    {
                        float offset = (i / (float)(N - 1) - _loadT) * Span;
                        float influence = Mathf.Exp(-(offset * offset) / (2f * _loadRadius * _loadRadius));
                        if (influence > 0.01f)
                            V[i] += (_loadVel - V[i]) * Mathf.Min(1f, _loadRate * influence * ds);
                    }
                    P[i] += V[i] * ds;
                }
                // Re-pinned every substep so the interior integration never sees the endpoints
                // drift.
                P[0] = A; P[N - 1] = B;
                V[0] = V[N - 1] = Vector3.zero;
            }
            // Forces and the load apply to a single Step only. Callers must deposit them again
            // every frame.
            for (int i = 0; i < N; i++) _f[i] = Vector3.zero;
            _loadT = -1f;
            // A blown-up state falls back to the rest shape instead of spreading non-finite
            // values.
            for (int i = 0; i < N; i++)
                if (float.IsNaN(P[i].x) || float.IsInfinity(P[i].x)
                    || float.IsNaN(P[i].y) || float.IsNaN(P[i].z)) { Reset(); return; }
        }

        /// <summary>Re-seat the band at rest (drop loads, lose velocity).</summary>
        public void Reset()
        {
            float sag = Catenary.BridgeSag(Span);
            for (int i = 0; i < N; i++) { P[i] = Catenary.At(A, B, sag, (float)i / (N - 1)); V[i] = Vector3.zero; }
        }

        /// <summary>Point at normalised position t along the band.</summary>
        public Vector3 At(float t)
        {
            float p = Mathf.Clamp01(t) * (N - 1);
            int i = Mathf.Clamp((int)p, 0, N - 2);
            return Vector3.Lerp(P[i], P[i + 1], p - i);
        }

        /// <summary>Normalised position along the band, nearest to point `p`.
        /// `sideways` is the horizontal part of the offset perpendicular to A→B.</summary>
        public float ClosestT(Vector3 p, out Vector3 onBand, out float sideways)
        {
            Vector3 seg = B - A;
            // t is the projection onto the straight A→B chord, not the sagged curve. A point past
            // either end clamps to 0 or 1.
            float t = Mathf.Clamp01(Vector3.Dot(p - A, seg) / Mathf.Max(seg.sqrMagnitude, 1e-6f));
            onBand = At(t);
            Vector3 off = p - onBand;
            Vector3 along = seg.normalized;
            var perp = off - along * Vector3.Dot(off, along);
            sideways = new Vector3(perp.x, 0f, perp.z).magnitude;
            return t;
        }

        /// <summary>An upward pluck with a half-sine profile along the band.</summary>
        public void Pluck(float speed)
        {
            for (int i = 1; i < N - 1; i++)
            {
                float u = (float)i / (N - 1);
                V[i] += Vector3.up * (speed * Mathf.Sin(u * Mathf.PI));
            }
        }

        /// <summary>
        /// Positive when the middle hangs below the straight line between the anchors.
        /// </summary>
        public float MidSagBelowLine => Vector3.Lerp(A, B, 0.5f).y - At(0.5f).y;
    }
}
