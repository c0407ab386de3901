// The player's rig as the game builds it: physics bodies that follow the pelvis, hands that follow
// their controllers, the controller rig with the headset, the art rig and the avatar's bones.
using Il2CppSLZ.Marrow;
using UnityEngine;
using Avatar = Il2CppSLZ.VRMK.Avatar;

namespace HostApp;

/// <summary>
/// Build makes the whole rig once; after that, Tick must run before the physics step and Follow
/// after it, every frame.
/// </summary>
public sealed class Rig
{
    /// <summary>
    /// Heights are measured from the feet: the pelvis is 0.95 m up and the headset 1.65 m up.
    /// </summary>
    public const float PelvisHeight = 0.95f, HeadHeight = 1.65f, FootRadius = 0.15f, WalkSpeed = 3f;
    public const int Layer = 8;   // the player's own layer, kept apart from the level's 0

    public RigManager Manager;
    public PhysicsRig Phys;
    public OpenControllerRig Controllers;
    public BaseController LeftC, RightC;
    public Hand LeftH, RightH;
    public Transform Head;
    public ArtRig Art;
    public Avatar Avatar;
    public Rigidbody Pelvis;
    Vector3? _hung;   // where the pinned hands held the pelvis last step
    /// <summary>
    /// The five bodies that copy the pelvis each frame, with their fixed offsets from it: spine,
    /// chest, head, knee and feet.
    /// </summary>
    readonly (Rigidbody rb, Vector3 off)[] _followers = new (Rigidbody, Vector3)[5];
    readonly Vector3[] _targets = new Vector3[2];   // where each controller was last frame

    public static Rig Build(string name, Vector3 at)
    {
        var r = new Rig();
        var root = new GameObject(name + " [RigManager]");
        root.transform.position = at;
        r.Manager = root.AddComponent<RigManager>();

        var pgo = Child("Physics Rig", root.transform);
        var phys = r.Phys = pgo.AddComponent<PhysicsRig>();
        phys.manager = r.Manager;
        phys.footballRadius = FootRadius;
        r.Manager.physicsRig = phys;
        var torso = phys.torso = pgo.AddComponent<PhysTorso>();
        r.Pelvis = torso.rbPelvis = Body("Pelvis", pgo.transform, at + Vector3.up * PelvisHeight, 30f);
        // The body's collider reaches from the ground to the chest.
        var cap = r.Pelvis.gameObject.AddComponent<CapsuleCollider>();
        // The capsule spans 0.95 m below the pelvis to 0.25 m above it, so its bottom meets the
        // ground and its top is at chest height 1.2 m; direction 1 is the Y axis.
        cap.center = new Vector3(0, -0.35f, 0); cap.radius = 0.2f; cap.height = 1.2f; cap.direction = 1;
        // On layer 8, the body's own collider is skipped by the grounded ray.
        cap.gameObject.layer = Layer;
        int i = 0;
        // Each call takes the next slot in _followers, so there must be exactly five calls, no
        // more.
        Rigidbody Follower(string n, float y, float mass)
        {
            var b = Body(n, pgo.transform, at + Vector3.up * (PelvisHeight + y), mass);
            r._followers[i++] = (b, Vector3.up * y);
            return b;
        }
        torso.rbSpine = Follower("Spine", 0.2f, 10f);
        torso.rbChest = Follower("Chest", 0.4f, 15f);
        torso.rbHead = Follower("Head", 0.7f, 5f);
        phys.rbKnee = Follower("Knee", -0.45f, 6f);
        // The offset FootRadius - PelvisHeight = -0.8 puts the feet body's centre 0.15 m above the
        // ground; ArtRig subtracts footballRadius to find the ground again.
        phys.rbFeet = Follower("Feet", FootRadius - PelvisHeight, 8f);

        var cgo = Child("Controller Rig", root.transform);
        var cr = r.Controllers = cgo.AddComponent<OpenControllerRig>();
        r.Manager.controllerRig = cr;
        r.Head = cr.headset = Child("Headset", cgo.transform).transform;
        // The headset is local to the controller rig, which Follow keeps at the feet, so its
        // height is 1.65 m above the ground.
        r.Head.localPosition = Vector3.up * HeadHeight;
        r.LeftC = cr.leftController = Controller(cgo.transform, true);
        r.RightC = cr.rightController = Controller(cgo.transform, false);
        // Hands are made after the controllers because each hand body starts at its controller's
        // position.
        r.LeftH = phys.leftHand = MakeHand(pgo.transform, r.LeftC);
        r.RightH = phys.rightHand = MakeHand(pgo.transform, r.RightC);

        var ago = Child("Art Rig", root.transform);
        r.Art = phys.artOutput = ago.AddComponent<ArtRig>();
        r.Art.LeftAnimatorHand = Child("Left Hand Pose", ago.transform).AddComponent<HandPoseAnimator>();
        r.Art.RightAnimatorHand = Child("Right Hand Pose", ago.transform).AddComponent<HandPoseAnimator>();

        var vgo = Child("Avatar", root.transform);
        r.Avatar = r.Manager.avatar = vgo.AddComponent<Avatar>();
        r.Avatar._armLength = 0.7f;
        var anim = r.Avatar.animator = vgo.AddComponent<Animator>();
        // Each bone is registered with the animator and recorded in ArtRig.Rest at its rest pose,
        // so ArtOutputLateUpdate can reset it every frame.
        Transform Bone(HumanBodyBones id, string n, Transform parent, Vector3 local)
        {
            var t = Child(n, parent).transform;
            t.localPosition = local;
            // An id of -1 marks a bone that is kept in the rest list but not registered with the
            // animator (the feet).
            if (id != (HumanBodyBones)(-1)) anim.Bones[id] = t;
            r.Art.Rest.Add((t, local, Quaternion.identity));
            return t;
        }
        var hips = Bone(HumanBodyBones.Hips, "Hips", vgo.transform, Vector3.up * PelvisHeight);
        var spine = Bone(HumanBodyBones.Spine, "Spine", hips, Vector3.up * 0.15f);
        var chest = Bone(HumanBodyBones.Chest, "Chest", spine, Vector3.up * 0.15f);
        Bone(HumanBodyBones.UpperChest, "UpperChest", chest, Vector3.up * 0.15f);
        foreach (var (side, x, up, low) in new[] { ("Left", -0.1f, HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg),
                                                   ("Right", 0.1f, HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg) })
        {
            var thigh = Bone(up, side + "UpperLeg", hips, new Vector3(x, -0.05f, 0));
            // Thigh offset 0.05 plus shin 0.43 plus foot 0.42 adds up to 0.90 below the hips,
            // which puts the foot 0.05 m above the ground.
            var shin = Bone(low, side + "LowerLeg", thigh, Vector3.down * 0.43f);
            Bone((HumanBodyBones)(-1), side + "Foot", shin, Vector3.down * 0.42f);
        }
        // The controllers start at chest height, 0.3 m to each side and 0.3 m forward, pointing
        // ahead.
        r.Aim(true, new Vector3(-0.3f, 1.2f, 0.3f), Vector3.forward);
        r.Aim(false, new Vector3(0.3f, 1.2f, 0.3f), Vector3.forward);
        // Teleport runs Follow once, so every body and hand is in place before the first frame.
        r.Teleport(at);
        return r;
    }

    // The controller's pose relative to the feet (world axes) and its forward direction.
    public void Aim(bool left, Vector3? pos, Vector3? dir)
    {
        var t = (left ? LeftC : RightC).transform;
        // A new position cancels any MoveHand still under way for that hand.
        if (pos.HasValue) { t.localPosition = pos.Value; _moves[left ? 0 : 1] = null; }
        if (dir.HasValue) t.localRotation = Quaternion.LookRotation(dir.Value.normalized);
    }

    // Moves a controller to pos over the given seconds, as a real arm does.
    public void MoveHand(bool left, Vector3 pos, float seconds)
    {
        var from = (left ? LeftC : RightC).transform.localPosition;
        // The floor of 1 ms keeps a zero-second move from dividing by zero; such a move finishes
        // on the next Tick.
        _moves[left ? 0 : 1] = (from, pos, 0f, Mathf.Max(seconds, 1e-3f));
    }
    readonly (Vector3 from, Vector3 to, float t, float len)?[] _moves = new (Vector3, Vector3, float, float)?[2];

    // Advances the controllers' moves by one frame.
    public void Tick(float dt)
    {
        for (int i = 0; i < 2; i++)
        {
            if (_moves[i] is not { } m) continue;
            // A 0.1 s move at 90 Hz takes 9 frames; Min clamps the last step, so the Lerp ends
            // exactly at 'to'.
            m.t = Mathf.Min(m.t + dt, m.len);
            Aim(i == 0, Vector3.Lerp(m.from, m.to, m.t / m.len), null);
            // This must come after Aim, which clears the slot; an unfinished move is stored back
            // here.
            _moves[i] = m.t >= m.len ? null : m;
        }
        Walk(dt);
    }

    // The game's locomotion: on the ground the left stick speeds the body up to a walk the way the head faces.
    void Walk(float dt)
    {
        var s = LeftC.Stick;
        // Stick input under 0.15 is a dead zone, and there is no drive unless the body is
        // grounded.
        if (s.magnitude < 0.15f || !Physics.Raycast(Feet + Vector3.up * 0.25f, Vector3.down, out _, 0.45f, ~(1 << Layer), QueryTriggerInteraction.Ignore)) return;
        // A head looking straight up or down flattens f to zero, so w is zero and nothing is
        // added.
        var f = Head.forward; f.y = 0f; f.Normalize();
        // Stick y pushes along the head's flat facing, and x pushes to its right (up × forward is
        // right).
        var w = f * s.y + Vector3.Cross(Vector3.up, f) * s.x;
        float want = Mathf.Clamp01(w.magnitude) * WalkSpeed, along = Vector3.Dot(Pelvis.velocity, w.normalized);
        // Only speed along the walk direction is added, at most 20 m/s² (0.22 m/s per frame),
        // until it reaches 3 m/s at full stick, about 14 frames from rest; faster motion is never
        // slowed.
        if (along < want) Pelvis.velocity += w.normalized * Mathf.Min(want - along, 20f * dt);
    }

    public void Look(Vector3 dir) => Head.localRotation = Quaternion.LookRotation(dir.normalized);

    public Vector3 Feet => Pelvis.position - Vector3.up * PelvisHeight;

    public void Teleport(Vector3 feet)
    {
        Pelvis.position = feet + Vector3.up * PelvisHeight;
        Pelvis.velocity = Vector3.zero;
        // With dt = 0, Follow leaves the pelvis velocity alone and gives the hands the pelvis
        // velocity, zero here.
        Follow(0f);
    }

    // Run after each physics step, as the game's rig does: a hand held to a wall carries the
    // body, every other body follows the pelvis, and each free hand goes to its controller.
    public void Follow(float dt)
    {
        var sum = Vector3.zero; int pinned = 0;
        foreach (var h in new[] { LeftH, RightH })
            if (Pinned(h, out var at)) { sum += at - h.Controller.transform.localPosition + Vector3.up * PelvisHeight; pinned++; }
        if (pinned > 0)
        {
            var want = sum / pinned;
            // The velocity comes from how far the hung pelvis moved since the last step, capped at
            // 15 m/s; on the first pinned step it is measured from the pelvis's current position.
            if (dt > 0f) Pelvis.velocity = Vector3.ClampMagnitude((want - (_hung ?? Pelvis.position)) / dt, 15f);
            Pelvis.position = want;
            _hung = want;
        }
        else _hung = null;
        var p = Pelvis.position; var v = Pelvis.velocity;
        var look = Head.forward; look.y = 0;
        // The yaw follows the head's flat facing; looking straight up or down leaves it at
        // identity.
        var yaw = look.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(look) : Quaternion.identity;
        Pelvis.rotation = yaw;
        Pelvis.angularVelocity = Vector3.zero;
        foreach (var (rb, off) in _followers)
        {
            rb.position = p + off; rb.rotation = yaw; rb.velocity = v; rb.angularVelocity = Vector3.zero;
            // The transform is set as well as the body, so anything reading transforms this frame
            // sees the new place before physics syncs.
            rb.transform.position = rb.position;
        }
        Pelvis.transform.position = p;
        // Keeping the controller rig at the feet is what makes controller local positions relative
        // to the feet.
        Controllers.transform.position = p - Vector3.up * PelvisHeight;
        for (int i = 0; i < 2; i++)
        {
            var h = i == 0 ? LeftH : RightH;
            var c = h.Controller.transform;
            // A free hand moves as its controller moved over the frame.
            var target = c.position; var last = _targets[i];
            // The target is stored even for pinned hands, so a hand that is let go measures its
            // velocity from last frame and not from an old place.
            _targets[i] = target;
            if (Pinned(h, out var at)) { h.rb.velocity = Vector3.zero; continue; }
            // A free hand's velocity is the controller's movement over the frame; with dt = 0 it
            // takes the pelvis velocity.
            h.rb.velocity = dt > 0f ? (target - last) / dt : v;
            h.rb.position = target; h.rb.rotation = c.rotation;
            h.transform.position = target; h.transform.rotation = c.rotation;
        }
    }

    // A hand held by a locked joint (the mod's wall pin) stays where the joint holds it.
    static bool Pinned(Hand h, out Vector3 at)
    {
        at = default;
        var j = h.rb.gameObject.GetComponent<ConfigurableJoint>();
        // A ConfigurableJoint counts as a pin only when its xMotion is Locked.
        if (j == null || j.xMotion != ConfigurableJointMotion.Locked) return false;
        at = j.connectedBody != null ? j.connectedBody.transform.TransformPoint(j.connectedAnchor) : j.connectedAnchor;
        return true;
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Parenting without keeping the world position; Body then sets the world position itself.
        go.transform.SetParent(parent, false);
        return go;
    }

    static Rigidbody Body(string name, Transform parent, Vector3 at, float mass)
    {
        var go = Child(name, parent);
        // Every rig body is on layer 8, out of the grounded ray and apart from the level.
        go.layer = Layer;
        go.transform.position = at;
        var rb = go.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.useGravity = true;
        return rb;
    }

    static BaseController Controller(Transform parent, bool left)
    {
        var c = Child(left ? "Left Controller" : "Right Controller", parent).AddComponent<BaseController>();
        c.Left = left;
        return c;
    }

    static Hand MakeHand(Transform parent, BaseController c)
    {
        var rb = Body(c.Left ? "Hand (left)" : "Hand (right)", parent, c.transform.position, 3f);
        var h = rb.gameObject.AddComponent<Hand>();
        h.rb = rb;
        h.Controller = c;
        return h;
    }
}
