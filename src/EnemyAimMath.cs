using UnityEngine;

namespace WebSlinger
{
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
}
