using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.Zones;

namespace WebSlinger
{
    /// <summary>
    /// Everything the web does beyond hanging on a rope:
    ///
    ///   Striking — hitting a ragdoll or another player with a web line knocks
    ///     it away and hurts it.
    ///   Slingshot — two lines anchored from the ground, stretched and released, launch you.
    ///   Landing — hard touchdown punches the street outward.
    /// </summary>
    public static class Moves
    {
        /// <summary>
        /// One budget shared by strike and landing: only the first five warnings are logged.
        /// </summary>
        private static int _errors;
        private static float _charge;
        private static float _nextCreak;
        private static Vector3 _mid;
        private static bool _armed;
        private static float _fallSpeed;
        private static float _airTime;

        /// <summary>
        /// What to actually shoot at. Ragdoll bones are not the body — the AI brain
        /// that drives them lives up the hierarchy, so return the brain's transform.
        /// </summary>
        public static Transform EnemyRoot(Rigidbody rb)
        {
            if (rb == null) return null;
            try
            {
                var brain = rb.GetComponentInParent<AIBrain>();
                if (brain != null) return brain.transform;
                // otherwise walk up a few parents looking for a brain below them
                var t = rb.transform.parent;
                // Checks up to three ancestors and returns the ancestor that holds the brain, not
                // the brain's own transform.
                for (int up = 0; up < 3 && t != null; up++, t = t.parent)
                {
                    brain = t.GetComponentInChildren<AIBrain>();
                    if (brain != null) return t;
                }
            }
            catch { }
            return null;    // no brain above — a door, a car, a dropped wrench
        }

        public static void StrikePlayer(byte player, Rigidbody body, Vector3 at, Vector3 vPlayer)
        {
            try
            {
                float speed = vPlayer.magnitude;
                // When nearly still, the hit goes from your chest toward the point struck.
                Vector3 dir = speed > 0.5f ? vPlayer / speed : (at - PlayerBody.Chest).normalized;
                // Example: 9 m/s gives 0.5. 3 m/s gives 0.17, raised to 0.4. 36 m/s gives 2,
                // capped at 1.6.
                float mul = Mathf.Clamp(speed / 18f, 0.4f, 1.6f);
                Net.HitPlayer(player, dir * (8f * mul) + Vector3.up * 3f, at);
                var col = body != null
                    ? body.GetComponent<Collider>() ?? body.GetComponentInChildren<Collider>()
                    : null;
                // the hurt side of the hit, on the body that was struck
                if (body != null) WebShots.Hurt(body.gameObject, col, at,
                    -dir, 0.6f * mul);
                // For a flat dir this bounces you back 2 m/s (−3.5 + 1.5) and up 5 m/s.
                PlayerBody.SetVelocity(-dir * 3.5f + Vector3.up * 5f + new Vector3(dir.x, 0, dir.z) * 1.5f);
                Haptics.Pulse(BoneLib.Player.LeftController, 0.15f, 1f);
                Haptics.Pulse(BoneLib.Player.RightController, 0.15f, 1f);
                Stats.Strikes++;
            }
            catch (Exception ex) { Core.ReportError("Strike player", ex); }
        }

        public static void Strike(Rigidbody body, Vector3 at, Vector3 vPlayer)
        {
            try
            {
                // how fast you were going is how hard the punch lands — but clamped,
                // so a fast hit doesn't scatter the ragdoll. 18 m/s is a full slam.
                float speed = vPlayer.magnitude;
                Vector3 dir = speed > 0.5f ? vPlayer / speed : (at - PlayerBody.Chest).normalized;
                float mul = Mathf.Clamp(speed / 18f, 0.4f, 1.6f);

                Net.Own(body);
                // Mass counts up to 120. Example: a 60kg body at mul 1 takes 540 N·s, a 9 m/s
                // change. Heavier than 120kg moves less.
                body.AddForceAtPosition(dir * (Mathf.Min(body.mass, 120f) * 9f * mul), at,
                    ForceMode.Impulse);

                // the rest of the body gets a share too
                var root = EnemyRoot(body) ?? body.transform;
                // With no brain found, only the struck body's own children share the hit.
                int n = 0;
                foreach (var other in root.GetComponentsInChildren<Rigidbody>())
                {
                    // The struck body already took its impulse. Kinematic bodies and your own body
                    // are left out.
                    if (other == null || other == body || other.isKinematic) continue;
                    if (PlayerBody.IsSelf(other)) continue;
                    // At most 40 other bodies are pushed.
                    if (n++ >= 40) break;
                    Net.Own(other);
                    // A velocity change, so every limb gets the same speed whatever its mass.
                    other.AddForce(dir * 6f * mul + Vector3.up * 2f, ForceMode.VelocityChange);
                }

                var col = body.GetComponent<Collider>() ?? body.GetComponentInChildren<Collider>();
                WebShots.Hurt(body.gameObject, col, at, -dir, 0.6f * mul);

                PlayerBody.SetVelocity(-dir * 3.5f + Vector3.up * 5f + new Vector3(dir.x, 0, dir.z) * 1.5f);
                Haptics.Pulse(BoneLib.Player.LeftController, 0.15f, 1f);
                Haptics.Pulse(BoneLib.Player.RightController, 0.15f, 1f);
                Stats.Strikes++;
            }
            catch (Exception ex)
            {
                if (_errors++ < 5) Core.Log.Warning("Web strike: " + ex.Message);
            }
        }

        // ---- slingshot -------------------------------------------------------

        private static float _groundedAt = -10f;
        public static void SlingshotFixed(WebHand l, WebHand r)
        {
            // Stamped every grounded step. Takeoff stays allowed for 0.4s after leaving the
            // ground.
            if (PlayerBody.Grounded) _groundedAt = Time.time;

            // "takeoff only" — you have to still be ON the ground
            bool on = Prefs.Slingshot.Value
                      && l.AnchoredToWorld && r.AnchoredToWorld
                      && Time.time - _groundedAt < 0.4f
                      && Vector3.Distance(l.HandPos, r.HandPos) > 0.35f;
            // Both lines go elastic only while every condition holds, including hands more than
            // 35cm apart.
            l.Elastic = on;
            r.Elastic = on;

            if (!on) { _charge = 0f; _armed = false; return; }

            // Average stretch of the two lines. A slack line counts as zero.
            _charge = (Mathf.Max(l.Stretch, 0f) + Mathf.Max(r.Stretch, 0f)) * 0.5f;
            _mid = (l.Rope.Pivot + r.Rope.Pivot) * 0.5f;
            // Armed at an average stretch of 0.8.
            _armed = _charge >= 0.8f;
        }

        public static void SlingshotUpdate(WebHand l, WebHand r, bool wasArmed, float now)
        {
            if (_armed && now > _nextCreak)
            {
                float t = Mathf.Clamp01(_charge / 7f);
                // Creak interval shortens from 0.35s at no charge to 0.12s at a charge of 7 or
                // more.
                _nextCreak = now + Mathf.Lerp(0.35f, 0.12f, t);
                Haptics.Pulse(l.Controller, 0.05f, 0.25f + t * 0.7f);
                Haptics.Pulse(r.Controller, 0.05f, 0.25f + t * 0.7f);
                if (UnityEngine.Random.value < 0.5f)
                    WebAudio.Creak(PlayerBody.Chest, t);
            }

            // Fires only when armed on the earlier step and at least one trigger has since let go.
            if (!wasArmed) return;
            if (l.TriggerHeld && r.TriggerHeld) return;    // waiting for release

            Vector3 v = Slingshot.Launch(PlayerBody.Chest, _mid, _charge,
                Prefs.SlingPower.Value);
            l.Release(false);
            r.Release(false);
            PlayerBody.SetVelocity(v);

            // Reset after launching, so one stretch launches once.
            _armed = false;
            _charge = 0f;
            WebAudio.Sling(PlayerBody.Chest);
            Haptics.Pulse(l.Controller, 0.25f, 1f);
            Haptics.Pulse(r.Controller, 0.25f, 1f);
            Stats.Slings++;
        }

        public static bool SlingArmed => _armed;

        // ---- landing ---------------------------------------------------------

        private static bool _wasGrounded = true;

        public static void LandingFixed(float dt)
        {
            bool g = PlayerBody.Grounded;
            float vy = PlayerBody.Velocity.y;
            if (!g)
            {
                _airTime += dt;
                // Holds the latest downward speed, not the peak, so touchdown is judged by speed
                // just before landing.
                _fallSpeed = Mathf.Max(0f, -vy);
            }
            else if (!_wasGrounded)
            {
                // Runs once, on the first grounded step after being airborne for more than 0.4s.
                float s = Landing.Strength(_fallSpeed);
                // only real falls, and once per touchdown
                if (s > 0f && _airTime > 0.4f && Prefs.HeroLanding.Value
                    && !PlayerBody.Ragdolled)
                    Land(s);
                // Cleared on every touchdown, including those too soft to count.
                _airTime = 0f;
                _fallSpeed = 0f;
            }
            // Starts true, so a game that begins grounded doesn't land on its first step.
            _wasGrounded = g;
        }

        private static void Land(float strength)
        {
            try
            {
                // where the feet hit — the rig's feet, not the chest
                var rig = PlayerBody.Rig;
                // Without rig feet, a point 1.2m below the chest is used.
                Vector3 at = rig != null && rig.rbFeet != null
                    ? rig.rbFeet.position
                    : PlayerBody.Chest + Vector3.down * 1.2f;
                // Snaps to the ground found up to 1.2m below the feet.
                if (Cast.Ray(at + Vector3.up * 0.3f, Vector3.down, 1.5f, out var h, false))
                    at = h.point;

                float radius = Landing.Radius(strength);
                // Keyed by rigidbody pointer, so a body with several colliders is pushed once.
                var seen = new HashSet<IntPtr>();
                // each player knocked AND hurt once — several of their colliders
                // arrive here, but the shot must not land once per bone
                var victims = new HashSet<byte>();

                foreach (var c in Physics.OverlapSphere(at, radius, PlayerBody.Mask, QueryTriggerInteraction.Ignore))
                {
                    var rb = c != null ? c.attachedRigidbody : null;
                    if (rb == null || PlayerBody.IsSelf(rb)) continue;
                    // Later colliders of an already handled body are skipped.
                    if (!seen.Add(rb.Pointer)) continue;

                    Vector3 dir = rb.worldCenterOfMass - at;
                    float d = dir.magnitude;
                    Vector3 flat = new Vector3(dir.x, 0, dir.z);
                    Vector3 dirN = (flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward)
                                 + Vector3.up * 0.8f;

                    // other players' bodies are driven over the network, so a force on
                    // them does nothing — they take a hit instead
                    byte player = Net.PlayerAt(rb, rb.worldCenterOfMass, out _, out _);
                    // A protected (safe) player returns SelfBody and is skipped. Other players are hit at 0.7
                    // of the push, with index player − 1.
                    if (player != Net.NoBody)
                    {
                        if (player != Net.SelfBody && victims.Add(player))
                            Net.HitPlayer((byte)(player - 1), dirN.normalized * Landing.Push(strength, d) * 0.7f, at);
                        continue;
                    }
                    // Kinematic bodies are skipped and can't be pushed.
                    if (rb.isKinematic) continue;

                    Net.Own(rb);
                    // A velocity change, so light and heavy bodies fly off at the same speed.
                    rb.AddForce(dirN.normalized * Landing.Push(strength, d), ForceMode.VelocityChange);
                }

                ShockRing.Spawn(at, radius, strength);
                WebAudio.Slam(at, strength);
                Haptics.Pulse(BoneLib.Player.LeftController, 0.2f + strength * 0.2f, 1f);
                Haptics.Pulse(BoneLib.Player.RightController, 0.2f + strength * 0.2f, 1f);
                Stats.Landings++;
            }
            catch (Exception ex)
            {
                if (_errors++ < 5) Core.Log.Warning("Landing: " + ex.Message);
            }
        }

        public static void Clear()
        {
            _charge = 0f;
            _armed = false;
            _wasGrounded = true;
            _fallSpeed = 0f;
            _airTime = 0f;
            ShockRing.Clear();
            SpeedLines.Clear();
        }
    }
}
