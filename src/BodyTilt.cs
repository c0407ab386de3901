using System;
using System.Collections.Generic;
using BoneLib;
using HarmonyLib;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.VRMK;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// The body, pitched and banked the way a swinger's is — only on the visible avatar. The movement
/// itself is left alone: each frame the bones this turned are put back before they are posed again.
/// The legs are posed for the move in progress, and a belly-down dive is added while gliding.
/// </summary>
public static class BodyTilt
{
    public static readonly SwingTilt Local = new SwingTilt();

    static Vector3 _held = Vector3.up;

    /// <summary>The body's lean on its own, without the dive.</summary>
    public static Quaternion LocalRotation = Quaternion.identity;

    public static readonly LegSim Legs = new LegSim();
    static Vector3 _upGoal = Vector3.up;
    static Vector3 _glideFwd = Vector3.forward;

    /// <summary>What the body is being posed to: the lean, with the dive blended in.</summary>
    public static Quaternion BodyRotation = Quaternion.identity;

    sealed class Saved
    {
        public Transform[] Bones;
        public Vector3[] PrePos, PostPos;
        public Quaternion[] PreRot, PostRot;
        public bool Valid;
    }

    static readonly Dictionary<nint, Saved> _saved = new();

    /// <summary>The last velocity, and a smoothed acceleration to go with it.</summary>
    static Vector3 _lastVel, _accel;

    /// <summary>Whether the lean is due to a swing — only a swing can start one.</summary>
    static bool _inAir;

    /// <summary>Set by other moves so their lean isn't the swing's to cancel.</summary>
    public static Vector3? OverrideUp;

    /// <summary>The legs' joint angles, kept local to how you're facing.</summary>
    public static LegAngles LocalLegs;

    /// <summary>How far into the belly-down glide pose the body is.</summary>
    public static float LocalGlide;

    static float _glideW;

    /// <summary>How far forward the dive leans from standing up — the same whichever way your head is turned.</summary>
    public const float GlideAngle = 72f;

    /// <summary>Only refreshed every so often, so the ground isn't cast for every step.</summary>
    static float _nextGround = -1f;

    public static void FixedUpdate(bool swinging, Vector3 pivot, float dt)
    {
        var vel = PlayerBody.Velocity;
        // The floor on dt keeps a zero-length step from dividing by zero.
        var accel = (vel - _lastVel) / Mathf.Max(dt, 0.001f);
        _lastVel = vel;
        // Spikes are capped at 40 before smoothing. The 1 − exp(−dt·10) weight gives the same 0.1
        // s response whatever the step length.
        _accel = Vector3.Lerp(_accel, Vector3.ClampMagnitude(accel, 40f), 1f - Mathf.Exp(-dt * 10f));

        // Changed from the menu while a fling is running, so it's pushed in as it changes.
        Local.MaxDegrees = Prefs.MaxTilt.Value;

        bool wanted = Prefs.BodyRotation.Value;

        // A swing takes the lean on.
        if (swinging) _inAir = true;

        // Landing or going limp puts it away again.
        if (PlayerBody.Grounded || PlayerBody.Ragdolled) _inAir = false;

        // How much the lean is worth from height and speed; with next to nothing left and no
        // swing, the kept lean is dropped.
        float worth = Settle(vel);
        // A lean carried over from a swing is dropped once height or speed leaves it under 5% of
        // its worth.
        if (!swinging && worth < 0.05f) _inAir = false;

        // It's kept between swings too, if that's wanted.
        bool inAir = wanted && (swinging || OverrideUp.HasValue || (_inAir && Prefs.KeepLean.Value));

        // During the swing it leans into it; between swings it can hold on to the lean it had,
        // and otherwise the body stays upright.
        Vector3 goal;
        if (OverrideUp.HasValue)
        {
            goal = OverrideUp.Value;
        }
        else if (swinging)
        {
            // _held is only written during a swing, so between swings it keeps the last swing's
            // lean.
            goal = _held = SwingTilt.TargetUp(PlayerBody.Chest, pivot, _accel * 0.5f);
        }
        else if (inAir)
        {
            goal = _held;
        }
        else
        {
            goal = Vector3.up;
        }
        // Another move's lean is taken as given. The others shrink toward upright with worth, so
        // worth 0.5 gives half the lean and worth 0 gives none.
        if (!OverrideUp.HasValue) goal = Vector3.Slerp(Vector3.up, goal, worth).normalized;

        // Eased toward rather than taken outright, so a noisy goal doesn't jerk the body around.
        _upGoal = Vector3.Slerp(_upGoal, goal, 1f - Mathf.Exp(-dt * 3.5f)).normalized;
        LocalRotation = Local.Update(inAir, _upGoal, dt);

        // Where you're facing, on the flat.
        var head = Player.Head;
        var facing = head != null ? new Vector3(head.forward.x, 0f, head.forward.z) : Vector3.forward;
        // Looking straight up or down leaves almost nothing on the flat, so forward is used
        // instead.
        facing = facing.sqrMagnitude > 1e-4f ? facing.normalized : Vector3.forward;
        var across = Vector3.Cross(Vector3.up, facing);

        // The joint angles are computed relative to that facing, not to the lean.
        var velLocal = new Vector3(Vector3.Dot(vel, across), vel.y, Vector3.Dot(vel, facing));
        var accelLocal = new Vector3(Vector3.Dot(_accel, across), _accel.y, Vector3.Dot(_accel, facing));

        var leg = LegSim.State.Off;
        if (Prefs.LegPose.Value && !PlayerBody.Ragdolled)
        {
            // Order matters: a wall run wins even while grounded, and grounded wins over climbing,
            // swinging and falling.
            if (WallMoves.WallRunning) leg = LegSim.State.WallRun;
            else if (PlayerBody.Grounded) leg = LegSim.State.Off;
            else if (WallMoves.Climbing) leg = LegSim.State.Climb;
            else if (swinging) leg = LegSim.State.Swing;
            else if (vel.y < -5f) leg = LegSim.State.Fall;
            else leg = LegSim.State.Air;
        }
        Legs.Step(leg, velLocal, accelLocal, dt, Time.time, worth);
        LocalLegs = LegAngles.From(Legs);

        // The dive is an orientation rather than another angle, so it's kept apart and blended
        // into the body's rotation below.
        bool gliding = Prefs.GlidePose.Value && WebWings.Gliding && !PlayerBody.Grounded && !PlayerBody.Ragdolled;
        // The dive takes 0.7 s to come in fully and 0.45 s to go.
        _glideW = Mathf.MoveTowards(_glideW, gliding ? 1f : 0f, dt / (gliding ? 0.7f : 0.45f));
        LocalGlide = Mathf.SmoothStep(0f, 1f, _glideW);

        // Headed where you're moving, and otherwise the way you're facing.
        var moved = new Vector3(vel.x, 0f, vel.z);
        // Above 2 m/s on the flat, the heading follows the movement.
        var heading = moved.sqrMagnitude > 4f ? moved.normalized : head != null
            ? new Vector3(head.forward.x, 0f, head.forward.z).normalized : _glideFwd;
        // A head pointed straight down normalizes to zero, which this skips, so _glideFwd keeps
        // its last value.
        if (heading.sqrMagnitude > 0.5f)
        {
            _glideFwd = Vector3.Slerp(_glideFwd, heading, 1f - Mathf.Exp(-dt * 4f)).normalized;
        }
        if (LocalGlide > 0.001f)
        {
            // The dive is a fixed pitch about the axis across where you're heading.
            var across2 = Vector3.Cross(Vector3.up, _glideFwd);
            var dive = Quaternion.AngleAxis(GlideAngle, across2.sqrMagnitude > 1e-4f ? across2.normalized : Vector3.right);
            BodyRotation = Quaternion.Slerp(LocalRotation, dive, LocalGlide);
        }
        else
        {
            BodyRotation = LocalRotation;
        }
    }

    static float _ground = 99f;

    /// <summary>
    /// How much the swing's lean is worth: the smaller of how high above the ground the chest is
    /// and how fast you're moving, each scaled to between nothing and full.
    /// </summary>
    static float Settle(Vector3 v)
    {
        // Not refreshed every frame — 20Hz is enough for the ground below.
        if (Time.time >= _nextGround)
        {
            _nextGround = Time.time + 0.05f;
            // Nothing within 6 m counts as 99 m, which makes the height term full.
            _ground = Cast.Ray(PlayerBody.Chest, Vector3.down, 6f, out RaycastHit hit, false)
                ? hit.distance : 99f;
        }

        // Height runs from 0 with the chest 1.4 m up to full at 3.3 m, and speed from 0 at 1.5 m/s
        // to full at 5 m/s. For example, 2.35 m up at 10 m/s gives min(0.5, 1) = 0.5.
        float height = Mathf.Clamp01((_ground - 1.4f) / 1.9f);
        float speed = Mathf.Clamp01((v.magnitude - 1.5f) / 3.5f);
        return Mathf.Min(height, speed);
    }

    public static void Apply(RigManager rm, Quaternion tilt, LegAngles legs, float glide = 0f)
    {
        var avatar = rm != null ? rm.avatar : null;
        if (avatar == null) return;
        var saved = Get(rm, avatar);
        if (saved == null) return;

        var bones = saved.Bones;

        // Put back what was changed last time, but only on bones still holding what was written.
        if (saved.Valid)
            for (int i = 0; i < bones.Length; i++)
                if (bones[i] != null && bones[i].localRotation == saved.PostRot[i] && bones[i].localPosition == saved.PostPos[i])
                {
                    bones[i].localPosition = saved.PrePos[i];
                    bones[i].localRotation = saved.PreRot[i];
                }
        // Cleared before any early return, so a frame that writes nothing is never restored over
        // next time.
        saved.Valid = false;

        // Nothing to do without a lean, a leg pose or a glide.
        if (Quaternion.Angle(Quaternion.identity, tilt) < 0.5f && legs.W < 0.01f && glide < 0.01f) return;

        // The pose as it came in this frame, restored at the start of the next call.
        for (int i = 0; i < bones.Length; i++)
            if (bones[i] != null) { saved.PrePos[i] = bones[i].localPosition; saved.PreRot[i] = bones[i].localRotation; }

        var pelvis = bones[0];
        var lowerSpine = bones[1];
        var upperSpine = bones[2];
        var rootPos = upperSpine.position;
        var rootRot = upperSpine.rotation;
        var lowerRot = lowerSpine != null ? lowerSpine.rotation : Quaternion.identity;

        var pelvisPos = pelvis.position;
        var pelvisRot = pelvis.rotation;
        // The hips are turned about the chest. Putting the chest back afterwards leaves it, and
        // everything above it, where the rig had it.
        pelvis.position = rootPos + (tilt * (pelvisPos - rootPos));
        pelvis.rotation = tilt * pelvisRot;
        // The lower spine takes half the lean so the bend is spread between hips and chest.
        if (lowerSpine != null) lowerSpine.rotation = Quaternion.Slerp(Quaternion.identity, tilt, 0.5f) * lowerRot;

        upperSpine.rotation = rootRot;
        upperSpine.position = rootPos;

        if (legs.W > 0.01f)
        {
            // The legs fold about the avatar's own axes, turned by the lean.
            var avatarT = avatar.transform;
            var fwdL = tilt * avatarT.forward;
            var rightL = tilt * avatarT.right;
            // At a full glide the leg pose is kept at only 40%, so the dive's legs take over.
            float legW = legs.W * (1f - glide * 0.6f);
            Leg(bones[3], bones[4], fwdL, rightL, -1f, legs.LP * legW, legs.LR * legW, legs.LK * legW);
            Leg(bones[5], bones[6], fwdL, rightL, 1f, legs.RP * legW, legs.RR * legW, legs.RK * legW);
        }
        // The dive's legs are set from the pelvis as it has been turned.
        if (glide > 0.01f)
        {
            var fwdG = pelvis.forward;
            var outG = -pelvis.right;
            GlideLeg(bones[3], bones[4], fwdG, outG, glide);
            GlideLeg(bones[5], bones[6], fwdG, -outG, glide * 0.9f);
            // Arches the lower back by up to 12° at a full glide, and puts the chest back again.
            if (lowerSpine != null) lowerSpine.rotation = Quaternion.AngleAxis(-12f * glide, -outG) * lowerSpine.rotation;
            upperSpine.rotation = rootRot;
            upperSpine.position = rootPos;
        }

        // What was written, so the next call can tell whether each bone still holds it.
        for (int i = 0; i < bones.Length; i++)
            if (bones[i] != null) { saved.PostPos[i] = bones[i].localPosition; saved.PostRot[i] = bones[i].localRotation; }
        saved.Valid = true;
    }

    /// <summary>
    /// Folds one leg into the crouch: the thigh is pitched and rolled about where the body faces,
    /// and the shin bends at the knee about the thigh's turned axis.
    /// </summary>
    static void Leg(Transform upper, Transform lower, Vector3 fwd, Vector3 right, float side,
        float pitch, float roll, float knee)
    {
        if (upper == null || lower == null) return;

        // side is −1 for the left leg and +1 for the right, so the roll mirrors between them.
        var joint = Quaternion.AngleAxis(-pitch, right) * Quaternion.AngleAxis(roll * side, fwd);
        upper.rotation = joint * upper.rotation;

        // The knee hinges about the right axis as the thigh's own turn has carried it.
        lower.rotation = Quaternion.AngleAxis(knee, joint * right) * lower.rotation;
    }

    /// <summary>Bows one leg toward the way the body is headed, keeping its length — the thigh ahead and the shin behind, the way the legs go in a run.</summary>
    static void Bend(Transform upper, Transform lower, Vector3 fwd, float amount)
    {
        if (upper == null || lower == null) return;

        var foot = lower.childCount > 0 ? lower.GetChild(0) : null;

        var thigh = lower.position - upper.position;
        var toFwd = Vector3.Slerp(thigh.normalized, fwd, amount * 0.55f);
        upper.rotation = Quaternion.FromToRotation(thigh, toFwd * thigh.magnitude) * upper.rotation;

        if (foot == null) return;
        var shin = foot.position - lower.position;
        var back = Vector3.Slerp(shin.normalized, -fwd, amount * 0.7f);
        lower.rotation = Quaternion.FromToRotation(shin, back * shin.magnitude) * lower.rotation;
    }

    /// <summary>Folds one leg into the belly-down glide: the thigh swings a little outward and the shin trails back behind it, built on where the thigh and shin actually hang.</summary>
    static void GlideLeg(Transform upper, Transform lower, Vector3 fwd, Vector3 outward, float amount)
    {
        if (upper == null || lower == null) return;

        var foot = lower.childCount > 0 ? lower.GetChild(0) : null;

        // The thigh swings out...
        var thigh = lower.position - upper.position;
        var toward = Vector3.Slerp(thigh.normalized, outward, amount * 0.16f);
        // FromToRotation only turns the bone, so the thigh keeps its length.
        upper.rotation = Quaternion.FromToRotation(thigh, toward * thigh.magnitude) * upper.rotation;

        if (foot == null) return;

        // ...and the shin trails back, carrying the foot with it.
        var shin = foot.position - lower.position;
        var onto = Vector3.Slerp(shin.normalized, -fwd, amount * 0.4f);
        lower.rotation = Quaternion.FromToRotation(shin, onto * shin.magnitude) * lower.rotation;
    }

    /// <summary>Finds the hips, the spine, the chest and the legs of a humanoid avatar, cached per avatar.</summary>
    static Saved Get(RigManager rm, Il2CppSLZ.VRMK.Avatar avatar)
    {
        // Keyed by the native object's address, one entry per avatar.
        var key = avatar.Pointer;
        // A cached entry is used only while its hips still exist. Otherwise the bones are looked
        // up again.
        if (_saved.TryGetValue(key, out var found) && found.Bones[0] != null) return found;

        var animator = avatar.animator;
        if (animator == null || !animator.isHuman) return null;

        var bones = new Transform[]
        {
            animator.GetBoneTransform(HumanBodyBones.Hips),
            animator.GetBoneTransform(HumanBodyBones.Spine),
            // The highest chest bone the rig has, falling back to the spine.
            animator.GetBoneTransform(HumanBodyBones.UpperChest)
                ?? animator.GetBoneTransform(HumanBodyBones.Chest)
                ?? animator.GetBoneTransform(HumanBodyBones.Spine),
            // And the legs, bending into the crouch.
            animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg),
            animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg),
            animator.GetBoneTransform(HumanBodyBones.RightUpperLeg),
            animator.GetBoneTransform(HumanBodyBones.RightLowerLeg),
        };
        // Hips and a chest bone distinct from them are required, because the lean turns one about
        // the other.
        if (bones[0] == null || bones[2] == null || bones[2] == bones[0]) return null;
        // With no chest bones, the spine stands in as the chest, so it is dropped from the
        // lower-spine slot and is not turned twice.
        if (bones[1] == bones[2]) bones[1] = null;

        found = new Saved
        {
            Bones = bones,
            PrePos = new Vector3[bones.Length],
            PostPos = new Vector3[bones.Length],
            PreRot = new Quaternion[bones.Length],
            PostRot = new Quaternion[bones.Length],
        };
        _saved[key] = found;
        return found;
    }

    public static void Clear()
    {
        _saved.Clear();
        Local.Reset();
        _inAir = false;
        _held = Vector3.up;
        OverrideUp = null;
        LocalRotation = Quaternion.identity;
        Legs.Reset();
        LocalLegs = default;
        _upGoal = Vector3.up;
        LocalGlide = 0f;
        _glideW = 0f;
        BodyRotation = Quaternion.identity;
    }
}
