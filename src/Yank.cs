using UnityEngine;

namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // Yank — a hand snapping toward its anchor, measured relative to the body.
    // ---------------------------------------------------------------------------
    public static class Yank
    {
        /// <param name="handVelRelBody">Hand velocity minus chest velocity (m/s).</param>
        /// <param name="handToAnchorDir">Unit vector hand → anchor point.</param>
        /// <param name="threshold">Minimum speed (m/s) along -handToAnchorDir to count as a yank.</param>
        public static bool Detect(Vector3 handVelRelBody, Vector3 handToAnchorDir, float threshold)
            => Vector3.Dot(handVelRelBody, -handToAnchorDir) >= threshold;
    }
}
