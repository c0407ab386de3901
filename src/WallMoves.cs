using System;
using UnityEngine;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;

namespace WebSlinger
{
    /// <summary>
    /// Wall-run along walls, or grab and climb them.
    /// </summary>
    public static class WallMoves
    {
        /// <summary>
        /// Per-hand climb state. Stuck is also true while the game's own hand holds a world object,
        /// with no joint in that case.
        /// </summary>
        private sealed class Grip
        {
            public bool Stuck;
            /// <summary>
            /// Trigger state with hysteresis. It latches when the trigger goes past 0.6 and lets go
            /// only when it falls to 0.35 or below.
            /// </summary>
            public bool Was;
            public bool GameHeld;
            public Vector3 Point;
            public Vector3 Normal;
            public ConfigurableJoint Joint;
            public float Offset;
            /// <summary>
            /// Starts well in the past so the 0.8s squeeze window in HandGrip is closed before the
            /// first press.
            /// </summary>
            public float PressedAt = -10f;
        }

        private static readonly Grip _l = new Grip();
        private static readonly Grip _r = new Grip();

        private static bool _jumpWas;

        public static bool Climbing => _l.Stuck || _r.Stuck;
        public static bool Stuck(bool left) => left ? _l.Stuck : _r.Stuck;

        public static bool WallRunning => _run != Run.None;

        public static bool OnWall(Hand hand)
        {
            if (hand == null) return false;
            var h = BoneLib.Player.Head;
            return Touching(hand, h != null ? h.forward : Vector3.forward,
                out _, out _, out _);
        }

        public static void FixedUpdate(float dt)
        {
            BodyTilt.OverrideUp = null;    // the wall run sets it again below while running

            if (!Prefs.WebsOn || PlayerBody.Ragdolled)
            {
                UnstickAll();
                _run = Run.None;
                return;
            }

            var lc = BoneLib.Player.LeftController;
            var rc = BoneLib.Player.RightController;

            // jump comes from the right controller, on the press edge only
            bool jumpNow = Controls.Jump(rc);
            // True only on the first step the button is down, so holding jump fires once.
            bool jump = jumpNow && !_jumpWas;
            _jumpWas = jumpNow;

            Vector2 stick = Controls.Stick(lc);
            var head = BoneLib.Player.Head;
            Vector3 look = head != null ? head.forward : Vector3.forward;

            if (Prefs.WallClimb.Value)
            {
                HandGrip(Core.Left, _l, lc, BoneLib.Player.LeftHand, look);
                HandGrip(Core.Right, _r, rc, BoneLib.Player.RightHand, look);
            }
            else
            {
                UnstickAll();
            }

            // airborne off the web: set while a web, wall run or climb is active,
            // cleared once you are back on the ground
            if (Core.Left.State != WebHand.Mode.Idle || Core.Right.State != WebHand.Mode.Idle
                || WallRunning || Climbing)
                _webAir = true;
            else if (PlayerBody.Grounded)
                _webAir = false;

            // A climb takes over the whole step. Wall run and air steering are skipped and any run
            // is dropped.
            if (Climbing)
            {
                _run = Run.None;
                _wasClimbing = true;
                Climb(dt, look, jump);
                return;
            }

            // releasing on a wall — throw yourself off it
            if (_wasClimbing)
            {
                _wasClimbing = false;
                // Letting go while still airborne throws you. Letting go with your feet down does
                // nothing.
                if (!PlayerBody.Grounded) ThrowOff();
            }
            // Reseeded every step off the wall, so the smoothing in Climb starts from the current
            // speed and not a stale one.
            _climbVel = PlayerBody.Velocity;

            if (Prefs.WallRun.Value) WallRun(dt, stick, look, jump);
            else _run = Run.None;

            // Air steering needs the web/wall/climb airborne flag, so an ordinary jump or fall is
            // not steered.
            if (!WallRunning && _webAir && Prefs.AirControl.Value)
                Air(dt, stick, look);
        }

        // ---- climb -----------------------------------------------------------

        private static void HandGrip(WebHand w, Grip g, BaseController c, Hand hand, Vector3 look)
        {
            if (c == null || hand == null) { Unpin(g); g.Stuck = false; return; }

            float trig = Controls.Grip(c);
            // A squeeze counts as fresh only on the rising edge past 0.6.
            bool fresh = trig > 0.6f && !g.Was;
            if (fresh) g.PressedAt = Time.time;
            // Example: a held trigger easing to 0.5 stays held (threshold 0.35). A released
            // trigger reaching 0.5 does not engage (threshold 0.6).
            g.Was = trig > (g.Was ? 0.35f : 0.6f);

            // holding a real object in the game's own hand — its grab, leave it be
            var held = hand.m_CurrentAttachedGO;
            g.GameHeld = held != null && IsWorld(held);
            // Counted as stuck so Climbing stays true, but no pin is made.
            if (g.GameHeld) { Unpin(g); g.Stuck = true; return; }

            // Holding a non-world object, letting the trigger go, or this side's strand being held
            // all drop the pin.
            if (held != null || !g.Was || StrandRip.Holding(w.Left))
            { Unpin(g); g.Stuck = false; return; }

            // An existing pin is kept as-is. Touch and line state are not checked again until the
            // trigger lets go.
            if (g.Joint != null) { g.Stuck = true; return; }
            // No pin from here on, so a step that the game's hand held no longer counts as stuck.
            g.Stuck = false;

            // a free line (attached and not gripped, or still flying) is given up to
            // stick; an idle hand needs a recent squeeze
            bool free = (w.State == WebHand.Mode.Attached && !w.HeldByGrip) || w.State == WebHand.Mode.Flying;
            bool idle = w.State == WebHand.Mode.Idle;
            // A squeeze stays usable for 0.8s, so reaching the wall just after pressing still
            // sticks.
            bool grabbing = fresh || Time.time - g.PressedAt < 0.8f;
            // An idle hand needs a recent squeeze. A hand with a line sticks only if that line is
            // free. A line held by grip never sticks.
            if (!(idle ? grabbing : free)) return;

            // the hand is over a grip in the game's own input — that squeeze is the grab,
            // don't commandeer it with a pin
            try { if (hand.HoveringReceiver != null || hand.farHoveringReciever != null) return; }
            catch { }

            // the sticking hand has to be touching a surface
            if (!Touching(hand, look, out Vector3 p, out Vector3 n, out float off, out Collider col))
                return;
            // A static collider has no rigidbody, so cb stays null and the pin is made in world
            // space.
            var cb = col != null ? col.attachedRigidbody : null;
            // never pin to a dynamic body
            if (cb != null && !cb.isKinematic) return;

            // The line is released before pinning, so one trigger never holds both the line and
            // the wall.
            if (free) w.Release(false);    // this trigger has the line — give it up
            Pin(g, hand, cb, n);
            // Pin makes no joint when the hand has no rigidbody, so Stuck can stay false here.
            g.Stuck = g.Joint != null;
            if (g.Stuck)
            {
                Haptics.Pulse(c, 0.05f, 0.5f);
                Stats.Climbs++;
            }
        }

        private static void Pin(Grip g, Hand hand, Rigidbody body, Vector3 normal)
        {
            var rb = hand.rb;
            if (rb == null) return;

            // The joint lives on the hand's rigidbody. Unpin destroys it, and that is the only
            // thing holding the hand.
            var joint = rb.gameObject.AddComponent<ConfigurableJoint>();
            joint.autoConfigureConnectedAnchor = false;
            // anchor = the hand's own origin (anchor is in the joint's own space)
            joint.anchor = Vector3.zero;
            Vector3 at = rb.position;
            // With no connected body, Unity reads connectedAnchor in world space, so the hand is
            // pinned where it stands.
            joint.connectedBody = body;
            // the same point, written in the wall's own space so a moving wall
            // carries the hand with it
            joint.connectedAnchor = body != null
                ? body.transform.InverseTransformPoint(at)
                : at;
            // pin position and rotation
            joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
            joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Locked;
            // Hand and wall don't collide with each other through the joint.
            joint.enableCollision = false;

            g.Joint = joint;
            g.Point = at;
            g.Normal = normal;
        }

        private static void Unpin(Grip g)
        {
            if (g.Joint != null) UnityEngine.Object.Destroy(g.Joint);
            g.Joint = null;
        }

        /// <summary>
        /// No rigidbody above the object, or a kinematic one, counts as part of the world.
        /// </summary>
        private static bool IsWorld(GameObject go)
        {
            var prb = go.GetComponentInParent<Rigidbody>();
            return prb == null || prb.isKinematic;
        }

        public static bool Touching(Hand hand, Vector3 look,
            out Vector3 point, out Vector3 normal, out float offset)
            => Touching(hand, look, out point, out normal, out offset, out _);

        public static bool Touching(Hand hand, Vector3 look,
            out Vector3 point, out Vector3 normal, out float offset, out Collider col)
        {
            var t = hand.transform;
            Vector3 hp = t.position;
            // accepted reach ~12cm past the hand
            float reach = 0.12f;

            // the hand's axes both ways, the looking direction, straight down and up
            var dirs = new Vector3[]
            {
                t.forward, -t.up, t.up, t.right, -t.right, look,
                Vector3.down, Vector3.up, -t.forward
            };

            point = normal = Vector3.zero;
            offset = 0f;
            col = null;
            // Only hits closer than 12cm past the hand count. The 0.18 ray from 5cm back would
            // reach 13cm.
            float best = reach;
            bool hit = false;

            // Only a strictly closer hit replaces the best, so on a tie the earlier direction in
            // the list wins.
            foreach (var d in dirs)
            {
                // short ray starting 5cm back along the probe
                if (!Cast.Ray(hp - d * 0.05f, d, 0.18f, out var h, true)) continue;
                // Distance from the hand itself. It goes negative when the surface is within the
                // 5cm behind the hand.
                float dist = h.distance - 0.05f;
                if (dist >= best) continue;
                best = dist;
                hit = true;
                point = h.point;
                normal = h.normal;
                // Never below 2cm, even for a hit at or behind the hand.
                offset = Mathf.Max(dist, 0.02f);
                col = h.collider;
            }
            return hit;
        }

        /// <summary>
        /// Velocity is smoothed exponentially so the result is frame-rate independent. At dt 0.02
        /// each step moves about 39% of the way.
        /// </summary>
        private static void Climb(float dt, Vector3 look, bool jump)
        {
            // track speed — by the frame a grip lets go the jump that caused it has
            // already reached the velocity, so the release can't see what to cancel
            _climbVel = Vector3.Lerp(_climbVel, PlayerBody.Velocity,
                1f - Mathf.Exp(-dt * 25f));

            if (!jump) return;

            // pushing off the wall, not a crash down from the top
            Vector3 n = (_l.Stuck ? _l.Normal : Vector3.zero)
                      + (_r.Stuck ? _r.Normal : Vector3.zero);
            // Two opposite grips cancel out. The push then goes back along the view instead.
            n = n.sqrMagnitude > 0.0001f ? n.normalized : -look;

            // Clearing _wasClimbing here stops the next step from adding a ThrowOff on top of the
            // jump.
            UnstickAll();
            _wasClimbing = false;
            // The extra 2 m/s goes along the flat view. When looking straight up or down, the
            // flattened vector normalizes to zero and adds nothing.
            PlayerBody.SetVelocity(
                WallMath.WallJump(n, PlayerBody.Velocity)
                + new Vector3(look.x, 0f, look.z).normalized * 2f);
            WebAudio.Zip(PlayerBody.Chest);
        }

        // pulling off throws you — up, and away
        private static void ThrowOff()
        {
            // The throw multiplier is limited to 1–4, whatever the setting.
            float mul = Mathf.Clamp(Prefs.ClimbThrow.Value, 1f, 4f);
            // judge what to throw by what you were moving with while climbing,
            // blended with the velocity right now
            var vel = Vector3.Lerp(_climbVel, PlayerBody.Velocity, 0.5f);
            Vector3 to = WallMath.ClimbThrow(vel, mul);
            // Skipped when the throw would change velocity by less than 0.5 m/s.
            if ((to - vel).sqrMagnitude < 0.25f) return;    // basically still
            PlayerBody.SetVelocity(to);
            WebAudio.Zip(PlayerBody.Chest);
            Haptics.Pulse(BoneLib.Player.LeftController, 0.06f, 0.6f);
            Haptics.Pulse(BoneLib.Player.RightController, 0.06f, 0.6f);
        }

        private static void UnstickAll()
        {
            Unpin(_l);
            Unpin(_r);
            _l.Stuck = false;
            _r.Stuck = false;
        }

        // ---- wall run --------------------------------------------------------

        private enum Run { None, Side, Up }
        private static Run _run = Run.None;
        private static float _runTime;
        private static float _runSpeed;
        private static float _cooldown;
        private static Vector3 _normal;

        // Starts when pushing forward in the air: straight into a wall runs up it,
        // alongside one runs along it.
        private static void WallRun(float dt, Vector2 stick, Vector3 look, bool jump)
        {
            // Touching ground or swinging ends a run without starting a cooldown.
            if (PlayerBody.Grounded || Core.Left.Swinging || Core.Right.Swinging)
            {
                if (_run != Run.None) _run = Run.None;
                return;
            }

            var v = PlayerBody.Velocity;
            var flatV = new Vector3(v.x, 0f, v.z);
            float speed = flatV.magnitude;
            var chest = PlayerBody.Chest;
            bool pushing = stick.y > 0.5f;

            var fwd = new Vector3(look.x, 0f, look.z);
            fwd = fwd.sqrMagnitude > 0.0001f ? fwd.normalized : Vector3.forward;

            if (_run == Run.None)
            {
                if (!pushing || Time.time < _cooldown) return;
                // Below 1 m/s of flat speed, the facing direction is used to probe instead.
                Vector3 dir = speed > 1f ? flatV / speed : fwd;

                // running into a surface
                if (Cast.Ray(chest, dir, 1.0f, out var hWall, true)
                    && Mathf.Abs(hWall.normal.y) < 0.35f
                    && Vector3.Dot(hWall.normal, -dir) > 0.6f
                    && speed > 2.5f)
                {
                    // Reached only for a near-vertical wall (|normal.y| < 0.35), faced within
                    // about 53° (dot > 0.6), at more than 2.5 m/s.
                    _run = Run.Up;
                    _normal = hWall.normal;
                    // Example: 4 m/s gives 4.8, raised to 6. 10 m/s gives 12, capped at 11.
                    _runSpeed = Mathf.Clamp(speed * 1.2f, 6f, 11f);
                }
                else
                {
                    // Side +1 probes to the right of travel and is tried first, so a wall on the
                    // right wins.
                    Vector3 perp = Vector3.Cross(Vector3.up, dir);
                    foreach (var side in new[] { 1f, -1f })
                    {
                        // a wall to either side, within 1.1m of the chest
                        if (speed > 4.5f && Cast.Ray(chest, perp * side, 1.1f, out var hSide, true)
                            && Mathf.Abs(hSide.normal.y) < 0.35f)
                        {
                            _run = Run.Side;
                            _normal = hSide.normal;
                            // A side run starts at 8 m/s or more.
                            _runSpeed = Mathf.Max(speed, 8f);
                            break;
                        }
                    }
                }

                if (_run == Run.None) return;
                _runTime = 0f;
                WebAudio.WallRun(chest);
                Haptics.Pulse(BoneLib.Player.LeftController, 0.05f, 0.4f);
                Stats.WallRuns++;
            }

            _runTime += dt;

            // The run ends when the wall is gone within 1.4m, or tilts past 0.4. That is a little
            // looser than the 0.35 needed to start, so slight tilt doesn't end the run.
            if (!Cast.Ray(chest, -_normal, 1.4f, out var h, true) || Mathf.Abs(h.normal.y) > 0.4f)
            {
                // ran off the top of a wall you were climbing — pop up and away from it
                if (_run == Run.Up) PlayerBody.AddVelocity(-_normal * 3f + Vector3.up * 3.5f);
                End(0.3f);
                return;
            }

            // The normal follows the wall each step, so a curved wall can be run around.
            _normal = h.normal;

            if (jump)
            {
                PlayerBody.SetVelocity(WallMath.WallJump(_normal, v));
                WebAudio.Zip(chest);
                End(0.4f);
                return;
            }

            // Up runs last at most 1.4s, side runs 3s. Letting go of forward ends either one.
            if (!pushing || _runTime > (_run == Run.Up ? 1.4f : 3f))
            {
                End(0.3f);
                return;
            }

            Vector3 target;
            float mul = Mathf.Clamp(Prefs.AirSpeed.Value, 0.3f, 3f);
            if (_run == Run.Side)
            {
                // Ramps at 6 m/s² toward 11 × the air speed setting. Example: from 8 at a setting
                // of 1, it reaches 11 in 0.5s.
                _runSpeed = Mathf.MoveTowards(_runSpeed, 11f * mul, 6f * dt);
                target = WallMath.SideRun(v, _normal, h.distance, _runSpeed, dt);
                // only while actually running sideways — letting it outlive the run is
                // what left the model leaning after you'd already fallen off
                BodyTilt.OverrideUp = (Vector3.up + _normal * 0.22f).normalized;
            }
            else
            {
                // Running up bleeds speed toward 5 at 3 m/s².
                _runSpeed = Mathf.MoveTowards(_runSpeed, 5f, 3f * dt);
                target = WallMath.UpRun(_normal, _runSpeed);
                BodyTilt.OverrideUp = (Vector3.up + _normal * 0.15f).normalized;
            }

            // gravity cancelled for this step so the run holds its speed
            PlayerBody.SetVelocity(target - Physics.gravity * dt);
        }

        /// <summary>
        /// The cooldown blocks a new run: 0.3s after dropping off, 0.4s after a wall jump.
        /// </summary>
        private static void End(float cooldown)
        {
            _run = Run.None;
            _cooldown = Time.time + cooldown;
        }

        // ---- air steering ----------------------------------------------------

        private static Vector3 _climbVel;
        private static bool _wasClimbing;

        // gravity outsizes any force, so what gets added is whatever's needed to get
        // the velocity where the stick is pointing it
        private static void Air(float dt, Vector2 stick, Vector3 look)
        {
            // Stick deadzone of 0.15 (0.0225 is 0.15²).
            if (PlayerBody.Grounded || stick.sqrMagnitude < 0.0225f) return;

            var fwd = new Vector3(look.x, 0f, look.z);
            if (fwd.sqrMagnitude < 0.0001f) return;
            fwd.Normalize();
            Vector3 right = Vector3.Cross(Vector3.up, fwd);

            Vector3 want = fwd * stick.y + right * stick.x;
            // A diagonal stick is capped at full strength, not √2.
            float amount = Mathf.Clamp01(want.magnitude);

            float mul = Mathf.Clamp(Prefs.AirSpeed.Value, 0f, 3f);
            bool swinging = Core.Left.Swinging || Core.Right.Swinging;

            // While swinging, the steering limit is 5 × setting instead of 9.
            PlayerBody.AddVelocity(WallMath.AirPush(PlayerBody.Velocity, want, amount,
                38f * mul, (swinging ? 5f : 9f) * mul, dt));
        }

        public static void Clear()
        {
            UnstickAll();
            _run = Run.None;
            _webAir = false;
            // A trigger still held past 0.6 after this counts as a fresh press on the next step.
            _l.Was = _r.Was = false;
        }

        // airborne since the web, a wall run or a climb last had you
        private static bool _webAir;
    }
}
