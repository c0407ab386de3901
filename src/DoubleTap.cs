namespace WebSlinger
{
    public sealed class DoubleTap
    {
        public float Window = 0.33f;
        private float _last = -10f;
        /// <summary>True on the second press inside the window. Resets so a
        /// third tap starts a fresh pair.</summary>
        public bool Press(float now)
        {
            bool hit = now - _last <= Window;
            // A hit clears the last tap, so taps at 1.0, 1.2 and 1.4 s give one hit on the second
            // tap, and the third starts a new pair. The -10 start value keeps the first press from
            // counting.
            _last = hit ? -10f : now;
            return hit;
        }
        public void Reset() { _last = -10f; }
    }
}
