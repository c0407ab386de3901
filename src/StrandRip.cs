using Il2CppSLZ.Marrow;
using UnityEngine;

namespace WebSlinger;

// Tears a tie or tether down: close the grip while the hand is near one, then pull the hand
// away from the chest; once it has moved far enough the strand is ripped.
public static class StrandRip
{
    // how close the hand must be to a strand to grab it
    public const float Reach = 0.22f;

    // how far the hand must move, relative to the chest, to rip the grabbed strand
    public const float Pull = 0.30f;

    private sealed class Held
    {
        public bool GripWas;
        public ushort Key;          // 0, or the key of the strand being held
        public bool Tether;
        public Vector3 Start;       // hand position relative to the player, at the grab
        public float PressedAt = -10f;
    }

    private static readonly Held _l = new(), _r = new();

    public static void Update()
    {
        Hand(Core.Left, _l);
        Hand(Core.Right, _r);
    }

    private static void Hand(WebHand wh, Held s)
    {
        var bc = wh?.Controller;
        var hand = wh?.Hand;
        if (bc == null || hand == null) { s.Key = 0; return; }

        float grip = Controls.Grip(bc);
        bool press = grip > 0.6f && !s.GripWas;
        // Hysteresis: a grip counts as held from 0.6 until it drops below 0.35, so 0.5 after a
        // press still holds.
        s.GripWas = grip > (s.GripWas ? 0.35f : 0.6f);
        if (press) s.PressedAt = Time.time;

        Vector3 h = hand.transform.position;
        Vector3 chest = PlayerBody.Chest;

        if (s.Key != 0)
        {
            if (!s.GripWas || InputGate.Holds(hand)) { s.Key = 0; return; }
            // Measured relative to the chest, so walking or turning the body does not count as a
            // pull; e.g. a hand 0.3 m farther from the chest than at the grab rips.
            Vector3 delta = h - chest - s.Start;
            if (delta.sqrMagnitude < Pull * Pull) return;
            bool gone = s.Tether ? WebShots.RipTether(s.Key) : WebTies.Rip(s.Key);
            // The hold ends whether or not the rip succeeded.
            s.Key = 0;
            if (!gone) return;
            WebAudio.Snap(h);
            Haptics.Pulse(bc, 0.12f, 1f);
            Stats.Ripped++;
            return;
        }

        // a fresh press, or a grip that was pressed within the last half second
        if (!(press || (s.GripWas && Time.time - s.PressedAt < 0.5f))) return;
        if (wh.State != WebHand.Mode.Idle) return;
        if (InputGate.Holds(hand)) return;
        if (WallMoves.Stuck(wh.Left)) return;

        // Ties are searched first; tethers only when no tie is in reach.
        ushort key = WebTies.Nearest(h, Reach, out _);
        bool tether = false;
        if (key == 0)
        {
            key = WebShots.NearestTether(h, Reach, out _);
            tether = key != 0;
        }
        if (key == 0) return;
        s.Key = key;
        s.Tether = tether;
        s.Start = h - chest;
        // The press is consumed, so the same grip cannot grab again through the window.
        s.PressedAt = -10f;
        Haptics.Pulse(bc, 0.05f, 0.6f);
    }

    public static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
    {
        Vector3 ab = b - a;
        float d = ab.sqrMagnitude;
        // A zero-length segment returns a. Otherwise e.g. a (0,0,0), b (2,0,0), p (3,1,0): t = 6/4
        // clamps to 1, giving b.
        if (d < 1e-8f) return a;
        return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / d);
    }

    public static bool Holding(bool left) => (left ? _l : _r).Key != 0;

    public static void Clear() { _l.Key = _r.Key = 0; }
}
