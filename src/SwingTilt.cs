using UnityEngine;

namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // SwingTilt — a pendulum's attitude. During a swing the body's up vector
    // follows the rope rather than gravity: +y = chest→anchor direction.
    // Out of a swing up returns to world up through a damped spring.
    // ---------------------------------------------------------------------------
    public sealed class SwingTilt
    {
        private static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);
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
            var gAccel = accel - Gravity;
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
}
