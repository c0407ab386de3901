using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// One of the player's wrists. Owns its wrist line: firing, flying, held state, and its drawn geometry.
/// </summary>
public sealed class WebHand
{
    /// <summary>
    /// SyncMode sends these values as bytes, so reordering them changes what peers read. Holding
    /// (4) is never sent.
    /// </summary>
    public enum Mode : byte { Idle, Flying, Attached, Streaming, Holding }

    public const int MaxStreamBits = 200;
    public const float MaxEndless = 2000f;
    /// <summary>
    /// The trigger counts as held once its axis passes TriggerDown and stays held until it falls to
    /// TriggerUp, so a half-squeeze doesn't flicker.
    /// </summary>
    public const float TriggerDown = 0.55f;
    public const float TriggerUp = 0.2f;
    /// <summary>
    /// Seconds after a fresh grip squeeze during which it still counts as a grab.
    /// </summary>
    public const float GrabWindow = 0.8f;

    public readonly bool Left;
    public readonly WebRope Rope = new();

    public float ReelInput;
    public int AnchorLayer;
    public bool Elastic;

    private WebLineView _view;
    private WebStreamView _stream;
    private float _nextBuzz;
    private GameObject _splat;
    private Vector3 _tip;
    private Vector3 _target;
    private Vector3 _targetNormal;
    private Vector3 _missDir;
    private float _flightLeft;
    private bool _hasTarget;
    private Rigidbody _body;
    private Transform _bodyT;
    private Vector3 _local;
    private bool _kinematic;
    private bool _hadObject;
    private Vector3 _prevHand;
    private Vector3 _prevRel;
    private bool _trigger;
    private bool _zipping;
    private bool _yanked;
    private bool _blockedUntilRelease;
    private bool _byGrip;
    private bool _holdingLoose;
    private bool _sky;
    private bool _endless;
    private Vector3 _endlessDir;
    private float _zipUntil;
    private bool _trigHeld;
    private Vector3 _tipVel;
    private float _travel;
    private float _missTime;
    private float _pressTime;
    private float _stretchTime;
    private WebHand _helper;
    private WebHand _owner;
    private bool _gripWas;
    private bool _gripZip;
    private float _grip;
    private byte _player;
    private byte _pBone;
    private Vector3 _pLocal;
    private bool _slideOff;
    private bool _npc;
    /// <summary>
    /// -1 means no release is pending; any other value is the time the deferred release runs.
    /// </summary>
    private float _releasePendingAt = -1f;
    private readonly DoubleTap _double = new();
    /// <summary>
    /// Starts far in the past so "now - _gripPressAt &lt; GrabWindow" is false before the first
    /// squeeze.
    /// </summary>
    private float _gripPressAt = -10f;
    /// <summary>
    /// Starts far in the past so SyncFlags doesn't report a drop at startup.
    /// </summary>
    private float _killedAt = -10f;

    public WebHand(bool left)
    {
        Left = left;
    }

    // ── Facts read from outside (sync, moves, hand poses, ties) ──
    public Mode State { get; private set; }
    public float Stretch { get; private set; }
    public bool TriggerHeld => _trigger;        // raw hold — combos need value, not the edge
    public bool HeldByGrip => _byGrip;          // held by the grip → opening it lets go
    public Rigidbody StuckBody =>
        State == Mode.Attached && _body != null && !_kinematic && !_sky ? _body : null;
    public Vector3 StuckLocal => _local;

    /// <summary>Ownership of the lingering indicator passes to whoever leaves this hand.</summary>
    public GameObject TakeSplat() { var s = _splat; _splat = null; return s; }
    public bool HoldingOtherLine => State == Mode.Holding;
    /// <summary>
    /// Holding is reported as Attached (2), so a guide hand looks like an attached line to peers.
    /// </summary>
    public byte SyncMode => State == Mode.Holding ? (byte)Mode.Attached : (byte)State;
    /// <summary>
    /// Bit 1: untargeted endless flight. Bit 2: sky anchor while anything is out. Bit 4: killed
    /// within the last 0.6 s.
    /// </summary>
    public byte SyncFlags =>
        (byte)((State == Mode.Flying && _endless && !_hasTarget ? 1 : 0) |
               (_sky && State != Mode.Idle ? 2 : 0) |
               (Time.time - _killedAt < 0.6f ? 4 : 0));  // just dropped

    /// <summary>Who this line is stuck to — wire id, 0 for none.</summary>
    public byte PlayerTarget => State == Mode.Attached ? _player : (byte)0;

    /// <summary>Length of the free (un-wrapped) wire — swing radius for the judder fix.</summary>
    public float FreeLength => State == Mode.Attached ? Rope.FreeLength : 0f;
    /// <summary>How hard the grip is held — lets the escape roll tell throw-back from an ordinary squeeze.</summary>
    public float Grip => _grip;
    /// <summary>The player this anchor is latched to broke loose.</summary>
    public void RippedByTarget()
    {
        // Only a line anchored to a player can be ripped off by that player.
        if (State != Mode.Attached || _player == 0)
            return;
        Release(false);
        Haptics.Pulse(Controller, 0.15f, 1f);
    }

    /// <summary>Outward normal of what we stuck — so cloth hangs away from the wall instead of into it.</summary>
    public Vector3 AnchorNormal => _targetNormal;
    /// <summary>Where the rope actually grips — when the other wrist is this one's hanging guide, the
    /// end that's nearer to the anchor point.</summary>
    public Vector3 AttachPos
    {
        get
        {
            var a = HandPos;
            if (_helper == null || _helper.State != Mode.Holding || State != Mode.Attached)
                return a;
            var b = _helper.HandPos;
            // Whichever hand is nearer the pivot is where the rope grips. For example, a guide 2 m
            // from the pivot beats an anchor hand 5 m away.
            return (b - Rope.Pivot).sqrMagnitude < (a - Rope.Pivot).sqrMagnitude ? b : a;
        }
    }
    /// <summary>The line is stuck to an enemy's body.</summary>
    public bool OnEnemy => State == Mode.Attached && _npc && _body != null;

    // ── Observable geometry ───────────────────────────────────────────────────
    public Il2CppSLZ.Marrow.Hand Hand => Left ? BoneLib.Player.LeftHand : BoneLib.Player.RightHand;
    public BaseController Controller => Left ? BoneLib.Player.LeftController : BoneLib.Player.RightController;

    /// <summary>The hand's true position — the physics hand, present at the wrist whichever
    /// owns the mesh. Used where the fingertip isn't what should count.</summary>
    public Vector3 HandPos
        => Hand is { } h && h != null ? h.transform.position : Vector3.zero;
    /// <summary>The wrist — the slider. The hand is shortened by <c>Prefs.WristOffset</c> along the
    /// aim, so a ray fired here exits wherever the rope visually looks like it leaves and nothing snags
    /// first. Derived from live geometry every read, so any rig works and nothing persists.</summary>
    public Vector3 WristPos
    {
        get
        {
            var hand = Hand;
            if (hand == null)
                return Vector3.zero;
            var dir = Aim.Direction(Controller, Left);
            return hand.transform.position - dir * Prefs.WristOffset;
        }
    }

    /// <summary>True when stuck to static geometry (or tracking a spot there) rather than a body.</summary>
    public bool AnchoredToWorld => State == Mode.Attached && _body == null && !_sky;
    /// <summary>Swinging from something that holds still or far outweighs the player.</summary>
    public bool Swinging => State == Mode.Attached && (_body == null || _kinematic || _body.mass > PlayerBody.Mass * 2f);
    public Vector3 Tip => _tip;
    /// <summary>The whole drawn path as a sparse polyline for sync.</summary>
    public void GetSyncPoints(List<Vector3> into)
    {
        into.Clear();
        if (State == Mode.Attached)
        {
            into.AddRange(Rope.Points);
            return;
        }
        if (State == Mode.Holding && _owner != null && _owner.State == Mode.Attached)
        {
            // The guide draws the anchor's line from the middle of it, not its own tip.
            into.AddRange(_owner.Rope.Points);
            return;
        }
        if (State == Mode.Flying)
        {
            into.Add(_tip);
            return;
        }
        if (State == Mode.Streaming && _stream != null)
        {
            var p = _stream.S.P;
            int n = Mathf.Min(p.Count, 14);
            for (int i = 0; i < n; i++)
                into.Add(p[n > 1 ? Mathf.RoundToInt((float)i * (p.Count - 1) / (n - 1)) : 0]);
        }
    }

    // ── Lifecycle ─────────────────────────────────────────────────────────────
    public void Update(float now, float dt)
    {
        var controller = Controller;
        var hand = Hand;
        if (controller == null || hand == null)
            return;

        _grip = Controls.Grip(controller);
        // The grip amount only feeds this check while idle; once a line is out, 0 is passed.
        bool busy = InputGate.HandBusy(hand, State == Mode.Idle ? _grip : 0f);
        bool pick = InputGate.Holds(hand);
        bool menu = InputGate.MenuFor(Left);

        // Trigger travel, with hysteresis.
        float axis = 0f;
        // If the analog axis can't be read it stays 0, and only the digital button counts.
        try { axis = controller.GetPrimaryInteractionButtonAxis(); } catch { }
        // The threshold depends on the previous frame's state, which gives the hysteresis.
        _trigHeld = controller.GetPrimaryInteractionButton() || axis > (_trigHeld ? TriggerUp : TriggerDown);

        // The trigger fires only where webs are on for this hand; a hold drops what hangs from this wrist.
        bool rawP = Prefs.WebsOn && Prefs.HandAllowed(Left) && _trigHeld;
        if (pick)
            DanglingWebs.DropFromWrist(Left ? 0 : 1);

        // Blocking a punch is not an anchor request. Break an accidental line without arming a second fire.
        if (pick && State != Mode.Idle && State != Mode.Holding && now - _pressTime < 0.45f
                 && !InputGate.HoldsWorld(hand))
        {
            Kill();
            _blockedUntilRelease = true;
            return;
        }

        // Gun or a keep grip owns this hand — and stays shut through the same press,
        // so releasing the grip later doesn't fire.
        if (busy || menu) _blockedUntilRelease = true;
        else if (!rawP) _blockedUntilRelease = false;
        // While blocked, the trigger can't start a press. It can only keep one that was already
        // held.
        if (_blockedUntilRelease && !_trigger)
            rawP = false;

        // Rising edge of the trigger.
        bool pressed = rawP && !_trigger && !_blockedUntilRelease;
        // Falling edge. A menu opening must not read as letting go.
        bool released = !rawP && _trigger && !menu;

        // Stealing a held gun isn't an anchor request either — and a hand already holding a web
        // is mid-use, so it mustn't snatch too.
        if (pressed && State == Mode.Idle && InputGate.Grabbing(hand, _grip))
        {
            pressed = false;
            _blockedUntilRelease = true;   // and the whole hold stays shut until let go
        }
        // While the menu is up, the trigger keeps its last value, so closing the menu doesn't fire
        // or release.
        _trigger = rawP || (menu && _trigger);
        if (menu)
        {
            // A held menu can take three seconds; five frames of that is not a tap or a double-tap.
            _double.Reset();
            _releasePendingAt = -1f;
        }

        // Grip press, with hysteresis — a fresh squeeze opens a short grab window.
        bool gripDown = _grip > 0.6f && !_gripWas;
        // Hysteresis: on above 0.6, off at or below 0.35.
        _gripWas = _grip > (_gripWas ? 0.35f : 0.6f);
        if (gripDown) _gripPressAt = now;
        bool gripCombo = gripDown || (_gripWas && now - _gripPressAt < GrabWindow);

        // The grip reels in a trigger-held line; a line held by the grip lets go when it opens.
        ReelInput = State == Mode.Attached && !_byGrip ? Mathf.Clamp01((_grip - 0.25f) / 0.6f) : 0f;
        // A grip-held line lets go once the grip drops under 0.35, unless the trigger is also
        // held.
        if (State == Mode.Attached && _byGrip && !_gripWas && !_trigger)
        {
            Release(true);
            return;
        }
        if (State == Mode.Holding)
        {
            // A fresh trigger press ends the hold so the code below can fire a new shot.
            bool keep = _owner != null && _owner.State == Mode.Attached && _gripWas && !pick && !pressed;
            if (!keep) { StopHolding(); }
            else
            {
                DrawHolding(dt);
                // Another tap may be needed to take over, or let go, from here.
                if (!pressed)
                    return;
            }
        }
        // A fresh grip near a line takes hold of it.
        else if (gripCombo && !pick && !menu && State == Mode.Idle && !_holdingLoose && !WallMoves.Stuck(Left))
        {
            // On a wall the reach is shorter: climbing past a hanging line is not a grab.
            if (Prefs.TwoHands.Value && TryGrabOtherLine())
                return;
            // Reach in metres around the hand.
            if (Prefs.GrabWebs.Value && TryGrabHanging(WallMoves.OnWall(hand) ? 0.1f : 0.3f))
                return;
        }
        if (_holdingLoose)
        {
            // A loose hold ends when the grip opens, a line goes out, or the hand picks something
            // up.
            if (!_gripWas || State != Mode.Idle || pick)
            {
                DanglingWebs.ReleaseHeld(Left ? 0 : 1);
                _holdingLoose = false;
            }
        }

        if (State != Mode.Idle && State != Mode.Holding && InputGate.HoldsWorld(hand))
        {
            // The hand holds something in the world — let the line go.
            Release(boost: false);
            return;
        }
        // The hand grabs what the line is stuck to — let go.
        if (State == Mode.Attached && pick && _body != null && !_kinematic
            && Vector3.Distance(HandPos, Rope.Pivot) < 1.5f)
        {
            Release(boost: false);
            return;
        }

        if (pressed && !busy)
        {
            // _double.Press runs on every press so the tap history stays current. A zip also needs
            // a release pending from a quick first tap.
            bool zip = _double.Press(now) && State is Mode.Attached or Mode.Flying && _releasePendingAt >= 0f;
            if (zip)
            {
                // Cancel the pending release and instead zip.
                _releasePendingAt = -1f;
                StartZip();
            }
            else
            {
                // Fresh shot — drop whatever is currently out/drawn.
                if (State != Mode.Idle)
                {
                    // Release counts a cut when the trigger is held; clearing it here keeps a
                    // re-fire from counting as one.
                    _trigger = false;      // let Release know it wasn't a cut
                    Release(boost: false);
                    _trigger = true;
                }

                // Squeezing the grip while firing makes the line zip as soon as it attaches.
                _gripZip = Prefs.GripZip.Value && _grip > 0.6f && !busy;
                Fire();
            }
            _pressTime = now;
        }

        // A grip-zip or zip in flight survives letting go of the trigger.
        bool zipInFlight = State == Mode.Flying && (_gripZip || _zipping);
        if (released && State != Mode.Idle && !zipInFlight)
        {
            // A tap shorter than 0.25 s waits one double-tap window before releasing, so a second
            // tap can turn it into a zip.
            if (now - _pressTime < 0.25f && !_zipping)
                _releasePendingAt = now + _double.Window;       // maybe a double-tap
            else if (!_zipping)
                LetGoOrHold();
        }

        if (_releasePendingAt >= 0f && now >= _releasePendingAt)
        {
            _releasePendingAt = -1f;
            // If the trigger came back down in the meantime, the line stays.
            if (!_trigger && !_zipping && !_gripZip)
                LetGoOrHold();
        }

        // Runs after input handling so a line fired or released this frame moves this frame.
        if (State == Mode.Flying) Fly(dt);
        else if (State == Mode.Streaming) Pour(dt);

        Draw(dt);
    }

    // ── Firing ────────────────────────────────────────────────────────────────
    private void Fire()
    {
        var controller = Controller;
        var from = WristPos;
        var dir = Aim.Direction(controller, Left);
        float range = Prefs.Range;
        _missDir = dir;

        // A second shot from the same wrist picks up whatever was parked there before it flies off.
        DanglingWebs.DropFromWrist(Left ? 0 : 1);

        // Enemies first, then the world with aim assist.
        _hasTarget = EnemyAim.Find(from, dir, out var hit) || Cast.Aim(from, dir, range, Prefs.AimAssist, out hit);
        _sky = false;
        _endless = false;
        if (_hasTarget)
            SetTarget(hit);
        else
        {
            _body = null;
            _player = 0;
            // Aimed at nothing: depending on the setting, hang from a spot in the sky,
            // pour an endless line, or let it fall.
            var mode = Prefs.Sky.Value;
            // Aiming steeper than about 0.25 downward never hangs from the sky.
            if (mode == SkyWebMode.AimAtTarget && dir.y > -0.25f)
                AimAtSky(from, dir);
            else if (mode != SkyWebMode.PourAndFall)
            {
                _endless = true;
                _endlessDir = dir;
            }
        }

        // Whatever was drawn from the last shot is discarded before the new view is made.
        _view?.Destroy();
        _view = null;
        _stream?.Destroy();
        _stream = null;
        // Starts 5 cm ahead of the wrist.
        _tip = from + dir * 0.05f;

        // Tip launches with the hand.
        var rb = Hand != null ? Hand.rb : null;
        var hv = rb != null ? rb.velocity : PlayerBody.Velocity;
        // Launch speed is capped at 75 plus the hand's own velocity. For example, WebSpeed 120
        // with the hand moving 3 m/s along the aim gives 78.
        _tipVel = dir * Mathf.Min(Prefs.WebSpeed, 75f) + hv;
        _travel = 0f;
        _missTime = 0f;
        _flightLeft = range;
        _zipping = _yanked = false;
        _stretchTime = 0f;

        // A target or an endless pour flies as a strand; anything else pours as a falling stream.
        if (_hasTarget || _endless)
        {
            State = Mode.Flying;
            _view = new WebLineView(Prefs.LineWidth);
            // Unspool from the wrist; the leading tip rides the muzzle anyway.
            _view.Strand.Init(_tip, from, 0.1f);
            // One first impulse at the tip. After that the length constraint transfers motion and
            // the lazy-end bias keeps the packed strand spaced and fringed on screen.
            _view.Strand.Wobble(Vector3.Cross(dir, Vector3.up).normalized + Vector3.up * 0.3f, 0.03f,
                Environment.TickCount);
        }
        else
        {
            State = Mode.Streaming;
            _stream = new WebStreamView(Prefs.LineWidth);
            _stream.S.Begin(_tip, _tipVel);
        }

        WebAudio.Thwip(from, 0.9f);
        Haptics.Pulse(controller, 0.06f, 0.5f);
        // Animate the real claw, not just the shot sound.
        HandPoses.Shot(Left);
        Stats.Shots++;
    }

    private void SetTarget(RaycastHit hit)
    {
        _hasTarget = true;
        _slideOff = false;
        _sky = false;
        _body = null;
        _bodyT = null;
        _hadObject = false;
        _npc = false;
        _player = 0;
        _target = hit.point;
        AnchorLayer = hit.collider.gameObject.layer;
        _targetNormal = hit.normal;

        var rb = hit.collider.attachedRigidbody;
        if (rb != null)
        {
            _body = rb;
            _bodyT = rb.transform;
            _kinematic = rb.isKinematic;
            _npc = Moves.EnemyRoot(rb) != null;
            _local = _bodyT.InverseTransformPoint(hit.point);
            _player = Net.PlayerAt(rb, hit.point, out _pBone, out _pLocal);   // every player is stuckable
            // 255 is treated as an unknown player. The line must not stick, so Attach will drop it
            // instead.
            if (_player == 255)
            {
                _player = 0;    // an unknown player — nothing to anchor to
                _slideOff = true;                                   // ...and the line must not stick to it
            }
        }
        else
        {
            // No rigidbody: follow the collider's own transform, so a moving part still carries the anchor.
            _bodyT = hit.collider.transform;
            _local = _bodyT.InverseTransformPoint(hit.point);
            // A collider with no rigidbody is treated as immovable, so no force is applied to it.
            _kinematic = true;
        }

        // Records that a transform is followed, so its later disappearance releases the line.
        _hadObject = _bodyT != null;
    }

    private void AimAtSky(Vector3 from, Vector3 dir)
    {
        // Somewhere it can hang from: a point along the aim, raised well above the wrist.
        // A surface on the way wins.
        float len = Mathf.Clamp(Prefs.SkyWebLength, 10f, 150f);
        var tgt = from + dir * len;
        // Raises the point to at least 45% of the length above the wrist. For example, a 100 m
        // level shot hangs from at least 45 m up. This also keeps d at 4.5 m or more, so the
        // division below is safe.
        tgt.y = Mathf.Max(tgt.y, from.y + len * 0.45f);
        var to = tgt - from;
        float d = to.magnitude;
        if (Cast.Ray(from, to / d, d, out var hit, false))
        {
            SetTarget(hit);
            return;
        }
        _hasTarget = true;
        _sky = true;
        _body = null;
        _bodyT = null;
        _hadObject = false;
        _npc = false;
        _kinematic = true;
        _player = 0;
        // Hangs off the point in the air.
        _target = tgt;
        _local = Vector3.zero;
        // Faces back toward the wrist, since there is no surface.
        _targetNormal = -to / d;
        AnchorLayer = 0;
    }

    /// <summary>
    /// A deactivated object counts as gone, just like a destroyed one.
    /// </summary>
    private static bool Gone(Transform t) => t == null || !t.gameObject.activeInHierarchy;

    /// <summary>Where the target point is right now — follow a moving body.</summary>
    private Vector3 TargetNow => _bodyT != null ? _bodyT.TransformPoint(_local) : _target;

    // ── Per-frame ─────────────────────────────────────────────────────────────
    private void Fly(float dt)
    {
        float step = Prefs.WebSpeed * dt;
        var from = HandPos;

        if (_hasTarget)
        {
            var goal = TargetNow;
            // The target vanished mid-flight.
            if (_hadObject && Gone(_bodyT))
            {
                Release(false);
                return;
            }
            _tip = Vector3.MoveTowards(_tip, goal, step);
            // Arrives within 1 cm.
            if ((_tip - goal).sqrMagnitude < 0.0001f)
            {
                Attach(goal);
                return;
            }
        }
        else if (_endless)
        {
            // Poured overhead. Every step is ray-checked so a surface arrives on its own,
            // and past the cap it hangs clean until the trigger lets go.
            if (_travel >= MaxEndless && !_trigger)
            {
                FlyOff();
                return;
            }
            if (_travel < MaxEndless)
            {
                // Moves at least 20 m/s even with a slow WebSpeed setting.
                var seg = _endlessDir * Mathf.Max(step, 20f * dt);
                float len = seg.magnitude;
                if (Cast.Ray(_tip, _endlessDir, len, out var hit, false))
                {
                    SetTarget(hit);
                    _tip = hit.point;
                    _view.Strand.SetLength(Vector3.Distance(_tip, from) * 1.02f);
                    Attach(TargetNow);
                    return;
                }
                _tip += seg;
                _travel += len;
            }
            _view.Strand.SetLength(Mathf.Max(_travel, Vector3.Distance(_tip, from)) * 1.01f);
            return;
        }
        else
        {
            // Missed — it keeps its launch velocity, then gravity takes it.
            _missTime += dt;
            // Gravity plus about 60% per second of drag.
            _tipVel += Physics.gravity * dt;
            _tipVel *= 1f - 0.6f * dt;
            var seg = _tipVel * dt;
            float len = seg.magnitude;
            // Skips the ray for a near-zero step, which can't be normalised.
            if (len > 0.0001f && Cast.Ray(_tip, seg / len, len, out var hit, false))
            {
                // A surface came up under it before it died — stick instead of dropping.
                SetTarget(hit);
                _tip = hit.point;
                Attach(TargetNow);
                return;
            }
            _tip += seg;
            _travel += len;
            // Dies after SkyWebLength of travel or 1.4 s of falling.
            if (_travel >= Prefs.SkyWebLength || _missTime > 1.4f)
            {
                DropFlying();
                return;
            }
            // Up, off and away - but no longer than it really is, or it reads as a ghost line.
            _view.Strand.SetLength(Mathf.Max(_travel * 1.02f, Vector3.Distance(_tip, from)));
            return;
        }

        _view.Strand.SetLength(Vector3.Distance(_tip, from) * 1.03f);
    }

    private void Pour(float dt)
    {
        if (_stream == null)
        {
            State = Mode.Idle;
            return;
        }
        var s = _stream.S;
        var wrist = WristPos;

        // Step at no more than a thirtieth of a second.
        dt = Mathf.Min(dt, 1f / 30f);
        if (_trigger)
        {
            var controller = Controller;
            var dir = Aim.Direction(controller, Left);
            var h = Hand;
            var hv = h != null && h.rb != null ? h.rb.velocity : PlayerBody.Velocity;
            s.Emit(wrist + dir * 0.02f, dir * Mathf.Min(Prefs.WebSpeed, 75f) + hv,
                Physics.gravity, dt);
            HandPoses.Shot(Left);
            // A short buzz every so often while it flows.
            if (Time.time >= _nextBuzz)
            {
                _nextBuzz = Time.time + 0.12f;
                Haptics.Pulse(controller, 0.05f, 0.18f);
            }
        }
        s.Step(dt, Physics.gravity);

        // Struck — become a line stuck to whatever it just hit.
        if (s.HeadJustStuck && s.Age < 1.4f && s.HeadTravel <= Prefs.SkyWebLength + 2f)
        {
            var seg = s.HeadHit - s.HeadFrom;
            float len = seg.magnitude;
            // Recasts along the head's last segment, 0.2 m further, to get a RaycastHit for
            // SetTarget.
            if (len > 0.001f && Cast.Ray(s.HeadFrom, seg / len, len + 0.2f, out var hit, false))
            {
                _stream.Destroy();
                _stream = null;
                SetTarget(hit);
                _tip = hit.point;
                _view = new WebLineView(Prefs.LineWidth);
                _view.Strand.Init(_tip, wrist, Vector3.Distance(_tip, wrist));
                Attach(TargetNow);
                return;
            }
        }

        // Keep it light: split off the oldest part so it keeps falling on its own.
        if (s.Count > MaxStreamBits)
            WebStreams.AddPiece(s.SplitOldest(MaxStreamBits / 2), Prefs.LineWidth);
    }

    private void LetGoOfStream()
    {
        if (_stream != null)
        {
            WebStreams.Add(_stream);
            _stream = null;
        }
        State = Mode.Idle;
        _releasePendingAt = -1f;
    }

    /// <summary>An endless pour that never found anything: hands the line over to fly away.</summary>
    private void FlyOff()
    {
        if (_view != null)
        {
            DanglingWebs.FlyAway(_view, _endlessDir * Mathf.Max(Prefs.WebSpeed, 40f));
            _view = null;
        }
        _endless = false;
        State = Mode.Idle;
        _releasePendingAt = -1f;
    }

    private void DropFlying()
    {
        // Keep the momentum of the spot it had reached instead of stopping dead.
        if (_view != null)
        {
            var s = _view.Strand;
            // The floor of 1/120 s keeps a zero frame time from dividing by zero.
            float dt = Mathf.Max(Time.deltaTime, 1f / 120f);
            s.Prev[0] = s.P[0] - _tipVel * dt;
            // Rebuilds each point's previous position so its velocity runs from the tip's velocity
            // at the start to its own at the far end, damped by 20%. The wrist end is left
            // untouched.
            for (int i = 1; i < s.Count - 1; i++)
            {
                float t = (float)i / (s.Count - 1);
                var vi = (s.P[i] - s.Prev[i]) / dt;
                vi = Vector3.Lerp(_tipVel, vi, t) * 0.8f;
                s.Prev[i] = s.P[i] - vi * dt;
            }
            DanglingWebs.Add(_view, null, null, Vector3.zero, null);
            _view = null;
        }
        State = Mode.Idle;
        _releasePendingAt = -1f;
    }

    private void Attach(Vector3 at)
    {
        // The target was an unknown player, so the line falls instead of sticking.
        if (_slideOff)
        {
            _slideOff = false;
            DropFlying();
            return;
        }
        _byGrip = false;                 // a fresh throw is the trigger's again
        var from = HandPos;
        float straight = Vector3.Distance(from, at);
        // The rope is never shorter than 0.5 m.
        Rope.Reset(at, Mathf.Max(straight, 0.5f));
        State = Mode.Attached;
        _prevHand = from;
        // Resets the yank baseline so the first physics step doesn't read a jump.
        _prevRel = from - PlayerBody.Chest;

        if (_splat != null)
            UnityEngine.Object.Destroy(_splat);
        _splat = _sky ? null : WebLook.PlaceSplat(at, _targetNormal, _bodyT, 0.3f);
        _endless = false;
        if (!_sky)
            WebAudio.Splat(at, 0.4f);

        Haptics.Pulse(Controller, 0.08f, 0.8f);                 // a hard seat, felt
        if (_body != null && !_kinematic)
        {
            Stats.Grabs++;
            Net.Own(_body);
        }
        Stats.Catches++;
        if (_gripZip)
        {
            _gripZip = false;
            StartZip();
            Stats.GripZips++;
        }
        else if (_zipping)
            _zipUntil = Time.time + 4f;
    }

    /// <summary>The wrist this one latches onto to share a line - the other hand.</summary>
    private WebHand Other => Left ? Core.Right : Core.Left;

    /// <summary>Become the second hand on the other wrist's stuck line.</summary>
    private bool TryGrabOtherLine()
    {
        var o = Other;
        // A line takes only one helper.
        if (o == null || o.State != Mode.Attached || o._helper != null)
            return false;

        var from = HandPos;
        var pivot = o.Rope.Pivot;
        var oh = o.HandPos;
        // Only close to the other line.
        if (!NearLine(o, from, 0.35f))
            return false;

        // Grabbing nearer the anchor than the other hand shortens the line to this grip.
        float mine = Vector3.Distance(pivot, from);
        if (mine < Vector3.Distance(pivot, oh))
        {
            // For example, wrapped 3 m with this hand 2 m from the pivot gives 5 m, but never less
            // than wrapped plus 0.4 m.
            o.Rope.Length = Mathf.Max(o.Rope.WrappedLength + mine, o.Rope.WrappedLength + 0.4f);
        }

        _owner = o;
        o._helper = this;
        State = Mode.Holding;

        _view?.Destroy();
        _view = new WebLineView(Prefs.LineWidth * 0.9f);
        // Drawn from the other hand to this one.
        _view.Strand.Init(oh, from, Vector3.Distance(oh, from) * 1.05f);
        Haptics.Pulse(Controller, 0.06f, 0.6f);
        Stats.TwoHanded++;
        return true;
    }

    /// <summary>Is this point near the attach point-to-hand segment? Shared by the grab and its preview.</summary>
    private static bool NearLine(WebHand o, Vector3 p, float radius)
    {
        var a = o.Rope.Pivot;
        var b = o.HandPos - a;
        // Projects onto the pivot–hand segment. The floor avoids dividing by zero when the hand is
        // on the pivot.
        float t = Mathf.Clamp01(Vector3.Dot(p - a, b) / Mathf.Max(b.sqrMagnitude, 0.0001f));
        return Vector3.Distance(p, a + b * t) <= radius;
    }

    /// <summary>Take a line hanging unfired, or hold a loose pinned one, close to this hand.</summary>
    private bool TryGrabHanging(float reach)
    {
        var from = HandPos;
        if (DanglingWebs.TakePinned(from, reach, out var view, out var pivot, out float wraps, out var splat))
        {
            _view?.Destroy();
            _stream?.Destroy();
            _stream = null;
            if (_splat != null)
                UnityEngine.Object.Destroy(_splat);
            _view = view;
            _splat = splat;
            view.Fade = 1f;
            // Both ends must hold still here, or a twitch at this hand reads as a swing.
            view.Strand.PinStart = true;
            view.Strand.PinEnd = true;
            _body = null;
            _bodyT = null;
            _hadObject = false;
            _kinematic = true;
            _npc = false;
            _player = 0;
            _hasTarget = true;
            _target = pivot;
            _targetNormal = Vector3.up;     // no surface to hang away from
            _sky = false;
            _endless = false;
            // The length is the largest of the stored wrap length, the straight distance, and 0.5
            // m.
            Rope.Reset(pivot, Mathf.Max(Mathf.Max(wraps, Vector3.Distance(pivot, from)), 0.5f));
            State = Mode.Attached;
            _byGrip = true;
            _gripZip = false;
            _zipping = false;
            _yanked = false;
            _releasePendingAt = -1f;
            _stretchTime = 0f;
            _prevHand = from;                       // hand velocity must not snap on the hand swap
            _prevRel = from - PlayerBody.Chest;
            Haptics.Pulse(Controller, 0.06f, 0.6f);
            Stats.Regrabs++;
            return true;
        }
        if (DanglingWebs.HoldLoose(from, reach, Left ? 0 : 1))
        {
            _holdingLoose = true;
            Haptics.Pulse(Controller, 0.04f, 0.4f);
            return true;
        }
        return false;
    }

    private void DrawHolding(float dt)
    {
        if (_view == null || _owner == null)
            return;
        var owner = _owner;
        var a = owner.AttachPos;
        // If this hand is the grip nearer the anchor, the strand runs from it to the owner's hand
        // instead.
        var b = (a == HandPos) ? owner.HandPos : HandPos;

        var s = _view.Strand;
        s.StartPin = a;
        s.EndPin = b;
        // 5% plus 2 cm of slack so the strand sags instead of pulling straight.
        s.SetLength(Vector3.Distance(a, b) * 1.05f + 0.02f);
        s.Simulate(dt, Physics.gravity, 3f, 4);
        _view.Draw(null);
    }

    private void StopHolding()
    {
        // Give the anchor back the length it had — slack was only the hand approaching.
        if (_owner != null && _owner.State == Mode.Attached)
            _owner.Rope.Length = Mathf.Max(_owner.Rope.Length,
                _owner.Rope.WrappedLength + Vector3.Distance(_owner.Rope.Pivot, _owner.HandPos));
        // Only clears the link if it still points here.
        if (_owner != null && ReferenceEquals(_owner._helper, this))
            _owner._helper = null;
        _owner = null;
        _view?.Destroy();
        _view = null;
        if (State == Mode.Holding)
            State = Mode.Idle;
    }

    /// <summary>We hold the anchor line and the other hand let go: carry on alone with it.</summary>
    private void TakeOver(WebHand from)
    {
        _view?.Destroy();
        Rope.Points.Clear();
        Rope.Points.AddRange(from.Rope.Points);
        Rope.CopySidesFrom(from.Rope);
        // At least long enough to reach this hand.
        Rope.Length = Mathf.Max(from.Rope.Length, from.Rope.WrappedLength + Vector3.Distance(from.Rope.Pivot, HandPos));
        _byGrip = true;                  // the grip still has to open to let it go
        _view = from._view;
        _splat = from._splat;
        _body = from._body;
        _bodyT = from._bodyT;
        _local = from._local;
        _kinematic = from._kinematic;
        _hadObject = from._hadObject;
        _npc = from._npc;
        _player = from._player;
        _pBone = from._pBone;
        _pLocal = from._pLocal;
        _target = from._target;
        _targetNormal = from._targetNormal;
        _sky = from._sky;
        AnchorLayer = from.AnchorLayer;
        _prevHand = HandPos;         // hand-swap must not read as a yank
        _prevRel = HandPos - PlayerBody.Chest;
        _zipping = false;
        _yanked = false;
        _stretchTime = 0f;
        _releasePendingAt = -1f;
        _owner = null;
        _helper = null;
        State = Mode.Attached;
        // Nulling these on the old hand keeps its later Release or Kill from freeing what this
        // hand now uses.
        from._view = null;      // keep it — we're swinging on it now
        from._splat = null;
        from._helper = null;
        from._owner = null;
        from.State = Mode.Idle;
        from._zipping = false;
        from._releasePendingAt = -1f;
        from._byGrip = false;
        Haptics.Pulse(Controller, 0.05f, 0.5f);
    }

    private void LetGoOrHold()
    {
        // Releasing the trigger with the grip squeezed keeps the line, now held by the grip. Sky
        // anchors always let go.
        if (State == Mode.Attached && !_sky && _grip > 0.6f)
        {
            _byGrip = true;
            _releasePendingAt = -1f;
            Haptics.Pulse(Controller, 0.04f, 0.4f);
            return;
        }
        Release(boost: true);
    }

    private void StartZip()
    {
        _zipping = true;
        _zipUntil = Time.time + 4f;
        WebAudio.Zip(HandPos);
        Net.Event(WebEventData.Zip, HandPos);
        Haptics.Pulse(Controller, 0.15f, 0.9f);   // pull
        Stats.Zips++;
    }

    /// <summary>Let go of the line. <paramref name="boost"/> adds the swing release boost.</summary>
    public void Release(bool boost)
    {
        if (State == Mode.Idle)
            return;

        // A dropped line is a cut; zip or a released grip ending it isn't.
        if (!boost && _trigger)
            Stats.Cut++;
        if (State == Mode.Holding)
        {
            StopHolding();
            return;
        }
        _gripZip = false;
        // A guide still gripping inherits the line. During a zip it is dropped instead.
        if (State == Mode.Attached && _helper != null && _helper.State == Mode.Holding && _helper._gripWas && !_zipping)
        {
            _helper.TakeOver(this);
            return;
        }
        if (State == Mode.Flying && _endless && !_hasTarget) { FlyOff(); return; }
        if (State == Mode.Flying && !_hasTarget) { DropFlying(); return; }
        if (State == Mode.Streaming) { LetGoOfStream(); return; }

        bool attached = State == Mode.Attached;
        // The boost only applies to airborne swings from something heavy or fixed.
        if (attached && boost && Swinging && !PlayerBody.Grounded)
            PlayerBody.AddVelocity(RopeConstraint.ReleaseBoost(PlayerBody.Velocity, Prefs.SwingAssist));

        if (_view != null)
        {
            // A stuck line hangs on along the same path it was wrapped on.
            var fixedPath = attached && !_sky ? new List<Vector3>(Rope.Points) : null;
            // The body it was stuck to carries it on — a web goes where what held it goes,
            // not stays where it was left.
            Rigidbody keep = attached && _body != null && !_kinematic ? _body : null;
            DanglingWebs.Add(_view, fixedPath, keep, _local, _splat);
            _view = null;
            _splat = null;
        }
        if (attached)
            WebAudio.Snap(HandPos);

        _byGrip = false;
        State = Mode.Idle;
        _zipping = false;
        _releasePendingAt = -1f;
    }

    /// <summary>Drop everything without the snap — for round-end cleanup.</summary>
    public void Kill()
    {
        // Only stamps when something was out, so SyncFlags bit 4 means a real drop.
        if (State != Mode.Idle)
            _killedAt = Time.time;
        _byGrip = false;
        if (State == Mode.Holding)
            StopHolding();
        _gripZip = false;
        _view?.Destroy();
        _view = null;
        _stream?.Destroy();
        _stream = null;
        if (_splat != null)
            UnityEngine.Object.Destroy(_splat);
        _splat = null;
        State = Mode.Idle;
        _zipping = false;
    }

    private void Draw(float dt)
    {
        _stream?.Draw(_trigger ? WristPos : (Vector3?)null);
        if (_view == null)
            return;

        var end = WristPos;
        var s = _view.Strand;
        if (State == Mode.Flying)
        {
            s.StartPin = _tip;
            s.EndPin = end;
            s.Step(dt, Physics.gravity * 0.3f, 3f, 6);
            _view.Draw(null);
            return;
        }
        if (State == Mode.Attached)
        {
            // Ends where the rope grips, if the other hand holds it there.
            var grip = AttachPos;
            // Moves the end only when the grip is more than 1 mm from this hand.
            if ((grip - HandPos).sqrMagnitude > 1e-6f)
                end = grip;
            s.StartPin = Rope.Pivot;
            s.EndPin = end;
            s.SetLength(Rope.FreeLength);
            s.Simulate(dt, Physics.gravity, 2f, 8);
            _view.Draw(Rope.Points);
        }
    }

    public void FixedUpdate(float dt)
    {
        if (State != Mode.Attached)
            return;

        var hand = AttachPos;
        if (_hadObject && Gone(_bodyT))
        {
            Release(false);
            return;
        }
        if (_bodyT != null)
            Rope.MoveAnchor(_bodyT.TransformPoint(_local));

        bool moving = _body != null && !_kinematic;
        // Wrapping only happens around static, non-player anchors.
        if (!moving && _player == 0 && Prefs.WrapAroundBuildings)
            Rope.UpdateWraps(_prevHand, hand, Cast.StaticLine);

        if (_zipping)
        {
            Rope.Length -= Prefs.ZipSpeed * dt;
            // Zipped into an enemy or a player: strike it and let go.
            if ((_npc || _player != 0) && _body != null && Prefs.WebStrike.Value
                && Vector3.Distance(hand, Rope.Pivot) < 1.6f)
            {
                if (_player != 0)
                    Moves.StrikePlayer((byte)(_player - 1), _body, Rope.Pivot, PlayerBody.Velocity);
                else
                    Moves.Strike(_body, Rope.Pivot, PlayerBody.Velocity);
                Release(false);
                return;
            }
            // Arrived, or out of time: a small hop up and let go. A zip into an enemy or a player ends in the strike above.
            if (Time.time > _zipUntil || (!_npc && _player == 0 && Vector3.Distance(hand, Rope.Pivot) < 2.2f) || (Rope.FreeLength <= 1.2f && !((_npc || _player != 0) && Prefs.WebStrike.Value)))
            {
                var v = PlayerBody.Velocity;
                // Cancels any downward speed, then hops. For example, SwingAssist 1 gives 6 m/s
                // up.
                PlayerBody.AddVelocity(Vector3.up * (4f * Prefs.SwingAssist + 2f) - new Vector3(0f, Mathf.Min(v.y, 0f), 0f));
                Release(false);
                return;
            }
        }
        else if (ReelInput > 0f)
            Rope.Length = Mathf.Max(Rope.WrappedLength + 0.8f, Rope.Length - Prefs.ReelSpeed * ReelInput * dt);

        // Hand velocity relative to the chest — a sharp pull toward the body is a yank.
        var rel = hand - PlayerBody.Chest;
        var relVel = (rel - _prevRel) / dt;
        _prevRel = rel;
        if (moving || _player != 0)
        {
            var toPivot = (Rope.Pivot - hand).normalized;
            if (Yank.Detect(relVel, toPivot, 2.2f))
            {
                // Shortens by how fast the hand pulls toward the body, never below 1 m.
                Rope.Length = Mathf.Max(1f, Rope.Length - Vector3.Dot(relVel, -toPivot) * dt * Prefs.YankStrength);
                if (!_yanked)
                {
                    _yanked = true;
                    Stats.Yanks++;
                    WebAudio.Zip(hand);
                    Net.Event(WebEventData.Zip, hand);
                }
            }
            if (_yanked && Vector3.Distance(Rope.Pivot, hand) < 1.3f && Prefs.AutoCatch)
            {
                Release(false);
                return;
            }
        }

        Stretch = Vector3.Distance(hand, Rope.Pivot) - Rope.FreeLength;
        // An elastic line skips the rigid solver and acts as a band, except on movable bodies or
        // while zipping.
        if (Elastic && !_zipping && !moving)
        {
            // Stretched past 9 m, the band snaps.
            if (Stretch > 9f)
            {
                Release(false);
                Stats.Snapped++;
                return;
            }
            PlayerBody.AddVelocity(Slingshot.Band(hand, Rope.Pivot, Rope.FreeLength, dt));
            _stretchTime = 0f;
            _prevHand = hand;
            return;
        }

        var playerVel = PlayerBody.Velocity;
        var anchorVel = moving ? _body.GetPointVelocity(Rope.Pivot) : Vector3.zero;
        float invPlayer = 1f / PlayerBody.Mass;
        // The mass floor of 0.05 keeps tiny bodies from getting huge inverse masses.
        float invBody = moving ? 1f / Mathf.Max(_body.mass, 0.05f) : 0f;
        // A player anchor is treated as weighing the same as this player.
        if (_player != 0)
            invBody = invPlayer;
        if (_zipping)
            invBody = Mathf.Min(invBody, invPlayer * 0.25f);

        if (RopeConstraint.Solve(hand, Rope.Pivot, Rope.FreeLength, playerVel, anchorVel, invPlayer, invBody,
                Prefs.Stiffness, 8f, 0.05f, out var playerDv, out var bodyDv))
        {
            PlayerBody.AddVelocity(Vector3.ClampMagnitude(playerDv, Prefs.MaxCatchPerStep));
            if (moving && _player == 0 && bodyDv.sqrMagnitude > 0f)
            {
                Net.Own(_body);
                // The velocity change is capped at 12 and applied as an impulse, so it scales with
                // mass.
                _body.AddForceAtPosition(Vector3.ClampMagnitude(bodyDv, 12f) * _body.mass, Rope.Pivot, ForceMode.Impulse);
            }

            // Held overstretched too long, or far too much at once: it snaps.
            float over = Vector3.Distance(hand, Rope.Pivot) - Rope.FreeLength;
            // Snaps after 0.6 s stretched more than 1.2 m, or at once past 4 m; a zip reels ahead of the player, so not then.
            _stretchTime = over > 1.2f ? _stretchTime + dt : 0f;
            if (!_zipping && (_stretchTime > 0.6f || over > 4f))
            {
                Release(false);
                Stats.Snapped++;
                return;
            }

            // Swing assist only applies in the air, on fixed anchors or bodies heavier than the
            // player.
            if (!PlayerBody.Grounded && (!moving || _body.mass > PlayerBody.Mass))
                PlayerBody.AddVelocity(RopeConstraint.SwingAssist(hand, Rope.Pivot, PlayerBody.Velocity, Prefs.SwingAssist, dt));
        }

        if (_zipping)
        {
            var dir = (Rope.Pivot - hand).normalized;
            float along = Vector3.Dot(PlayerBody.Velocity, dir);
            if (along < Prefs.ZipSpeed)
                PlayerBody.AddVelocity(dir * Mathf.Min(Prefs.ZipSpeed - along, 60f * dt) + Vector3.up * (9.81f * dt * 0.6f));
        }
        _prevHand = hand;
    }

    /// <summary>The bone of the player this line is stuck to.</summary>
    public byte PlayerBone => _pBone;
    /// <summary>Where it grips, in that bone's space.</summary>
    public Vector3 PlayerLocal => _pLocal;
}
