using UnityEngine;

namespace WebSlinger
{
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
}
