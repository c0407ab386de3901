using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // LiveSplat — builds one splat's quad mesh from the SplatSim, using the
    // scene's light direction for shading.
    // ---------------------------------------------------------------------------
    public sealed class LiveSplat
    {
        private readonly GameObject _go;
        private readonly Transform _t;
        private readonly Mesh _mesh;
        private readonly SplatSim _sim;
        private Vector3 _light;   // web-local: points from splat toward the light
        private Vector3 _half;    // (light + view) normalised, for the spec term
        private Color _amb, _key;
        private float _floor;
        private readonly WebSplat3D _g = new WebSplat3D();

        private LiveSplat(GameObject go, SplatSim sim, Mesh mesh)
        {
            _go = go; _t = go.transform; _sim = sim; _mesh = mesh;
        }

        /// <summary>Spawn a splat at the given surface point and return its object.</summary>
        public static GameObject Place(Vector3 point, Vector3 normal, Transform parent,
            float radius, int skin, Material shadowMat, Material webMat,
            WebSkinStyle style)
        {
            var go = new GameObject("Web Splat");
            // The int overload excludes the upper bound, so seeds run 0..1048575.
            var seed = UnityEngine.Random.Range(0, 1 << 20);
            if (normal.sqrMagnitude < 0.0001f) normal = Vector3.up;
            // local frame, +z = into the surface; random roll around the normal
            var t = go.transform;
            // Lifted a millimetre off the surface so the splat does not depth-fight with it.
            t.position = point + normal * 0.001f;
            t.rotation = Quaternion.LookRotation(-normal)
                         * Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);

            // The cast works in the splat's local frame. The null check returns a miss once the
            // splat object has been destroyed.
            var cast = new LineCast((Vector3 a, Vector3 b, out Vector3 p, out Vector3 n) =>
            {
                p = n = Vector3.zero;
                if (t == null) return false;
                if (!WebSlinger.Cast.Solid(t.TransformPoint(a), t.TransformPoint(b), out var wp, out var wn)) return false;
                p = t.InverseTransformPoint(wp);
                n = t.InverseTransformDirection(wn).normalized;
                return true;
            });
            // Gravity is converted once, in the spawn orientation. Later rotation of the object
            // does not update it.
            var sim = new SplatSim(radius, seed, cast,
                t.InverseTransformDirection(Physics.gravity));

            var mesh = new Mesh();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterials = new[] { shadowMat, webMat };   // submesh 0 shadow, 1 strands
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;

            var ls = new LiveSplat(go, sim, mesh);
            // Scene light direction (world), mapped into the splat's local frame.
            var ambCol = new Color(0.5f, 0.5f, 0.52f);
            var keyCol = new Color(0.6f, 0.6f, 0.58f);
            var worldLight = (Vector3.up * 0.8f + normal * 0.6f).normalized;
            try { if (WebLight.On) WebLight.Probe(point + normal * 0.1f, out ambCol, out worldLight, out keyCol); }
            catch { /* defaults above */ }
            ls._amb = ambCol; ls._key = keyCol;
            ls._light = t.InverseTransformDirection(worldLight).normalized;
            // The view is taken along local -z, straight out of the surface, so this is the Blinn
            // half vector for a head-on view.
            ls._half = (ls._light + new Vector3(0, 0, -1)).normalized;
            // visibility floor comes from the skin's glow
            ls._floor = 0.04f + style.Glow * 0.6f;
            ls.Rebuild();
            // Reparented last with world pose kept, so the mesh already built in local space still
            // lines up with the surface.
            if (parent != null) t.SetParent(parent, true);
            return go;
        }

        private void Rebuild()
        {
            _sim.Write(_g);
            int nStrand = _g.V.Count, nShadow = _g.SV.Count;
            var vs = new Vector3[nStrand + nShadow];
            var uv = new Vector2[nStrand + nShadow];
            var cs = new Color[nStrand + nShadow];
            for (int i = 0; i < nStrand; i++)
            {
                vs[i] = _g.V[i];
                uv[i] = new Vector2(_g.U[i], _g.W[i]);
                var n = _g.N[i];
                // wrapped lambert fill from two lights, an analytic occlusion mask, plus
                // a tight specular term for the glossy look.
                float wrap = Mathf.Clamp01((Vector3.Dot(n, _light) + 0.35f) / 1.35f);
                float spec = Mathf.Pow(Mathf.Max(0f, Vector3.Dot(n, _half)), 22f) * 0.55f;
                var occl = _g.Occlusion(_g.H[i]);
                var col = (_amb * 0.8f + _key * (0.25f + 0.85f * wrap)) * occl + _key * spec;
                // keep colour, just cap the brightest channel under LDR-ish range;
                // a fully dark scene bottoms out at the per-skin glow floor
                float m = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
                // Scaling all channels by the same factor keeps the hue. Example: (1.32, 1.1,
                // 0.88) becomes (1.1, 0.917, 0.733).
                if (m > 1.1f) { col *= 1.1f / m; }
                col.r = Mathf.Max(col.r, _floor); col.g = Mathf.Max(col.g, _floor);
                col.b = Mathf.Max(col.b, _floor); col.a = 1f;
                cs[i] = col;
            }
            // shadow strips: dark, alpha from the sim
            for (int i = 0; i < nShadow; i++)
            {
                vs[nStrand + i] = _g.SV[i];
                uv[nStrand + i] = new Vector2(0.5f, 0.5f);
                cs[nStrand + i] = new Color(0f, 0f, 0f, _g.SA[i]);
            }
            var ti = new int[_g.ST.Count];
            // Shadow indices from the sim count from the first shadow vertex, and shadow vertices
            // sit after the strand vertices in the shared array, so each index is shifted by
            // nStrand.
            for (int i = 0; i < ti.Length; i++) ti[i] = _g.ST[i] + nStrand;
            // Clearing first keeps the old triangles from pointing past the end of a shorter
            // vertex array while the new one is assigned.
            _mesh.Clear();
            // Unity's default 16-bit index buffer can only address 65535 vertices, so the wider
            // format has to be set before the vertex arrays are assigned.
            if (nStrand + nShadow > 65000) _mesh.indexFormat = IndexFormat.UInt32;
            _mesh.vertices = vs; _mesh.uv = uv; _mesh.colors = cs;
            _mesh.subMeshCount = 2;
            _mesh.SetTriangles(ti, 0);
            _mesh.SetTriangles(_g.T.ToArray(), 1);
            _mesh.RecalculateBounds();
        }
    }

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
        private readonly Vector3[] _accumArr;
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
            P = new Vector3[N]; V = new Vector3[N]; _f = new Vector3[N]; _accumArr = new Vector3[N];
            PointMass = pointMass;
            int segs = N - 1;
            float sag = Catenary.BridgeSag(Span);
            float parabolicDrop = 8f * sag * sag / (3f * Mathf.Max(Span, 0.1f));
            // The rest lengths add up to the arc length of the sagging curve, using the parabolic
            // estimate L ≈ S + 8d²/(3S), so the band hangs slack at its sag before any load.
            Rest = (Span + parabolicDrop) / segs;
            float above = sag + Mathf.Clamp(Span * 0.03f, 0.1f, 0.8f)
                              * Mathf.Clamp(bounciness, 0.1f, 4f);
            float half = Span * 0.5f;
            // Extra length of a straight-sided V whose apex hangs `above` below the chord
            // midpoint, beyond the rest length. The 0.01 floor keeps K finite when the two are
            // almost equal.
            float stretched = Mathf.Max(2f * Mathf.Sqrt(half * half + above * above) - (Span + parabolicDrop), 0.01f);
            // Tension in a V held at both ends with a point load at the middle: T = W / (2 sin θ),
            // and with sin θ ≈ above / half this gives W·Span / (4·above).
            float perSegmentLoad = PersonWeight * Span / (4f * above);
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
            float mass = 0f;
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
                    if (pass == 0) mass += w; else _f[i] += force * (w / mass);
                }
            }
            // When no interior particle is within reach the sum stays zero, the second pass
            // deposits nothing, and the whole force goes to the hat split instead.
            if (mass <= 0f) AddForce(at, force);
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
            var accum = _accumArr;
            for (int s = 0; s < subs; s++)
            {
                // external forces, then segment tension
                for (int i = 1; i < N - 1; i++)
                    accum[i] = _f[i] + gravity * PointMass;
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
                    // Endpoints take no tension because they are pinned. accum[0] and accum[N-1]
                    // are never read.
                    if (i > 0) accum[i] += fi;
                    if (i + 1 < N - 1) accum[i + 1] -= fi;
                }
                // Linear drag factor per substep, floored at 0 so a large AirDamping × ds can't
                // reverse the velocity.
                float despin = Mathf.Clamp01(1f - AirDamping * ds);
                for (int i = 1; i < N - 1; i++)
                {
                    V[i] = (V[i] + accum[i] * (ds / PointMass)) * despin;
                    if (_loadT >= 0f)
                    {
                        float sigma = (i / (float)(N - 1) - _loadT) * Span;
                        float influence = Mathf.Exp(-(sigma * sigma) / (2f * _loadRadius * _loadRadius));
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

    // ---------------------------------------------------------------------------
    // Aim assist: a forgiving cone rather than a ray.
    // ---------------------------------------------------------------------------
    /// <summary>
    /// Auto-aim cone: wide up close, narrowing with distance down to a floor.
    /// </summary>
    public static class EnemyAimMath
    {
        /// <summary>Targets beyond this distance are ignored, m.</summary>
        public const float Range = 30f;
        /// <summary>Half-cone up to `NearDistance`.</summary>
        public const float NearDegrees = 30f;
        /// <summary>Smallest half-cone.</summary>
        public const float FarDegrees = 9f;
        public const float NearDistance = 4f;

        /// <summary>
        /// Half-cone at distance: `NearDegrees` up to `NearDistance`, then 120/d,
        /// floored at `FarDegrees`.
        /// </summary>
        public static float ConeDegrees(float dist)
        {
            // Continuous at 4 m, where 120/4 = 30. The 9° floor takes over beyond about 13.3 m.
            // Example: 8 m gives 15°.
            return dist <= NearDistance ? NearDegrees : Mathf.Max(FarDegrees, 120f / dist);
        }

        /// <summary>
        /// Score — smaller is better — or −1 if `p` isn't aimable.
        /// Score: off-axis angle as a fraction of the cone at that distance, plus a
        /// small distance term.
        /// </summary>
        public static float Score(Vector3 from, Vector3 dir, Vector3 p)
        {
            var to = p - from;
            float dist = to.magnitude;
            if (dist < 0.4f || dist > Range) return -1f; // on top of us / out of range
            float ang = Vector3.Angle(dir, to);
            float cone = ConeDegrees(dist);
            if (ang > cone) return -1f;                  // outside the cone
            // The angle term runs 0..1 and the distance term adds up to 0.3. Example: 6° off at 10
            // m gives 0.5 + 0.1 = 0.6.
            return ang / cone + (dist / Range) * 0.3f;
        }
    }

    // ---------------------------------------------------------------------------
    // BridgeGesture — both hands anchored and held together long enough summon a
    // new strand. A small accumulator with a brief break allowance.
    // ---------------------------------------------------------------------------
    public sealed class BridgeGesture
    {
        /// <summary>Seconds it takes the meter to fill when both anchors are held
        /// together.</summary>
        public float HoldSeconds = 1.5f;
        /// <summary>Largest hand distance that counts as together.</summary>
        public float TogetherDistance = 0.2f;
        /// <summary>Brief separation tolerated before the meter resets.</summary>
        public const float Grace = 0.2f;

        private float _held, _broken;
        private bool _fired;

        /// <summary>Fill level 0..1, for the meter.</summary>
        public float Progress { get; private set; }

        public bool Update(bool bothAnchored, float handDistance, float dt)
        {
            if (bothAnchored && handDistance <= TogetherDistance)
            {
                _broken = 0f;
                // Once fired, holding on does nothing more. A new bridge needs the hands to part
                // past Grace or an anchor to drop.
                if (_fired) return false;
                _held += dt;
            }
            else
            {
                _broken += dt;
                // Losing an anchor resets at once. A short separation keeps the held time but does
                // not add to it.
                if (!bothAnchored || _broken > Grace) { _held = 0f; _fired = false; }
            }
            // The 0.05 floor avoids dividing by zero when HoldSeconds is set to 0.
            Progress = Mathf.Clamp01(_held / Mathf.Max(HoldSeconds, 0.05f));
            if (!_fired && _held >= HoldSeconds) { _fired = true; return true; }
            return false;
        }

        public void Reset() { _held = 0f; _broken = 0f; _fired = false; Progress = 0f; }
    }

    // ---------------------------------------------------------------------------
    // ShotButton — one trigger, read on release:
    //   shoot         released before MenuHoldSeconds
    //   menu          held at least MenuHoldSeconds
    //   (cancelled)   a cancelled hold does nothing
    // ---------------------------------------------------------------------------
    public sealed class ShotButton
    {
        public enum Result { None, Shoot, OpenMenu }
        /// <summary>Hold past this → menu instead of a shot.</summary>
        public float MenuHoldSeconds = 0.45f;
        private float _down;
        private bool _pressed, _cancelled;

        public bool Holding => _pressed;
        public float HeldFor(float now) => _pressed ? now - _down : 0f;
        public float DownAt => _down;

        /// <summary>
        /// Cancel the current hold so its release neither shoots nor opens the menu.
        /// </summary>
        public void Cancel() { if (_pressed) _cancelled = true; }

        public Result Update(bool pressed, float now)
        {
            // A new press clears any earlier cancel, so Cancel only affects the hold that is in
            // progress.
            if (pressed && !_pressed) { _pressed = true; _cancelled = false; _down = now; return Result.None; }
            if (!pressed && _pressed)
            {
                _pressed = false;
                // A cancelled hold is swallowed whole — no shot, no menu.
                if (_cancelled) { _cancelled = false; return Result.None; }
                return now - _down >= MenuHoldSeconds ? Result.OpenMenu : Result.Shoot;
            }
            return Result.None;
        }
    }

    public sealed class DoubleTap
    {
        public float Window = 0.33f;
        private float _last = -10f;
        /// <summary>True on the second press inside the window. Resets so a
        /// third tap starts a fresh pair.</summary>
        public bool Press(float now)
        {
            bool hit = now - _last <= Window;
            // A hit clears the last tap, so taps at 1.0, 1.2 and 1.4 s give one hit on the second
            // tap, and the third starts a new pair. The -10 start value keeps the first press from
            // counting.
            _last = hit ? -10f : now;
            return hit;
        }
        public void Reset() { _last = -10f; }
    }
    // ---------------------------------------------------------------------------
    // Glide — hands spread at chest height while falling: vertical speed beyond a
    // cap trades for forward momentum, like a wingsuit. Pure: no timing, no Unity
    // scene, so it unit-tests.
    // ---------------------------------------------------------------------------
    public static class Glide
    {
        /// <returns>Is the glide held this frame: falling faster than 1.5 m/s, hands
        /// spread wide, and both hands within 0.4 m of chest height.</returns>
        public static bool Pose(Vector3 handL, Vector3 handR, Vector3 chest,
            float armSpan, float fallSpeed)
        {
            if (fallSpeed < 1.5f) return false;
            // Example: a 1.7 m arm span needs the hands 1.22 m apart, never less than 0.9 m.
            if (Vector3.Distance(handL, handR) < Mathf.Max(armSpan * 0.72f, 0.9f)) return false;
            if (Mathf.Abs(handL.y - chest.y) > 0.4f || Mathf.Abs(handR.y - chest.y) > 0.4f) return false;
            return true;
        }

        /// <summary>
        /// One fixed-step worth of glide. Fall speed above `maxFall` is traded toward
        /// it and `efficiency` of the traded speed goes forward along the look
        /// direction. The horizontal direction eases toward where the player is looking,
        /// with the horizontal speed capped at `maxSpeed`. The caller is expected to apply
        /// this only while <see cref="Pose"/> is true.
        /// </summary>
        public static Vector3 Step(Vector3 v, Vector3 lookForward, float dt,
            float maxFall = 3.5f, float efficiency = 0.6f, float maxSpeed = 30f)
        {
            var look = new Vector3(lookForward.x, 0f, lookForward.z);
            // Falls back to the current horizontal heading. With neither available, look is zero,
            // so traded speed only slows the fall and adds nothing forward.
            if (look.sqrMagnitude < 1e-4f) look = new Vector3(v.x, 0f, v.z);
            look = look.sqrMagnitude > 1e-4f ? look.normalized : Vector3.zero;

            float fall = -v.y;
            var horiz = new Vector3(v.x, 0f, v.z);
            if (fall > maxFall)
            {
                // Frame-rate-independent easing. At 60 fps k ≈ 0.095, so 10 m/s of excess fall
                // trades 0.95 m/s per frame and 0.57 m/s of that goes forward.
                float k = 1f - Mathf.Exp(-dt * 6f);   // converge, not snap
                float trade = (fall - maxFall) * k;
                v.y += trade;
                horiz += look * (trade * efficiency);
            }

            float hspeed = horiz.magnitude;
            if (hspeed > 0.1f && look.sqrMagnitude > 0.5f)
            {
                // The speed cap applies only here, when there is a heading to steer toward and the
                // horizontal speed exceeds 0.1 m/s.
                horiz = Vector3.Slerp(horiz / hspeed, look, 1f - Mathf.Exp(-dt * 1.5f))
                        * Mathf.Min(hspeed, maxSpeed);
            }
            return new Vector3(horiz.x, v.y, horiz.z);
        }
    }

    // ---------------------------------------------------------------------------
    // SwingTilt — a pendulum's attitude. During a swing the body's up vector
    // follows the rope rather than gravity: +y = chest→anchor direction.
    // Out of a swing up returns to world up through a damped spring.
    // ---------------------------------------------------------------------------
    public sealed class SwingTilt
    {
        private static readonly Vector3 Physics_g = new Vector3(0f, -9.81f, 0f);
        /// <summary>Largest tilt away from world up, degrees.</summary>
        public float MaxDegrees = 70f;
        /// <summary>Natural frequency of the follow spring.</summary>
        public float Frequency = 1.3f;   // Hz
        public float Damping   = 1.0f;
        /// <summary>Blend weight: moves toward 1 while swinging, 0 out. Separate
        /// rates up and down.</summary>
        public float Weight { get; private set; }
        private Vector3 _up = Vector3.up, _vel;

        public Vector3 Up => _up;
        /// <summary>Where the body wants to be: chest→anchor, blended 15 % toward
        /// the direction of the acceleration minus gravity.</summary>
        public static Vector3 TargetUp(Vector3 body, Vector3 pivot, Vector3 accel)
        {
            var toAnchor = (pivot - body).normalized;
            // Acceleration minus gravity is the felt force, which points along the rope during a
            // taut swing.
            var gAccel = accel - Physics_g;
            var gravUp = gAccel.sqrMagnitude > 1e-3f ? gAccel.normalized : toAnchor;
            var mix = toAnchor * 0.85f + gravUp * 0.15f;
            return mix.sqrMagnitude > 1e-6f ? mix.normalized : Vector3.up;
        }

        /// <summary>Advance and return the rotation to apply about the chest.</summary>
        public Quaternion Update(bool swinging, Vector3 targetUp, float dt)
        {
            if (dt <= 0f) return Rotation;
            // Full weight takes about 0.67 s to build and about 1.1 s to fade.
            Weight = Mathf.MoveTowards(Weight, swinging ? 1f : 0f, dt * (swinging ? 1.5f : 0.9f));
            var goal = swinging ? Limit(targetUp) : Vector3.up;
            // second-order follow, then the same angle cap
            float w = 2f * Mathf.PI * Frequency;
            // ω = 2π × 1.3 ≈ 8.2 rad/s. Damping 1 makes the spring critically damped.
            var acc = (goal - _up) * (w * w) - _vel * (2f * Damping * w);
            _vel += acc * dt;
            _up = (_up + _vel * dt).normalized;
            // A normalised vector is unit length unless its input was near zero, when Unity
            // returns zero. That collapse resets the spring.
            if (_up.sqrMagnitude < 0.5f) { _up = Vector3.up; _vel = Vector3.zero; }
            _up = Limit(_up);
            return Rotation;
        }

        /// <summary>Clamp `up` to within MaxDegrees of world up.</summary>
        private Vector3 Limit(Vector3 up)
        {
            float a = Vector3.Angle(Vector3.up, up);
            if (a <= MaxDegrees) return up;
            // Example: an up vector 90° away with a 70° limit is slerped 70/90 of the way from
            // world up, landing on 70°.
            return Vector3.Slerp(Vector3.up, up, MaxDegrees / a).normalized;
        }
        public Quaternion Rotation => Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(Vector3.up, _up), Weight);

        public void Reset() { _up = Vector3.up; _vel = Vector3.zero; Weight = 0f; }
    }

    // ---------------------------------------------------------------------------
    // Yank — a hand snapping toward its anchor, measured relative to the body.
    // ---------------------------------------------------------------------------
    public static class Yank
    {
        /// <param name="handVelRelBody">Hand velocity minus chest velocity (m/s).</param>
        /// <param name="handToAnchorDir">Unit vector hand → anchor point.</param>
        /// <param name="threshold">Minimum speed (m/s) along -handToAnchorDir to count as a yank.</param>
        public static bool Detect(Vector3 handVelRelBody, Vector3 handToAnchorDir, float threshold)
            => Vector3.Dot(handVelRelBody, -handToAnchorDir) >= threshold;
    }

    // ---------------------------------------------------------------------------
    // Slingshot — a held band stretched past its length pulls toward its anchor,
    // and the stored stretch converts into a launch velocity.
    // Pure math, unit-tested.
    // ---------------------------------------------------------------------------
    public static class Slingshot
    {
        /// <summary>Stretch below which the band counts as slack, m.</summary>
        public const float MinStretch = 0.8f;
        /// <summary>Stretch cap, m.</summary>
        public const float MaxStretch = 7f;
        /// <summary>Pull per metre of stretch.</summary>
        public const float BandPull = 1.6f;

        /// <summary>Velocity change this step pulling the hand toward the anchor
        /// once the hand is farther than `length` from it.</summary>
        public static Vector3 Band(Vector3 hand, Vector3 anchor, float length, float dt)
        {
            var toAnchor = anchor - hand;
            float dist = toAnchor.magnitude;
            float stretch = dist - length;
            if (stretch <= 0f || dist < 1e-4f) return Vector3.zero;
            // Example: 2 m of stretch over a 0.02 s step adds 0.064 m/s toward the anchor.
            return toAnchor / dist * (Mathf.Min(stretch, MaxStretch) * BandPull * dt);
        }

        /// <param name="anchorMid">Midpoint of the stored line, world.</param>
        /// <param name="stretch">Accumulated stretch, m.</param>
        /// <param name="power">Throw-strength multiplier (1 = default).</param>
        /// <returns>World-space launch velocity.</returns>
        public static Vector3 Launch(Vector3 chest, Vector3 anchorMid, float stretch, float power)
        {
            stretch = Mathf.Clamp(stretch, 0f, MaxStretch);
            var back = anchorMid - chest;
            // Chest and midpoint coinciding would leave no direction, so world forward is used.
            if (back.sqrMagnitude < 1e-4f) back = Vector3.forward;
            back.Normalize();
            // Example: stretch 4 at power 1 gives 34 m/s along the direction plus 8.6 m/s up.
            // Horizontal speed caps at 46 from about 6.2 m of stretch. With stretch clamped to 7,
            // the upward term tops out at 12.8 before power.
            float horiz = Mathf.Min(12f + stretch * 5.5f, 46f) * power;
            float up = Mathf.Min(3f + stretch * 1.4f, 13f) * power;
            return back * horiz + Vector3.up * up;
        }
    }

    // ---------------------------------------------------------------------------
    // LandingSlam — a fast descent into the ground produces a slam whose strength
    // grows with the landing speed and whose push fades with distance.
    // Pure — unit-tested.
    // ---------------------------------------------------------------------------
    public static class Landing
    {
        /// <summary>Below this descent (m/s) it's just landing — no slam.</summary>
        public const float MinSpeed = 11f;

        /// <returns>0 below MinSpeed, otherwise 0.25 rising to 1.</returns>
        public static float Strength(float downSpeed)
            => downSpeed < MinSpeed ? 0f : Mathf.Clamp01((downSpeed - MinSpeed) / 19f) * 0.75f + 0.25f;

        /// <summary>Reach of the slam, m.</summary>
        public static float Radius(float strength)
            => 2.5f + strength * 4.5f;

        /// <summary>Push at distance `d`, fading linearly to zero at the radius.</summary>
        public static float Push(float strength, float d)
            => strength * 9f * Mathf.Clamp01(1f - d / Radius(strength));
    }

    // ---------------------------------------------------------------------------
    // Per-leg spring model — PURE (no game deps, unit-testable). Each leg's
    // pitch, roll and knee angles follow state-dependent goals through damped
    // springs.
    // ---------------------------------------------------------------------------
    public sealed class LegSim
    {
        public enum State : byte { Off, Air, Swing, Fall, WallRun, Climb }
        public readonly float[] Pitch = new float[2],
                                Roll = new float[2],
                                Knee = new float[2];
        private readonly float[] _vp = new float[2],
                                 _vr = new float[2],
                                 _vk = new float[2];
        public float Weight;
        private float _phase;

        public void Step(State s, Vector3 v, Vector3 a, float dt, float time, float settle = 1f)
        {
            if (dt <= 0f) return;
            settle = Mathf.Clamp01(settle);
            bool inAir = s == State.Air || s == State.Swing || s == State.Fall;

            // In the air the legs show only as much as `settle` allows. Fading out takes 0.25 s
            // over the full range and fading in 0.2 s.
            float target = s == State.Off ? 0f : (inAir ? settle : 1f);
            Weight = Mathf.MoveTowards(Weight, target,
                dt / (target < Weight ? 0.25f : 0.2f));

            float horizSpeed = new Vector3(v.x, 0f, v.z).magnitude;
            // The stride phase advances only while wall-running, at 6..16 radians per second.
            if (s == State.WallRun) _phase += dt * Mathf.Clamp(horizSpeed * 1.3f, 6f, 16f);

            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1f : 1f;
                float goalP, goalR, goalK;
                switch (s)
                {
                    case State.WallRun:
                    {
                        // Legs run half a cycle apart, and knee bend leads pitch by 1.3 rad,
                        // bending only on the positive half.
                        float ph = _phase + i * Mathf.PI;
                        goalP = Mathf.Sin(ph) * 42f;
                        goalK = 25f + 55f * Mathf.Max(0f, Mathf.Sin(ph + 1.3f));
                        goalR = 4f;
                        break;
                    }
                    case State.Climb:
                        goalP = 6f + i * 5f;
                        goalK = 22f + i * 14f;
                        goalR = 7f;
                        break;
                    default:
                        goalP = Mathf.Clamp(-v.z * 2.2f, -50f, 30f) + Mathf.Clamp(v.y * 3f, -10f, 35f);
                        goalK = 16f + i * 14f + Mathf.Clamp(v.y * 4.5f, 0f, 50f);
                        goalR = 5f + Mathf.Clamp(v.x * 1.6f * -side, -10f, 22f);
                        goalP *= settle;
                        goalR = Mathf.Lerp(4f, goalR, settle);
                        goalK = Mathf.Lerp(12f + i * 6f, goalK, settle);
                        if (s == State.Fall)
                        {
                            // Flailing starts past a 5 m/s fall and reaches its 26 maximum near
                            // 16.8 m/s. Each leg uses different frequencies so the two don't move
                            // in step.
                            float flail = Mathf.Clamp((-v.y - 5f) * 2.2f, 0f, 26f);
                            goalP += Mathf.Sin(time * (7.3f + i * 1.9f) + i * 2.1f) * flail;
                            goalK += (1f + Mathf.Sin(time * (5.1f + i * 2.3f) + i)) * flail * 0.6f;
                            goalR += 6f + Mathf.Sin(time * (4.4f + i) + i * 3f) * flail * 0.3f;
                        }
                        break;
                }

                const float w = 2f * Mathf.PI * 1.35f;
                // The damping ratio is critical for unsettled air poses and 0.3 once settled or
                // grounded, so settled legs overshoot and wobble.
                float inertial = inAir ? Mathf.Lerp(1f, 0.3f, settle) : 0.3f;
                Spring(ref Pitch[i], ref _vp[i], goalP, w, inertial, -a.z * 70f * (s == State.WallRun ? 0.3f : (inAir ? settle : 1f)), dt);
                Spring(ref Roll[i], ref _vr[i], goalR, w, inertial + 0.05f, a.x * 40f * side * (s == State.WallRun ? 0.3f : (inAir ? settle : 1f)), dt);
                Spring(ref Knee[i], ref _vk[i], goalK, w * 1.2f, inertial + 0.1f, Mathf.Abs(a.y) * 25f * (s == State.WallRun ? 0.3f : (inAir ? settle : 1f)), dt);

                // Only the angles are clamped, so velocity built up against a clamp remains.
                Pitch[i] = Mathf.Clamp(Pitch[i], -60f, 85f);
                Roll[i] = Mathf.Clamp(Roll[i], -12f, 40f);
                Knee[i] = Mathf.Clamp(Knee[i], 0f, 120f);
            }
        }

        private static void Spring(ref float x, ref float vel,
            float goal, float w, float zeta, float push, float dt)
        {
            // Velocity is updated before position, which is semi-implicit Euler. `push` lets body
            // acceleration kick the leg away from its goal.
            float acc = (goal - x) * w * w - vel * 2f * zeta * w + push;
            vel += acc * dt;
            x += vel * dt;
            if (float.IsNaN(x)) { x = goal; vel = 0f; }
        }

        public void Reset()
        {
            for (int i = 0; i < 2; i++) Pitch[i] = Roll[i] = Knee[i] =
                _vp[i] = _vr[i] = _vk[i] = 0f;
            Weight = 0f;
        }
    }

    public struct LegAngles
    {
        public float LP, LR, LK, RP, RR, RK, W;
        public static LegAngles From(LegSim s) => new LegAngles
        {
            LP = s.Pitch[0], LR = s.Roll[0], LK = s.Knee[0],
            RP = s.Pitch[1], RR = s.Roll[1], RK = s.Knee[1], W = s.Weight
        };
        /// <summary>
        /// Mathf.Lerp clamps k to 0..1, so this never extrapolates past either snapshot.
        /// </summary>
        public static LegAngles Lerp(LegAngles a, LegAngles b, float k) => new LegAngles
        {
            LP = Mathf.Lerp(a.LP, b.LP, k), LR = Mathf.Lerp(a.LR, b.LR, k),
            LK = Mathf.Lerp(a.LK, b.LK, k), RP = Mathf.Lerp(a.RP, b.RP, k),
            RR = Mathf.Lerp(a.RR, b.RR, k), RK = Mathf.Lerp(a.RK, b.RK, k),
            W = Mathf.Lerp(a.W, b.W, k)
        };
    }
}
