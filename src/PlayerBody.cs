using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.VRMK;
using MelonLoader;
using UnityEngine;
namespace WebSlinger;

// The player's marrow physics rig: its Rigidbodies, mass, self-collision
// checks and the velocity helpers everything else uses to move the player.
public static class PlayerBody
{
    public static readonly List<Rigidbody> Rbs = new();
    static nint _rig;
    static nint _avatar;
    static float _nextRefresh;
    static int _selfLayers;

    public static PhysicsRig Rig => BoneLib.Player.PhysicsRig;

    // True while the rig exists; rebuilds the caches when the rig or avatar changes, or every 30 s.
    public static bool Ready
    {
        get
        {
            var pr = Rig;
            if (pr == null) return false;
            var av = BoneLib.Player.Avatar;
            nint a = av != null ? av.Pointer : 0;
            if (pr.Pointer != _rig || a != _avatar || Time.time > _nextRefresh) { _avatar = a; Refresh(pr); }
            return true;
        }
    }

    static readonly HashSet<nint> _selfRbs = new();
    static readonly HashSet<nint> _selfCols = new();
    static float _groundKey = float.NaN;
    static bool _grounded;

    static void Refresh(PhysicsRig pr)
    {
        _rig = pr.Pointer;
        _nextRefresh = Time.time + 30f;   // same slow net for stuff added later
        Rbs.Clear();
        _selfRbs.Clear();
        _selfCols.Clear();
        Mass = 0f;
        _selfLayers = 0;
        // the whole RigManager, not just the physics rig, so the avatar's
        // colliders count as the player too
        Il2CppObjectBase root = BoneLib.Player.RigManager;
        if (root == null) root = pr;
        // Includes inactive children, so parts that are switched off now still count as self.
        var comps = ((Component)root).GetComponentsInChildren<Rigidbody>(true);
        for (int i = 0; i < comps.Length; i++)
        {
            var rb = comps[i];
            if (rb == null) continue;
            Rbs.Add(rb);
            _selfRbs.Add(rb.Pointer);
            if (!rb.isKinematic) Mass += rb.mass;
        }
        var cols = ((Component)root).GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < cols.Length; i++)
        {
            var c = cols[i];
            if (c == null) continue;
            _selfCols.Add(c.Pointer);
            // Only solid colliders add their layer, since every cast here ignores triggers.
            if (!c.isTrigger) _selfLayers |= 1 << c.gameObject.layer;
        }
        // Below 20 kg of non-kinematic mass, the default of 80 kg is used instead.
        if (Mass < 20f) Mass = 80f;
        // every solid layer present on us, from the colliders themselves
        // rather than a hardcoded off-list that goes stale between builds
        Mask = _selfLayers != 0 ? ~_selfLayers : ~0;
    }

    // Never aim at the player, and never accept a hit on the player.
    public static bool IsSelf(Collider c)
    {
        // A null collider counts as self, so callers reject it.
        if (c == null) return true;
        if (_selfCols.Contains(c.Pointer)) return true;
        var rb = c.attachedRigidbody;
        return rb != null && _selfRbs.Contains(rb.Pointer);
    }

    public static bool IsSelf(Rigidbody rb) => rb != null && _selfRbs.Contains(rb.Pointer);

    public static Rigidbody Pelvis
    {
        get { var pr = Rig; return pr != null && pr.torso != null ? pr.torso.rbPelvis : null; }
    }

    public static Vector3 Velocity
    {
        get { var p = Pelvis; return p != null ? p.velocity : Vector3.zero; }
    }

    // Add a world-space velocity to the whole rig. Every body gets the same
    // delta so limbs do not whip behind the torso during large impulses.
    public static void AddVelocity(Vector3 dv)
    {
        if (dv.sqrMagnitude < 1e-10f) return;
        for (int i = 0; i < Rbs.Count; i++)
        {
            var rb = Rbs[i];
            if (rb != null && !rb.isKinematic) rb.velocity += dv;
        }
    }

    /// <summary>
    /// Applies only the difference from the pelvis velocity, so limbs keep their motion relative to
    /// it.
    /// </summary>
    public static void SetVelocity(Vector3 v) => AddVelocity(v - Velocity);

    // True when there is no rig, it is shut down, or ball locomotion is off.
    public static bool Ragdolled
    {
        get
        {
            var rig = Rig;
            // If reading the rig throws, the player counts as not ragdolled.
            try { return rig == null || rig.shutdown || !rig.ballLocoEnabled; }
            catch { return false; }
        }
    }

    public static bool Grounded
    {
        get
        {
            // One ground cast per physics step or per rendered frame. Frame counts are negated to
            // keep them apart from fixedTime values. The NaN start value never matches, so the
            // first read always casts.
            float key = Time.inFixedTimeStep ? Time.fixedTime : -Time.frameCount;
            if (key == _groundKey) return _grounded;
            _groundKey = key;
            var pr = Rig;
            // With no rig the player counts as grounded, which also stops speed streaks.
            if (pr == null) return _grounded = true;
            var feet = pr.rbFeet;
            // The 0.45 m probe starts 0.1 m above the feet (or pelvis), so it reaches 0.35 m below
            // them, and only static geometry counts.
            return _grounded = Cast.Any((feet != null ? feet.position : Pelvis != null ? Pelvis.position : Vector3.zero) + Vector3.up * 0.1f, Vector3.down, 0.45f);
        }
    }

    // The rig's own chest, falling back to a point above the pelvis.
    public static Vector3 Chest
    {
        get
        {
            var pr = Rig;
            var c = pr != null && pr.torso != null ? pr.torso.rbChest : null;
            if (c != null) return c.position;
            return Pelvis != null ? Pelvis.position + Vector3.up * 0.4f : Vector3.zero;
        }
    }

    public static float ArmSpan
    {
        get
        {
            var av = BoneLib.Player.Avatar;
            try
            {
                // Two arms plus 0.35 m, so an arm length of 0.7 gives 1.75 m. Lengths of 0.2 m or
                // less fall back to 1.7 m.
                if (av != null && av._armLength > 0.2f) return av._armLength * 2f + 0.35f;
            }
            catch { }
            return 1.7f;
        }
    }

    public static void Clear()
    {
        _rig = System.IntPtr.Zero;
        _avatar = System.IntPtr.Zero;
        _groundKey = float.NaN;
        Rbs.Clear();
        _selfRbs.Clear();
        _selfCols.Clear();
    }

    public static float Mass = 80f;
    public static int Mask = ~0;
}
