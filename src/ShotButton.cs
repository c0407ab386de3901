namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // ShotButton — one trigger, read on release:
    //   shoot         released before MenuHoldSeconds
    //   menu          held at least MenuHoldSeconds
    //   (cancelled)   a cancelled hold does nothing
    // ---------------------------------------------------------------------------
    public sealed class ShotButton
    {
        public enum Result { None, Shoot, OpenMenu }
        /// <summary>Hold past this → menu instead of a shot.</summary>
        public float MenuHoldSeconds = 0.45f;
        private float _down;
        private bool _pressed, _cancelled;

        public bool Holding => _pressed;
        public float HeldFor(float now) => _pressed ? now - _down : 0f;
        public float DownAt => _down;

        /// <summary>
        /// Cancel the current hold so its release neither shoots nor opens the menu.
        /// </summary>
        public void Cancel() { if (_pressed) _cancelled = true; }

        public Result Update(bool pressed, float now)
        {
            // A new press clears any earlier cancel, so Cancel only affects the hold that is in
            // progress.
            if (pressed && !_pressed) { _pressed = true; _cancelled = false; _down = now; return Result.None; }
            if (!pressed && _pressed)
            {
                _pressed = false;
                // A cancelled hold is swallowed whole — no shot, no menu.
                if (_cancelled) { _cancelled = false; return Result.None; }
                return now - _down >= MenuHoldSeconds ? Result.OpenMenu : Result.Shoot;
            }
            return Result.None;
        }
    }
}
