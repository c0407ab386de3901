using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Network.Serialization;
using LabFusion.Player;
using LabFusion.Utilities;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// What webs do to somebody who is there, and what it costs to be there.
///
/// A remote player's rigidbodies are theirs: we can see them, pull an anchor off one, hook one
/// arm to another. We cannot push them. Their machine updates from their position and we apply
/// to ours, so a tiedown from us cancels before it is noticed. The other side of a web is
/// therefore resolved on the puller's machine and carried as a short live fact: while it holds,
/// the pull is the puller applying force to their own copy of their own body, which is a pull
/// that arrives.
///
/// Tearing it is the same everywhere: a current between your hands draws a line, you close
/// them on it.
/// </summary>
public class WebStateData : LabFusion.Network.Serialization.INetSerializable
{
    public const int MaxPoints = 14;

    public byte ModeL, ModeR, FlagsL, FlagsR, Pose, Skin, Glide;
    public byte PlayerL, PlayerR, BoneL, BoneR;
    public Vector3 LocalL, LocalR;
    public float LenL, LenR;
    public List<Vector3> PtsL = new(), PtsR = new();
    public Quaternion Tilt = Quaternion.identity;
    public byte[] Legs = new byte[7];

    /// <summary>
    /// A Vector3 is 12 bytes. The 6 covers the four mode and flag bytes plus the two point counts.
    /// With 3 and 2 points: 6+60+16+7+3+4+24+8 = 128.
    /// </summary>
    public int? GetSize() => 6 + (PtsL.Count + PtsR.Count) * 12 + 16 + 7 + 1 + 1 + 1 + 4 + 24 + 8;

    public void Serialize(LabFusion.Network.Serialization.INetSerializer s)
    {
        // Field order is the wire format, and reader and writer share this one method. Any change
        // has to be the same for both sides.
        s.SerializeValue(ref ModeL); s.SerializeValue(ref ModeR);
        s.SerializeValue(ref FlagsL); s.SerializeValue(ref FlagsR);
        Points(s, PtsL); Points(s, PtsR);
        s.SerializeValue(ref Tilt);
        for (int i = 0; i < 7; i++) { byte v = Legs[i]; s.SerializeValue(ref v); Legs[i] = v; }
        s.SerializeValue(ref Pose); s.SerializeValue(ref Skin); s.SerializeValue(ref Glide);
        s.SerializeValue(ref PlayerL); s.SerializeValue(ref PlayerR);
        s.SerializeValue(ref BoneL); s.SerializeValue(ref BoneR);
        s.SerializeValue(ref LocalL); s.SerializeValue(ref LocalR);
        s.SerializeValue(ref LenL); s.SerializeValue(ref LenR);
    }

    static void Points(LabFusion.Network.Serialization.INetSerializer s, List<Vector3> pts)
    {
        // A writer sends no more than MaxPoints points per side and drops the rest. A reader
        // trusts the count it receives.
        byte n = (byte)Math.Min(pts.Count, MaxPoints);
        s.SerializeValue(ref n);
        if (s.IsReader)
        {
            pts.Clear();
            for (int i = 0; i < n; i++) { Vector3 v = default; s.SerializeValue(ref v); pts.Add(v); }
        }
        else for (int i = 0; i < n; i++) { Vector3 v = pts[i]; s.SerializeValue(ref v); }
    }
}

public class WebEventData : LabFusion.Network.Serialization.INetSerializable
{
    public const byte Shot = 1;
    public const byte ImpactShot = 2;     // the big impact web ball
    public const byte Bridge = 3;
    public const byte ClearBridges = 4;
    public const byte Tie = 5;
    public const byte Tether = 6;
    public const byte StrandGone = 7;     // a strand broke or was let go
    public const byte Zip = 8;
    public const byte ClearAll = 9;       // every strand the sender owns is gone
    public const byte HitPlayer = 10;     // A=dv  B=where  Target=player
    public const byte TrapPlayer = 11;    // A=their bone-local  B=wall  C=wall normal  Life=length  Index=bone  Target=player
    public const byte Ripped = 12;        // Key=the strand torn off  Target=its owner
    public const byte RipLine = 13;       // Index=the owner's hand  Target=owner
    // WebHand.SyncMode bytes (WebHand.Mode; Holding is sent as PinWait)
    public const byte ModeNone = 0, ModeShot = 1, ModePinWait = 2, ModeStream = 3;
    // Layer: 0 a light tether (1 a strong one), 2 a two-hand player tie
    public const byte LayerLight = 0, LayerTie = 2;

    public byte Kind;
    public Vector3 A, B, C;
    public ushort Id;
    public byte Layer;
    public byte Skin;       // web colourway, so everybody's strands are theirs
    public ushort Key;
    public ushort Entity;
    public byte Index;
    public float Life;
    public byte Target;     // small ID of the player concerned

    /// <summary>
    /// 1 kind + 36 for A, B and C + 2 Id + 1 Layer + 1 Skin + 2 Key + 2 Entity + 1 Index + 4 Life +
    /// 1 Target = 51.
    /// </summary>
    public int? GetSize() => 51;

    public void Serialize(LabFusion.Network.Serialization.INetSerializer s)
    {
        s.SerializeValue(ref Kind);
        s.SerializeValue(ref A); s.SerializeValue(ref B); s.SerializeValue(ref C);
        s.SerializeValue(ref Id); s.SerializeValue(ref Layer); s.SerializeValue(ref Skin);
        s.SerializeValue(ref Key);
        s.SerializeValue(ref Entity); s.SerializeValue(ref Index); s.SerializeValue(ref Life);
        s.SerializeValue(ref Target);
    }
}

public class WebStateMessage : LabFusion.SDK.Modules.ModuleMessageHandler
{
    protected override void OnHandleMessage(ReceivedMessage received)
    {
        // Every handler keys strands by the sender, so a message without one is dropped.
        if (!received.Sender.HasValue) return;
        RemoteWebs.OnState(received.Sender.Value, received.ReadData<WebStateData>());
    }
}

public class WebEventMessage : LabFusion.SDK.Modules.ModuleMessageHandler
{
    protected override void OnHandleMessage(ReceivedMessage received)
    {
        if (!received.Sender.HasValue) return;
        RemoteWebs.OnEvent(received.Sender.Value, received.ReadData<WebEventData>());
    }
}

public static class FusionPvP
{
    static int _errors;

    public static byte Me => PlayerIDManager.LocalSmallID;

    // ---- safe mode ----------------------------------------------------------

    const string SafeKey = "DynamicSpiderMan.SafeMode";

    /// <summary>
    /// You cannot be webbed without somebody choosing to, and everybody who is on this server is
    /// here for it. Putting somebody in a strand is ragdolling them: you aim, you press, you
    /// have won the fight. Somebody who is here for the inside of a base or a riding area has
    /// not agreed to fight.
    ///
    /// So the choice is visible in the roster, where the fight already gets chosen: everybody
    /// can see who is safe and who is not, and is never asked. Being shot at is the consent.
    /// A web fired at a safe player pops on him and draws back to the line that fired it, the
    /// same as it would off a body.
    /// </summary>
    public static bool Safe => Prefs.Safe.Value;

    static float _nextPublish;

    public static bool IsSafe(byte player)
    {
        try
        {
            PlayerID id = PlayerIDManager.GetPlayerID(player);
            if (id?.Metadata == null) return false;
            string v = null;
            // Only the value "1" is safe. A missing key, an unknown player or any exception all
            // read as not safe.
            return id.Metadata.Metadata.TryGetMetadata(SafeKey, ref v) && v == "1";
        }
        catch { return false; }
    }

    static void PublishSafe()
    {
        // Checked at most once a second, and the metadata is written only when the stored value
        // differs from the preference.
        if (Time.unscaledTime < _nextPublish) return;
        _nextPublish = Time.unscaledTime + 1f;
        PlayerMetadata md = LocalPlayer.Metadata;
        if (md == null) return;
        string want = Safe ? "1" : "0";
        string have = null;
        if (md.Metadata.TryGetMetadata(SafeKey, ref have) && have == want) return;
        md.Metadata.TrySetMetadata(SafeKey, want);
    }

    // ---- rigs ---------------------------------------------------------------

    const int Bones = 8;

    static PhysicsRig RigOf(byte player)
    {
        RigManager rm = null;
        // Our own rig comes from BoneLib and everyone else's from Fusion. The result is null while
        // a player has no rig.
        if (player == PlayerIDManager.LocalSmallID) rm = BoneLib.Player.RigManager;
        else if (NetworkPlayerManager.TryGetPlayer(player, out NetworkPlayer np) && np != null && np.HasRig)
            rm = np.RigRefs.RigManager;
        return rm != null ? rm.physicsRig : null;
    }

    /// <summary>
    /// Bone indices 0 to 7 are what TrapPlayer carries in Index, so both ends must use this same
    /// table. Hands use their transform; any other index returns null.
    /// </summary>
    static Transform BoneOf(PhysicsRig pr, int i)
    {
        Rigidbody rb = null;
        var t = pr.torso;
        switch (i)
        {
            case 0: rb = t != null ? t.rbPelvis : null; break;
            case 1: rb = t != null ? t.rbSpine : null; break;
            case 2: rb = t != null ? t.rbChest : null; break;
            case 3: rb = t != null ? t.rbHead : null; break;
            case 4: return pr.leftHand != null ? pr.leftHand.transform : null;
            case 5: return pr.rightHand != null ? pr.rightHand.transform : null;
            case 6: rb = pr.rbKnee; break;
            case 7: rb = pr.rbFeet; break;
        }
        return rb != null ? rb.transform : null;
    }

    public static Transform Bone(byte player, byte bone)
    {
        try
        {
            var pr = RigOf(player);
            return pr != null ? BoneOf(pr, bone) : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Whose rigidbody this is and which bone, or 0 when it is nobody. 255 when we are not
    /// allowed to touch them: safe players are not a maybe.
    /// </summary>
    public static byte PlayerAt(Rigidbody rb, Vector3 point, out byte bone, out Vector3 local)
    {
        bone = 0; local = default;
        // Players are returned shifted by one so that 0 can mean nobody.
        if (!NetworkInfo.HasServer || rb == null) return 0;
        var rm = rb.GetComponentInParent<RigManager>();
        if (rm == null) return 0;
        RigManager me = BoneLib.Player.RigManager;
        // Rigs are compared by native pointer rather than by managed wrapper reference.
        if (me != null && rm.Pointer == me.Pointer) return 0;
        int id = FusionSync.PlayerId(rm);
        if (id < 0) return 0;
        // Being safe ourselves also means we web nobody.
        if (Safe || IsSafe((byte)id)) return Net.Protected;
        var pr = rm.physicsRig;
        if (pr == null) return 0;

        // Which bone the impact was nearest.
        float best = float.MaxValue; Transform bt = null;
        for (int k = 0; k < Bones; k++)
        {
            Transform t = BoneOf(pr, k);
            if (t == null) continue;
            float d = (t.position - point).sqrMagnitude;
            if (d < best) { best = d; bone = (byte)k; bt = t; }
        }
        if (bt == null) return 0;
        // The impact is stored relative to the nearest bone, so each machine can reattach it to
        // its own copy of that bone.
        local = bt.InverseTransformPoint(point);
        return (byte)(id + 1);
    }

    public static void Targets(List<KeyValuePair<Transform, List<Rigidbody>>> into)
    {
        foreach (NetworkPlayer np in NetworkPlayer.Players)
        {
            // Skips ourselves and safe players, and skips everyone while we are safe.
            if (np == null || !np.HasRig || np.PlayerID == null || np.PlayerID.IsMe || Safe || IsSafe(np.PlayerID.SmallID)) continue;
            RigManager rm = np.RigRefs.RigManager;
            PhysicsRig pr = rm != null ? rm.physicsRig : null;
            if (pr == null) continue;
            var parts = new List<Rigidbody>();
            var t = pr.torso;
            if (t != null)
                foreach (Rigidbody rb in new[] { t.rbPelvis, t.rbSpine, t.rbChest, t.rbHead })
                    if (rb != null) parts.Add(rb);
            into.Add(new KeyValuePair<Transform, List<Rigidbody>>(rm.transform, parts));
        }
    }

    // ---- sending ------------------------------------------------------------

    static void Send(WebEventData e)
    {
        if (!NetworkInfo.HasServer) return;
        // Every send overwrites Skin with our own colourway, whatever the caller set.
        e.Skin = (byte)WebLook.LocalSkin;   // everybody's web is their own colour
        MessageRelay.RelayModule<WebEventMessage, WebEventData>(e, new MessageRoute(RelayType.ToOtherClients, NetworkChannel.Reliable));
    }

    public static void SendHit(byte player, Vector3 dv, Vector3 at)
    {
        Send(new WebEventData { Kind = WebEventData.HitPlayer, Target = player, A = dv, B = at });
        Stats.FriendHits++;
    }

    public static void Trap(byte player, byte bone, Vector3 local, Vector3 wall, Vector3 normal, float life, byte kind)
    {
        if (!NetworkInfo.HasServer) return;
        // Outside Layer 2, no more than three of our traps sit on one player at once.
        if (kind != WebEventData.LayerTie && RemoteStrands.CountOn(player) >= 3) return;   // a thread pinning leaves nobody a way out
        var e = new WebEventData
        {
            Kind = WebEventData.TrapPlayer, Target = player, Index = bone,
            A = local, B = wall, C = normal, Life = life, Layer = kind,
            Key = Net.NewKey(), Skin = (byte)WebLook.LocalSkin,
        };
        // Relayed events are sent only to other clients, so our own copy has to be added here.
        RemoteStrands.Add(Me, e);   // our own copy, since the broadcast does not come back to us
        Send(e);
        Stats.Trapped++;
    }

    // ---- receiving ----------------------------------------------------------

    public static bool OnEvent(byte sender, WebEventData e)
    {
        switch (e.Kind)
        {
            case WebEventData.HitPlayer:
                if (e.Target == Me && !Safe)
                {
                    // The sender's impulse is clamped to 20 m/s, and it is ignored entirely while
                    // we are safe.
                    PlayerBody.AddVelocity(Vector3.ClampMagnitude(e.A, 20f));
                    Haptics.Pulse(BoneLib.Player.LeftController, 0.1f, 0.8f);
                    Haptics.Pulse(BoneLib.Player.RightController, 0.1f, 0.8f);
                }
                break;
            case WebEventData.TrapPlayer:
                if (e.Target == Me && Safe)
                {
                    // Refuse. Just popping would look stuck to whoever fired it; naming the
                    // line lets it come off him and comes back to them.
                    Send(new WebEventData { Kind = WebEventData.Ripped, Target = sender, Key = e.Key });
                    break;
                }
                // Strands between other people are kept only if we show them. Strands on us are
                // always kept because they pull us.
                if (Prefs.ShowOthers.Value || e.Target == Me) RemoteStrands.Add(sender, e);
                if (e.Target == Me)
                {   // your body says what pulls it; the web that arrives soon after only explains it
                    Haptics.Pulse(BoneLib.Player.LeftController, 0.12f, 0.6f);
                    Haptics.Pulse(BoneLib.Player.RightController, 0.12f, 0.6f);
                }
                break;
            case WebEventData.Ripped:
                // Target names the strand's owner here, not the person it was on.
                RemoteStrands.Remove(e.Target, e.Key, fall: true);
                break;
            case WebEventData.RipLine:
                if (e.Target == Me)
                {
                    WebHand h = e.Index == 0 ? Core.Left : Core.Right;
                    h?.RippedByTarget();
                }
                break;
            default: return false;
        }
        return true;
    }

    /// <summary>
    /// Held to a rig that has to stand somewhere. The pull pins the end because the anchor is on
    /// the other person.
    /// </summary>
    public static void PinToMe(byte player, byte bone, Vector3 local, List<Vector3> pts)
    {
        // Player is in the shifted-by-one form. Only our own ends are moved onto our bone, and an
        // empty list is left alone.
        if (player == 0 || pts.Count == 0 || player != Me + 1) return;
        var t = Bone(Me, bone);
        if (t != null) pts[0] = t.TransformPoint(local);
    }

    // Our ends of the same measure applying to us with somebody else's two arms.
    public struct Pull { public byte Owner; public int Side; public byte Bone; public Vector3 Local; public float Len; }
    static readonly List<Pull> _pulls = new();
    static readonly Dictionary<int, float> _toldOff = new();   // what we already asked to be let go of, per line

    const float RipDistance = 0.3f;    // either way, however the line was made
    const float GrabRadius = 0.25f;

    public static void FixedUpdate(float dt)
    {
        try
        {
            byte me = Me;
            bool targetable = !Safe;
            PublishSafe();
            if (Safe) ShakeOff(me);
            // v0 carries each constraint's change forward, so every later strand in the same step
            // solves against the updated velocity.
            float im = 1f / PlayerBody.Mass;
            Vector3 v0 = PlayerBody.Velocity;

            foreach (RemoteStrands.Strand s in RemoteStrands.All)
            {
                if (s.Player != me + 1 || s.BoneT == null) continue;
                if (!targetable) continue;
                // Reels in at 2.5 m/s but never below Goal. At dt 0.02 that is 5 cm per step.
                s.Len = Mathf.Max(s.Goal, s.Len - 2.5f * dt);
                if (!RopeConstraint.Solve(s.BoneT.TransformPoint(s.A), s.Wall, s.Len, v0, Vector3.zero, im, 0f, Prefs.Stiffness,
                        8f, 0.05f, out Vector3 dv, out _)) continue;
                dv = Vector3.ClampMagnitude(dv, Prefs.MaxCatchPerStep);
                PlayerBody.AddVelocity(dv);
                v0 += dv;
            }

            // ShakeOff ran earlier in this step, so it answered the pulls gathered on the previous
            // step. This list also feeds RipCheck, which runs even while safe.
            RemoteWebs.PullsOnMe(me, _pulls);
            if (targetable)
            {
                foreach (Pull p in _pulls)
                {
                    Transform b = Bone(me, p.Bone);
                    Transform th = TheirHand(p.Owner, p.Side);
                    if (b == null || th == null) continue;
                    if (!RopeConstraint.Solve(b.TransformPoint(p.Local), th.position,
                            Mathf.Max(p.Len, RipDistance), v0, Vector3.zero, im, im, Prefs.Stiffness, 8f, 0.05f, out Vector3 dv, out _)) continue;
                    dv = Vector3.ClampMagnitude(dv, Prefs.MaxCatchPerStep);
                    PlayerBody.AddVelocity(dv);
                    v0 += dv;
                }
            }

            RipCheck(Core.Left, _rips[0], me);
            RipCheck(Core.Right, _rips[1], me);
        }
        catch (System.Exception e) { if (_errors++ < 5) Core.Log.Warning("Web fights: " + e.Message); }
    }

    /// <summary>
    /// Somebody turned safe with lines still on them. Every strand on us is dropped and its
    /// owner told; every line pulling on us is asked to let go, at most once a second per line.
    /// </summary>
    static void ShakeOff(byte me)
    {
        List<RemoteStrands.Strand> all = RemoteStrands.All;
        // Walked from the end, so entries removed from this list during the walk do not shift the
        // ones still to visit.
        for (int i = all.Count - 1; i >= 0; i--)
        {
            RemoteStrands.Strand s = all[i];
            if (s.Player != me + 1) continue;
            byte owner = s.Owner; ushort key = s.Key;
            RemoteStrands.Remove(owner, key, fall: true);
            Send(new WebEventData { Kind = WebEventData.Ripped, Target = owner, Key = key });
        }
        foreach (Pull p in _pulls)
        {
            // One key per owner hand. For example, owner 3's right hand (side 1) gives 7.
            int line = p.Owner * 2 + p.Side;
            if (_toldOff.TryGetValue(line, out float at) && Time.unscaledTime - at < 1f) continue;
            _toldOff[line] = Time.unscaledTime;
            Send(new WebEventData { Kind = WebEventData.RipLine, Target = p.Owner, Index = (byte)p.Side });
        }
    }

    static Transform TheirHand(byte owner, int side)
    {
        PhysicsRig pr = RigOf(owner);
        if (pr == null) return null;
        var h = side == 0 ? pr.leftHand : pr.rightHand;
        return h != null ? h.transform : null;
    }

    sealed class Rip
    {
        public bool Active;
        public bool WasDown;
        public float PressedAt = -10f;
        public float NextBuzz;
        public Vector3 Rel;     // hand relative to its own chest
        public bool OnLine; public byte Owner; public ushort Key; public int Side;
    }
    static readonly Rip[] _rips = { new Rip(), new Rip() };

    static void RipCheck(WebHand h, Rip r, byte me)
    {
        if (h == null) return;
        float grip = h.Grip;
        // A squeeze above 0.6 starts a grab, and an active grab lets go only below 0.35, so a grip
        // hovering near either value does not flicker.
        bool down = grip > 0.6f;
        // The press time is taken only on the rising edge. A grab must start within 0.8 s of it,
        // so a held fist swept into a line does not catch it.
        if (down && !r.WasDown) r.PressedAt = Time.time;
        r.WasDown = down;
        Vector3 hand = h.HandPos;
        // Measured from our own chest, so moving the whole body does not count as pulling; only
        // the hand moving against the chest does.
        Vector3 rel = hand - PlayerBody.Chest;

        if (r.Active)
        {
            if (grip < 0.35f || !StillThere(r, me)) { r.Active = false; return; }
            float d = (rel - r.Rel).magnitude;
            // The line tears once the hand has moved 0.3 m from where it closed. Until then the
            // buzz strengthens from 0.15 towards 0.85.
            if (d > RipDistance) { Tear(h, r, hand); r.Active = false; return; }
            if (Time.time > r.NextBuzz) { r.NextBuzz = Time.time + 0.08f; Haptics.Pulse(h.Controller, 0.05f, 0.15f + d / RipDistance * 0.7f); }
            return;
        }

        if (!down || Time.time - r.PressedAt > 0.8f) return;
        // Only an idle hand that is not holding anything can grab.
        if (h.State != WebHand.Mode.Idle || InputGate.Holds(h.Hand)) return;
        Rip other = ReferenceEquals(r, _rips[0]) ? _rips[1] : _rips[0];
        // The nearest strand or pull within GrabRadius wins. A line the other hand already holds
        // is skipped.
        float best = GrabRadius;
        bool found = false;
        foreach (RemoteStrands.Strand s in RemoteStrands.All)
        {
            if (s.Player != me + 1 || s.BoneT == null) continue;
            if (other.Active && !other.OnLine && other.Owner == s.Owner && other.Key == s.Key) continue;
            float d = DistToSegment(hand, s.BoneT.TransformPoint(s.A), s.Wall);
            if (d >= best) continue;
            best = d; found = true; r.OnLine = false; r.Owner = s.Owner; r.Key = s.Key;
        }
        foreach (Pull p in _pulls)
        {
            Transform b = Bone(me, p.Bone);
            Transform th = TheirHand(p.Owner, p.Side);
            if (b == null || th == null) continue;
            if (other.Active && other.OnLine && other.Owner == p.Owner && other.Side == p.Side) continue;
            float d = DistToSegment(hand, b.TransformPoint(p.Local), th.position);
            if (d >= best) continue;
            best = d; found = true; r.OnLine = true; r.Owner = p.Owner; r.Side = p.Side;
        }
        if (!found) return;
        r.Active = true;
        r.Rel = rel;
        r.NextBuzz = 0f;
        Haptics.Pulse(h.Controller, 0.06f, 0.6f);
    }

    static bool StillThere(Rip r, byte me)
    {
        if (r.OnLine)
        {
            foreach (Pull p in _pulls) if (p.Owner == r.Owner && p.Side == r.Side) return true;
            return false;
        }
        foreach (RemoteStrands.Strand s in RemoteStrands.All)
            if (s.Player == me + 1 && s.Owner == r.Owner && s.Key == r.Key) return true;
        return false;
    }

    static void Tear(WebHand h, Rip r, Vector3 at)
    {
        // A line belongs to its owner's hand, so we only ask them to drop it. A strand is removed
        // here and its owner is told.
        if (r.OnLine)
            Send(new WebEventData { Kind = WebEventData.RipLine, Target = r.Owner, Index = (byte)r.Side });
        else
        {
            RemoteStrands.Remove(r.Owner, r.Key, fall: true);
            Send(new WebEventData { Kind = WebEventData.Ripped, Target = r.Owner, Key = r.Key });
        }
        WebAudio.Snap(at);
        Haptics.Pulse(h.Controller, 0.2f, 1f);
        Stats.Ripped++;
    }

    static float DistToSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        // The projection is clamped to the segment. The floored denominator makes a zero-length
        // segment measure the distance to a.
        float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-5f));
        return Vector3.Distance(p, a + ab * t);
    }

    public static void Clear()
    {
        foreach (Rip r in _rips) r.Active = false;
        _pulls.Clear();
    }
}
