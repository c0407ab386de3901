/*
 * Keeps a capped list of web bridges, each a BridgeSim span drawn as threads and backed by
 * kinematic box colliders the player can stand on. Create builds the objects, derives crosspiece
 * skew and anchor fans from a seeded random, snaps the colliders onto the sim and evicts the
 * oldest bridge past Max. FixedUpdate, only while bouncy bridges are on, detects the player's feet
 * on each span with hysteresis, loads and steps the sim, then moves the colliders toward it at
 * capped speeds. Update redraws every thread from the sim each frame, all through the one shared
 * _buf.
 */
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// Web bridges strung between two points.
    ///
    /// Four tapered cables with crossing threads, a pair of thin diagonal straps in between,
    /// and a fan of anchor threads at each end.
    /// </summary>
    public static class WebBridges
    {
        /// <summary>
        /// Used for the cable spread, the collider width and the splat size at each end.
        /// </summary>
        private const float HalfWidth = 0.30f;    // 60cm across, minus the cables.
        /// <summary>
        /// Crosspiece count is ceil(span / 0.26), clamped to 3..360; a 10 m span gives 39
        /// crosspieces and 40 skew entries.
        /// </summary>
        private const float CrossSpacing = 0.26f;
        /// <summary>
        /// Colliders are pushed down by half this thickness so their top face lies on the sim
        /// curve.
        /// </summary>
        private const float BoxThick = 0.22f;
        // The four main cables. The outer pair is what a bridge is really built from.
        private static readonly float[] CableU = { -1f, -0.38f, 0.38f, 1f };

        /// <summary>
        /// Per-bridge state shared by Create, FixedUpdate, PlaceColliders and Draw.
        /// </summary>
        public sealed class Bridge
        {
            public GameObject Root;
            /// <summary>
            /// 255 marks a locally made bridge, which gets its Id from _nextId; RemoveOwner matches
            /// on this value.
            /// </summary>
            public byte Owner;
            public ushort Id;
            public Vector3 A, B;
            public BridgeSim Sim;
            public Vector3 Side;                  // unit across the deck.
            public WebLineView[] Cables;          // four tapered cables.
            public LineRenderer Cross, Diag, FanA, FanB;
            public Vector3[] FanPtsA, FanPtsB;    // anchor points, rest position each end.
            /// <summary>
            /// Offsets in metres; Draw divides them by the span to turn them into a shift in t.
            /// </summary>
            public float[] CrossSkew;             // where each crosspiece actually lands.
            public float Floor;
            public WebLit LitCross = new WebLit(), LitDiag = new WebLit(), LitFanA = new WebLit(), LitFanB = new WebLit();
            public Rigidbody[] Segs;              // kinematic colliders so people can walk on it.
            /// <summary>
            /// Holds segs+1 values, so collider i spans SegT[i] to SegT[i+1].
            /// </summary>
            public float[] SegT;
            public bool PlayerOn;                 // hysteresis: stick on when near, stays on to the lip.
            public float OnFor, OffFor;
            /// <summary>
            /// Starts at -10 so the first landing always clears the 0.6 s cooldown.
            /// </summary>
            public float LastLand = -10f;
            public Vector3[] SegPos;              // previous collider centres, for velocity.
            /// <summary>
            /// Integer 0..999 built from Id and Owner, so the same pair always gives the same
            /// wobble, skew and fan layout.
            /// </summary>
            public float Seed;
        }

        static readonly List<Bridge> _all = new List<Bridge>();
        static ushort _nextId = 1;
        public static int Count => _all.Count;
        /// <summary>
        /// Create drops index 0, the oldest bridge, while the count is above this.
        /// </summary>
        public const int Max = 12;
        public const float MinSpan = 1.2f, MaxSpan = 90f;

        /// <summary>
        /// Returns null and builds nothing when the span is outside MinSpan..MaxSpan; skin -1 means
        /// the local skin.
        /// </summary>
        public static Bridge Create(Vector3 a, Vector3 b, int layer, byte owner = 255, ushort id = 0, int skin = -1)
        {
            float d = Vector3.Distance(a, b);
            if (d < MinSpan || d > MaxSpan) return null;
            if (owner == 255) { id = _nextId; _nextId++; }

            // Example: id 3, owner 255 gives (23757 + 255) % 1000 = 12.
            var br = new Bridge { Owner = owner, Id = id, A = a, B = b, Seed = (id * 7919 + owner) % 1000 };
            br.Root = new GameObject("Web Bridge");
            br.Sim = new BridgeSim(a, b, 2.5f, 0.22f, Prefs.Bounce.Value);

            // Safe to divide because d is at least MinSpan here.
            Vector3 dir = (b - a) / d;
            Vector3 sideRef = Vector3.Cross(dir, Vector3.up);
            // A nearly vertical span makes the cross with up vanish, so forward is used instead.
            if (sideRef.sqrMagnitude < 1e-3f) sideRef = Vector3.Cross(dir, Vector3.forward);
            br.Side = sideRef.normalized;

            int sk = skin < 0 ? WebLook.LocalSkin : skin;
            LineRenderer Thread(string name, float w)
            {
                var l = WebLook.NewLine(name, Prefs.LineWidth * w, true, sk);
                l.transform.SetParent(br.Root.transform, false);
                return l;
            }
            br.Floor = 0.04f + WebSkins.Get(sk).Glow * 0.6f;

            // Four big cables, tapered, on a catenary sag.
            br.Cables = new WebLineView[CableU.Length];
            for (int i = 0; i < br.Cables.Length; i++)
            {
                // Only the u = ±1 cables count as outer and get the thicker 1.15 width.
                bool outer = Mathf.Abs(CableU[i]) > 0.9f;
                br.Cables[i] = new WebLineView(Prefs.LineWidth * (outer ? 1.15f : 0.85f), sk);
                br.Cables[i].SetParent(br.Root.transform);
            }
            // Crossing threads do not line up across the gap: each one wobbles a few cm.
            br.Cross = Thread("Bridge Cross Threads", 0.42f);
            br.Diag = Thread("Bridge Diagonal Threads", 0.30f);
            br.FanA = Thread("Bridge Anchor Threads", 0.5f);
            br.FanB = Thread("Bridge Anchor Threads", 0.5f);
            // Seed 12 gives Random(1579); the skew and both fans draw from it in that order, so
            // the layout repeats for the same seed.
            var rnd = new System.Random((int)(br.Seed * 131) + 7);
            int crossMax = Mathf.Clamp(Mathf.CeilToInt(d / CrossSpacing), 3, 360);
            br.CrossSkew = new float[crossMax + 1];
            // Each crosspiece end is shifted uniformly within ±0.09 m along the span.
            for (int i = 0; i <= crossMax; i++) br.CrossSkew[i] = ((float)(rnd.NextDouble() * 2 - 1)) * 0.09f;
            br.FanPtsA = Fan(a, dir, br.Side, rnd);
            br.FanPtsB = Fan(b, -dir, br.Side, rnd);
            WebLook.PlaceSplat(a, -dir, br.Root.transform, HalfWidth, skin);
            WebLook.PlaceSplat(b, dir, br.Root.transform, HalfWidth, skin);

            // About one collider per metre, clamped to 2..80; a 10 m span gives 10 segments with
            // SegT 0, 0.1, … 1.
            int segs = Mathf.Clamp(Mathf.CeilToInt(d / 1.0f), 2, 80);
            br.Segs = new Rigidbody[segs];
            br.SegT = new float[segs + 1];
            for (int i = 0; i <= segs; i++) br.SegT[i] = i / (float)segs;
            for (int i = 0; i < segs; i++)
            {
                GameObject s = new GameObject("Bridge Collider") { layer = layer };
                s.transform.SetParent(br.Root.transform, false);
                var col = s.AddComponent<BoxCollider>();
                // Narrower toward the ends, full width in the middle.
                float mid = Mathf.Max(Mathf.Sin((br.SegT[i] + br.SegT[i + 1]) * 0.5f * Mathf.PI), 0.35f);
                // Width is sin of the segment's middle t, floored at 0.35: the end segment of a 10
                // m span gets max(0.21, 0.25) = 0.25 m, the middle about 0.59 m; the extra 0.08 m
                // of length makes neighbours overlap at the joints.
                col.size = new Vector3(Mathf.Max(mid * HalfWidth * 2f, 0.25f), BoxThick, d / segs + 0.08f);
                var rb = s.AddComponent<Rigidbody>();
                // Kinematic, so only PlaceColliders moves them and physics never pushes them.
                rb.isKinematic = true;
                rb.useGravity = false;
                br.Segs[i] = rb;
            }
            br.SegPos = new Vector3[segs];
            // Teleport snaps each box onto the sim and seeds SegPos for the capped movement later.
            PlaceColliders(br, true);
            Draw(br);

            // Create-time pluck, only when bridges bounce.
            if (Prefs.BouncyBridges.Value) br.Sim.Pluck(1.2f);

            _all.Add(br);
            while (_all.Count > Max) Remove(0);
            WebAudio.Bridge((a + b) * 0.5f);
            Stats.Bridges++;
            return br;
        }

        public static void FixedUpdate(float dt)
        {
            if (_all.Count == 0) return;
            bool bounce = Prefs.BouncyBridges.Value;
            // Cache the feet Rigidbody + capsule radius once per fixed step instead of per bridge.
            PhysicsRig rig = PlayerBody.Rig;
            UnityEngine.Rigidbody feetRb = rig != null ? rig.rbFeet : null;
            float feetRadius = 0.15f;
            // Falls back to 0.15 when the rig is missing, the read throws, or the radius is tiny.
            try { if (rig != null && rig.footballRadius > 0.02f) feetRadius = rig.footballRadius; } catch { }
            Vector3 grav = Physics.gravity;
            for (int bi = _all.Count - 1; bi >= 0; bi--)
            {
                Bridge br = _all[bi];
                // Bridges whose Root was destroyed are dropped; the backward loop keeps RemoveAt
                // from skipping entries.
                if (br.Root == null) { _all.RemoveAt(bi); continue; }
                try
                {
                    // With bouncing off the sim is not stepped and the colliders stay where they
                    // were last placed.
                    if (!bounce) continue;
                    bool on = false, near = false;
                    Vector3 feet = Vector3.zero;
                    if (feetRb != null)
                    {
                        feet = feetRb.position;
                        float t = br.Sim.ClosestT(feet, out Vector3 onCurve, out float dist);
                        // Height of the bottom of the feet sphere above the curve point nearest
                        // the feet.
                        float dy = feet.y - feetRadius - onCurve.y;
                        // The last 2% of the span at each end is excluded, and the feet must be
                        // within 0.6 m of the curve.
                        bool atSpan = t > 0.02f && t < 0.98f && dist < 0.6f;
                        on = atSpan && dy > -0.20f && dy < 0.25f;
                        // Near is a wider band than on (-0.40..0.60 against -0.20..0.25) and
                        // serves as the stay-on zone.
                        near = atSpan && dy > -0.40f && dy < 0.60f;
                    }
                    bool was = br.PlayerOn;
                    if (on) { br.OnFor += dt; br.OffFor = 0f; }
                    else if (!near || br.OffFor > 0f) { br.OffFor += dt; br.OnFor = 0f; }
                    // Once standing, the player stays on while near and off for under 0.20 s;
                    // getting on needs the tighter on band.
                    bool stand = br.PlayerOn ? (near && br.OffFor < 0.20f) : on;
                    if (stand)
                    {
                        Vector3 bodyVel = PlayerBody.Velocity;
                        // Point load spread to the neighbours so the span actually sags toward it.
                        br.Sim.AddForceSpread(feet, grav * PlayerBody.Mass, 0.6f);
                        // Landing pop: only on first contact and only if the fall was real.
                        if (!was && bodyVel.y < -2.5f && Time.time - br.LastLand > 0.6f)
                        {
                            // bodyVel.y is negative here, so this pushes down: -10 m/s at 80 kg
                            // gives 28 downward; the fall speed is capped at 25.
                            br.Sim.AddImpulse(feet, Vector3.up * (Mathf.Max(bodyVel.y, -25f) * PlayerBody.Mass * 0.035f));
                            br.LastLand = Time.time;
                        }
                        br.Sim.SetLoad(feet, new Vector3(0f, bodyVel.y, 0f), 7f, 0.7f);
                    }
                    br.PlayerOn = stand;
                    // Gentle constant sway.
                    float rock = Mathf.Sin(Time.time * 0.9f + br.Seed) * 0.6f;
                    // Sideways push at mid-span, scaled by span so longer bridges sway with more
                    // force.
                    br.Sim.AddForce(br.Sim.At(0.5f), br.Side * (rock * br.Sim.Span * 0.4f));
                    br.Sim.Step(dt, grav);
                    // Colliders follow only after the step so they match the new sim shape.
                    PlaceColliders(br, false, dt);
                }
                catch (Exception e)
                {
                    // Only the first three failures are logged across all bridges.
                    if (_bridgeErrors++ < 3) Core.Log.Warning($"Bridge: {e.Message}");
                }
            }
        }

        // Drawn every frame, off the physics tick.
        public static void Update()
        {
            // Runs whether or not bouncing is on, so the drawing always matches the sim.
            for (int bi = 0; bi < _all.Count; bi++)
            {
                Bridge br = _all[bi];
                if (br.Root == null) continue;
                Draw(br);
            }
        }

        // Platform follows the sim at a capped speed.
        static int _bridgeErrors;
        static void PlaceColliders(Bridge br, bool teleport, float dt = 0f)
        {
            // Bounce is clamped to 0.2..3, so rising is capped at 1.46..5.1 m/s against 8 m/s for
            // falling.
            float maxUp = 1.2f + 1.3f * Mathf.Clamp(Prefs.Bounce.Value, 0.2f, 3f);
            float maxDown = 8f;
            for (int i = 0; i < br.Segs.Length; i++)
            {
                var rb = br.Segs[i];
                if (rb == null) continue;  // host may strip on map change/server transition
                Vector3 p = br.Sim.At(br.SegT[i]);
                Vector3 q = br.Sim.At(br.SegT[i + 1]);
                Vector3 seg = q - p;
                if (seg.sqrMagnitude < 1e-6f) continue;
                // Of the two normals ±cross(seg, Side), picks the one with non-negative y, so the
                // box's up points upward.
                Quaternion rot = Quaternion.LookRotation(seg, (Vector3.Cross(seg, br.Side) * -1).y < 0 ? Vector3.Cross(seg, br.Side) : -Vector3.Cross(seg, br.Side));
                Vector3 target = (p + q) * 0.5f - rot * Vector3.up * (BoxThick * 0.5f);
                // Snap when asked, or when no dt is given as in Create.
                if (teleport || br.SegPos == null || dt <= 0f)
                {
                    if (br.SegPos != null) br.SegPos[i] = target;
                    rb.transform.SetPositionAndRotation(target, rot);
                    continue;
                }
                Vector3 prev = br.SegPos[i];
                Vector3 diff = target - prev;
                // At dt 0.02 and bounce 1, a box rises at most 0.05 m and drops at most 0.16 m per
                // step; horizontal moves are capped at 3 m/s.
                float vy = Mathf.Clamp(diff.y, -maxDown * dt, maxUp * dt);
                Vector3 flat = Vector3.ClampMagnitude(new Vector3(diff.x, 0f, diff.z), 3f * dt);
                prev += new Vector3(flat.x, vy, flat.z);
                br.SegPos[i] = prev;
                // SegPos, not the body's position, is the start point for the next step's capped
                // move.
                rb.MovePosition(prev);
                // At a 50 Hz step the box turns 24% of the remaining angle toward the target each
                // tick.
                rb.MoveRotation(Quaternion.Slerp(rb.rotation, rot, Mathf.Min(1f, 12f * dt)));
            }
        }

        // Seven ragged anchor points over a 2.6 rad arc, jittered in angle and depth so it reads
        // as a tangle. Each is cast back onto the surface behind the end, if there is one.
        private static Vector3[] Fan(Vector3 end, Vector3 inward, Vector3 side, System.Random rnd)
        {
            // Perpendicular to both the deck side and the span, flipped to point upward.
            Vector3 a = Vector3.Cross(side, inward).normalized; if (a.y < 0) a = -a;
            var pts = new Vector3[7];
            for (int i = 0; i < 7; i++)
            {
                // Seven angles spread evenly over -1.3..1.3 rad, each jittered by up to ±0.15 rad.
                float ang = (i / 6f - 0.5f) * 2.6f + ((float)rnd.NextDouble() - 0.5f) * 0.3f;
                float h = 0.22f + (float)rnd.NextDouble() * 0.25f;
                Vector3 d = (side * Mathf.Sin(ang) + a * (Mathf.Cos(ang) * 0.55f - 0.15f)) * h;
                Vector3 root = end + d + inward * 0.3f;
                // The ray starts 0.3 m inside the end and reaches 0.4 m past it; a hit is lifted 4
                // mm off the surface, a miss puts the point halfway out.
                if (Cast.Ray(root, -inward, 0.7f, out RaycastHit hit, true))
                    pts[i] = hit.point + hit.normal * 0.004f;
                else
                    pts[i] = end + d * 0.5f;
            }
            return pts;
        }

        // Point on cable u (-1..1 across the deck) at t along the span, sagging off the same sim.
        private static Vector3 CableAt(Bridge br, float u, float t)
        {
            // Cables pinch in toward the anchors and sag most at mid-span.
            float body = Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI); float width = Mathf.Lerp(0.28f, 1f, Mathf.Sqrt(Mathf.Max(body, 0f)));
            // Outer cables rise up to 0.075 m at mid-span, plus a seed-based ±0.012 m, fading to
            // zero at the anchors.
            float sag = (Mathf.Abs(u) * 0.075f + Mathf.Sin(br.Seed * 3.1f + u * 7.7f) * 0.012f) * body;
            // A two-cycle ripple of ±0.018 m along the span, also zero at the anchors.
            float ease = -0.018f * Mathf.Sin(t * Mathf.PI * 2f + br.Seed + u * 4f) * body;
            // At t 0.5 an outer cable sits 0.30 m off the centre line; at the anchors width is
            // 0.28, so only 0.084 m.
            return br.Sim.At(t) + br.Side * (u * HalfWidth * width) + Vector3.up * (sag + ease);
        }

        private static void Draw(Bridge br)
        {
            var sim = br.Sim;
            bool perf = Prefs.PerfMode.Value;
            // Cable resolution follows the sim's point count, clamped to 10..80.
            int pts = Mathf.Clamp(sim.N, 10, 80);
            // Four cables; PerfMode hides the inner pair.
            for (int i = 0; i < br.Cables.Length; i++)
            {
                var c = br.Cables[i];
                if (c == null) continue;
                if (perf && Mathf.Abs(CableU[i]) < 0.9f) { c.Hide(); continue; }
                // Each drawing pass clears the shared buffer before filling it.
                _buf.Clear();
                for (int j = 0; j < pts; j++) _buf.Add(CableAt(br, CableU[i], j / (float)(pts - 1)));
                c.DrawPath(_buf);
            }
            // Matches the crosspiece count fixed in Create.
            int crossMax = br.CrossSkew.Length - 1;
            float span = Mathf.Max(sim.Span, 0.1f);
            // Crossing threads zigzag across the deck, dipping 2.2cm mid-crossing.
            _buf.Clear();
            for (int c = 0; c <= crossMax; c++)
            {
                float t = Mathf.Lerp(0.03f, 0.97f, c / (float)crossMax);
                // A 10 m span with skew 0.09 shifts the far end by 0.009 in t.
                float t2 = Mathf.Clamp(t + br.CrossSkew[c] / span, 0.02f, 0.98f);
                // Alternating direction lets the crosspieces join into one continuous zigzag in a
                // single renderer.
                bool left = c % 2 == 0;
                const int seg = 4;
                for (int k = 0; k <= seg; k++)
                {
                    float f = k / (float)seg;
                    float u = left ? Mathf.Lerp(-1f, 1f, f) : Mathf.Lerp(1f, -1f, f);
                    float tk = Mathf.Lerp(left ? t : t2, left ? t2 : t, f);     // traverse between the two wobbles
                    // The dip is zero at both cables, deepest mid-crossing, and shallower toward
                    // the bridge ends.
                    float dip = -0.022f * Mathf.Sin(f * Mathf.PI) * Mathf.Sin(tk * Mathf.PI);
                    _buf.Add(CableAt(br, u, tk) + Vector3.up * dip);
                }
            }
            LineBuf.Set(br.Cross, _buf);
            br.LitCross.Apply(br.Cross, null, null, _buf, 1f, br.Floor);
            // Diagonal straps, skipped in PerfMode.
            if (!perf)
            {
                _buf.Clear();
                // Half as many straps as crosspieces, at least 2.
                int di = Mathf.Max(crossMax / 2, 2);
                for (int c = 0; c <= di; c++)
                {
                    float t = Mathf.Lerp(0.05f, 0.85f, c / (float)di);
                    // The far end sits 0.7 m further along, at most 0.12 in t and no further than
                    // 0.95; a 10 m span gives 0.07.
                    float t2 = Mathf.Min(t + Mathf.Min(0.7f / span, 0.12f), 0.95f);
                    bool left = c % 2 == 0;
                    _buf.Add(CableAt(br, left ? -1f : 1f, t) + Vector3.down * 0.010f);
                    _buf.Add(CableAt(br, 0f, (t + t2) * 0.5f) + Vector3.down * 0.03f);
                    _buf.Add(CableAt(br, left ? 1f : -1f, t2) + Vector3.down * 0.010f);
                }
                LineBuf.Set(br.Diag, _buf);
                br.LitDiag.Apply(br.Diag, null, null, _buf, 1f, br.Floor);
            }
            else br.Diag.positionCount = 0;

            // Anchor fans: cached points vs live end, closing on the first point.
            DrawFan(br, br.FanA, br.LitFanA, br.FanPtsA, 0.04f);
            // The fans meet the cables just inside each end, at t 0.04 and 0.96.
            DrawFan(br, br.FanB, br.LitFanB, br.FanPtsB, 0.96f);
        }

        private static void DrawFan(Bridge br, LineRenderer lr, WebLit lit, Vector3[] fan, float t)
        {
            if (lr == null || fan == null) return;
            _buf.Clear();
            for (int i = 0; i < fan.Length; i++)
            {
                // Seven points cycle over the four cables: u = -1, -0.38, 0.38, 1, -1, -0.38,
                // 0.38.
                float u = CableU[i % CableU.Length];
                Vector3 cp = CableAt(br, u, t);
                _buf.Add(fan[i]); _buf.Add(cp);
            }
            // Repeating the first point closes the fan.
            _buf.Add(fan[0]);
            LineBuf.Set(lr, _buf);
            lit.Apply(lr, null, null, _buf, 1f, br.Floor);
        }

        /// <summary>
        /// Matches the collider's root transform against each bridge's Root, applies the impulse to
        /// the first match and reports whether one was found.
        /// </summary>
        public static bool Hit(Collider c, Vector3 at, Vector3 impulse)
        {
            if (c == null) return false;
            Transform t = c.transform.root;
            foreach (var br in _all)
                if (br.Root != null && br.Root.transform == t) { br.Sim.AddImpulse(at, impulse); return true; }
            return false;
        }

        public static void Remove(int i)
        {
            // Destroying Root also destroys its threads and colliders.
            if (_all[i].Root != null) UnityEngine.Object.Destroy(_all[i].Root);
            _all.RemoveAt(i);
        }
        public static void RemoveOwner(byte owner)
        {
            // The backward loop lets Remove delete by index without skipping entries.
            for (int i = _all.Count - 1; i >= 0; i--) if (_all[i].Owner == owner) Remove(i);
        }
        public static void Clear() { for (int i = _all.Count - 1; i >= 0; i--) Remove(i); }

        public static void Prune()
        {
            // Only drops entries whose objects are already gone; it destroys nothing itself.
            for (int i = _all.Count - 1; i >= 0; i--) if (_all[i].Root == null) _all.RemoveAt(i);
        }

        /// <summary>
        /// Shared by every Draw call; long spans with many crosspieces grow it past 256 entries.
        /// </summary>
        private static readonly List<Vector3> _buf = new List<Vector3>(256);
    }
}
