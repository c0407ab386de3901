using UnityEngine;

namespace WebSlinger
{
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
}
