using UnityEngine;

namespace WebSlinger
{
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
}
