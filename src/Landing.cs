using UnityEngine;

namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // Landing — a fast descent into the ground produces a slam whose strength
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
}
