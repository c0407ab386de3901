using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// Wall run / wall climb / wall jump as pure functions.
    /// </summary>
    public static class WallMath
    {
        /// <summary>Distance the hips hold off the wall face while running.</summary>
        public const float RunGap = .33f;

        /// <summary>Surface frame for the hand: 'up' is world‑up projected into the face
        /// (falling back to look when the wall is horizontal), 'right' completes it.</summary>
        public static void Axes(Vector3 normal, Vector3 look, out Vector3 up, out Vector3 right)
        {
            // The projected length is the sine of the wall's tilt from horizontal. Below 0.2,
            // about 11.5°, it counts as horizontal.
            up = Vector3.ProjectOnPlane(Vector3.up, normal);
            if (up.sqrMagnitude < .04f) up = Vector3.ProjectOnPlane(look, normal);
            // This is reached only when look is also along the normal.
            if (up.sqrMagnitude < 1e-6f) up = Vector3.Cross(normal, Vector3.right);
            up.Normalize();
            right = Vector3.Cross(normal, up).normalized;
        }

        /// <summary>
        /// Hand on a wall + climb held: velocity that carries the body to the hand's point
        /// within 'response' seconds, capped at 'max'.
        /// </summary>
        public static Vector3 ClimbVelocity(Vector3 handToPoint, float response = .12f, float max = 5)
            => Vector3.ClampMagnitude(handToPoint / response, max);

        /// <summary>
        /// Air control: a push toward the wished direction, added only up to maxSpeed
        /// along it, so existing speed beyond that is never taken away.
        /// </summary>
        public static Vector3 AirPush(Vector3 v, Vector3 wishDir, float amount,
                                      float accel, float maxSpeed, float dt)
        {
            if (amount <= 0 || wishDir.sqrMagnitude < 1e-6f) return Vector3.zero;
            wishDir.Normalize();
            float along = Vector3.Dot(v, wishDir);
            if (along >= maxSpeed) return Vector3.zero;
            // Adds just enough to reach maxSpeed: along 4, maxSpeed 5, a 2 m/s push gives 1.
            float add = Mathf.Min(accel * amount * dt, maxSpeed - along);
            return wishDir * add;
        }

        /// <summary>
        /// Wall run: forward along the wall in the direction of the horizontal velocity,
        /// vertical speed eased toward a slow slide down, and a push that holds the body
        /// RunGap off the face.
        /// </summary>
        public static Vector3 SideRun(Vector3 v, Vector3 normal, float wallDist, float runSpeed, float dt)
        {
            Vector3 along = Vector3.ProjectOnPlane(new Vector3(v.x, 0, v.z), normal);
            // Zeroing y after projection keeps the run level on tilted walls.
            along.y = 0;
            if (along.sqrMagnitude < 1e-4f)
                along = Vector3.Cross(normal, Vector3.up);
            along.Normalize();
            // At 90 Hz, v.y moves at most 0.133 m/s per step toward a 1 m/s slide.
            float fallStick = Mathf.MoveTowards(v.y, -1f, 12f * dt);
            // At 0.53 m the push is 1.4 m/s into the wall. Closer than RunGap it pushes out, at
            // most 2 m/s.
            Vector3 hold = -normal * Mathf.Clamp((wallDist - RunGap) * 7f, -2f, 5f);
            return along * runSpeed + Vector3.up * fallStick + hold;
        }

        /// <summary>
        /// Wall climb: straight up the wall with a push into the face.
        /// </summary>
        public static Vector3 UpRun(Vector3 normal, float runSpeed) => Vector3.up * runSpeed - normal * 2.5f;

        /// <summary>Wall jump: away from the wall and up, keeping some of the speed along it.</summary>
        public static Vector3 WallJump(Vector3 normal, Vector3 v)
        {
            Vector3 along = Vector3.ProjectOnPlane(new Vector3(v.x, 0, v.z), normal);
            return normal * 6 + Vector3.up * 6.5f + along * .6f;
        }

        /// <summary>
        /// Launch at the end of a climb: scales the non-downward part of the velocity by
        /// 'power' (capped at 18), tilting upward launches slightly further up. Downward
        /// speed is kept as it was.
        /// </summary>
        public static Vector3 ClimbThrow(Vector3 v, float power)
        {
            float vDown = Mathf.Min(v.y, 0);
            Vector3 h = new Vector3(v.x, Mathf.Max(v.y, 0), v.z);
            float m = h.magnitude;
            // Only speed above 1.2 is scaled: m 5, power 2 gives 1.2 + 3.8 * 2 = 8.8.
            if (m < 1.2f || power <= 1f) return v;
            Vector3 dir = h / m;
            // The tilt applies only when v.y > 0, since h.y is never negative.
            if (dir.y > 0) dir = (dir + Vector3.up * .15f).normalized;
            return dir * Mathf.Min(1.2f + (m - 1.2f) * power, 18f) + Vector3.up * vDown;
        }
    }
}
