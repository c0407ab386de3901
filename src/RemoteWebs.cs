/*
 * Mirrors other players' webs onto the local scene. OnState keeps each sender's latest
 * WebStateData with its arrival time, and OnEvent routes one-off events to shots, bridges, strands
 * and audio. Update runs once per frame: it advances RemoteStrands, forgets senders that have gone
 * quiet, and for each live rig draws both hands through Draw and smooths the suit's tilt, legs and
 * glide. Each hand has a Side whose Last mode decides how a web is released; LetGo hands it to
 * DanglingWebs, and Stick places the splat at a new pin. PullsOnMe and TryGetTilt read the same
 * per-sender records.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LabFusion.Entities;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace WebSlinger
{
    public static class RemoteWebs
    {
        /// <summary>
        /// Keyed by sender id. An entry is created only by a state packet, never by an event, and
        /// Update removes it once the sender goes stale.
        /// </summary>
        static readonly Dictionary<byte, Remote> _remotes = new();

        /// <summary>
        /// Per-hand drawing state. Last is the mode seen on the previous Draw, and transitions are
        /// decided by comparing it with the new mode. Keep copies the last received points so a
        /// stream or pin can still be handed off after the packet's points have changed.
        /// </summary>
        sealed class Side
        {
            public WebLineView View;
            public WebStreamView Stream;
            public byte Last;
            public GameObject Splat;
            public Rigidbody Body;
            public Vector3 Local;
            public Vector3 Anchor;
            public Vector3 Dir;
            public bool Sky, Endless;
            public readonly List<Vector3> Keep = new();

            /// <summary>
            /// Destroys the line and splat but keeps the stream. DropAll also ends the stream and
            /// resets Last, so the next packet starts fresh.
            /// </summary>
            public void DropView()
            {
                View?.Destroy(); View = null;
                if (Splat != null) UnityEngine.Object.Destroy(Splat);
                Splat = null; Body = null;
            }
            public void DropAll()
            {
                DropView();
                Stream?.Destroy(); Stream = null;
                Last = WebEventData.ModeNone;
            }
        }
        /// <summary>
        /// Last is the Time.time of the latest state packet. Tilt, Legs and Glide are smoothed
        /// copies of the values in Data.
        /// </summary>
        sealed class Remote
        {
            public WebStateData Data;
            public float Last;
            public readonly Side L = new(), R = new();
            public Quaternion Tilt = Quaternion.identity;
            public LegAngles Legs;
            public float Glide;
        }

        public static void OnState(byte sender, WebStateData d)
        {
            if (!_remotes.TryGetValue(sender, out var r)) _remotes[sender] = r = new Remote();
            r.Data = d; r.Last = Time.time;
        }

        public static void OnEvent(byte sender, WebEventData e)
        {
            // FusionPvP is asked first, and this happens before the ShowOthers check, so events it
            // consumes take effect even when other players' webs are hidden.
            if (FusionPvP.OnEvent(sender, e)) return;
            if (!Prefs.ShowOthers.Value) return;
            try
            {
                switch (e.Kind)
                {
                    case WebEventData.Shot: case WebEventData.ImpactShot:
                    {
                        // B carries the shot direction. When its length is under 0.1 nothing is
                        // fired, and the start point is pulled back 0.12 along the unit direction;
                        // with B = (0,0,5) the direction is (0,0,1) and the shot starts at A minus
                        // (0,0,0.12).
                        var t = e.B; float m = t.magnitude;
                        if (m > 0.1f) WebShots.Fire(e.A - t / m * 0.12f, t / m, Vector3.zero,
                            fast: e.Kind == WebEventData.ImpactShot, null, visual: true,
                            endless: false, wire: e.Skin);
                        break;
                    }
                    case WebEventData.Bridge:
                        WebBridges.Create(e.A, e.B, e.Layer, sender, e.Id, e.Skin);
                        break;
                    case WebEventData.ClearBridges:
                        WebBridges.RemoveOwner(sender);
                        break;
                    case WebEventData.Tie:
                    case WebEventData.Tether:
                        RemoteStrands.Add(sender, e);
                        break;
                    case WebEventData.StrandGone:
                        RemoteStrands.Remove(sender, e.Key);
                        break;
                    case WebEventData.Zip:
                        WebAudio.Zip(e.A);
                        break;
                    case WebEventData.ClearAll:
                        WebBridges.RemoveOwner(sender);
                        RemoteStrands.RemoveOwner(sender);
                        break;
                }
            }
            catch (Exception ex) { Core.ReportError("Fusion event " + e.Kind, ex); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(float dt)
        {
            RemoteStrands.Update(dt);
            // Strands are advanced even when there are no state records, because they come only
            // from events.
            if (_remotes.Count == 0) return;
            List<byte> stale = null;
            foreach (var kv in _remotes)
            {
                var r = kv.Value;
                // A sender is gone after 1.5 s without state, or whenever display is off. Gone
                // entries are collected and removed after the loop because the dictionary can't
                // change while it is enumerated. If the rig is merely missing, only the visuals
                // are dropped and the record stays.
                bool gone = Time.time - r.Last > 1.5f || !Prefs.ShowOthers.Value;
                RigManager rm = null;
                if (!gone && NetworkPlayerManager.TryGetPlayer(kv.Key, out var np) && np != null && np.HasRig)
                    rm = np.RigRefs.RigManager;
                if (gone || rm == null || rm.physicsRig == null)
                { r.L.DropAll(); r.R.DropAll(); if (gone) (stale ??= new List<byte>()).Add(kv.Key); continue; }
                var pr = rm.physicsRig;
                FusionPvP.PinToMe(r.Data.PlayerL, r.Data.BoneL, r.Data.LocalL, r.Data.PtsL);
                FusionPvP.PinToMe(r.Data.PlayerR, r.Data.BoneR, r.Data.LocalR, r.Data.PtsR);
                Draw(r.L, r.Data.Skin, r.Data.ModeL, r.Data.FlagsL, r.Data.PtsL, pr.leftHand, dt);
                Draw(r.R, r.Data.Skin, r.Data.ModeR, r.Data.FlagsR, r.Data.PtsR, pr.rightHand, dt);
                // Exponential smoothing that doesn't depend on frame rate; at dt = 1/60, k is
                // about 0.18.
                float k = 1f - Mathf.Exp(-dt * 12f);
                r.Tilt = Quaternion.Slerp(r.Tilt, r.Data.Tilt, k);
                var raw = r.Data.Legs;
                // Leg bytes store angles offset by 128, so raw 160 gives 32 and raw 0 gives -128.
                // W maps 0..255 onto 0..1.
                var tgtLeg = new LegAngles { LP = raw[0] - 128, LR = raw[1] - 128, LK = raw[2] - 128, RP = raw[3] - 128, RR = raw[4] - 128, RK = raw[5] - 128, W = raw[6] / 255f };
                r.Legs = LegAngles.Lerp(r.Legs, tgtLeg, 1f - Mathf.Exp(-dt * 18f));
                r.Glide = Mathf.Lerp(r.Glide, r.Data.Glide / 255f, k);
                HandPoses.UpdateRemote(pr.artOutput, r.Data.Pose, dt);
            }
            if (stale != null) foreach (var s in stale) _remotes.Remove(s);
        }

        /// <summary>
        /// In flags, bit 4 means the owner cleared the web, bit 2 means a sky pin and bit 1 means
        /// an endless shot.
        /// </summary>
        static void Draw(Side s, byte skin, byte mode, byte flags, List<Vector3> pts, Hand hand, float dt)
        {
            if (hand == null) return;
            var hp = hand.transform.position;
            bool cleared = (flags & 4) != 0;

            if (mode == WebEventData.ModeStream && pts.Count > 0)
            {
                if (s.View != null) LetGo(s, hp, cleared);
                if (s.Stream == null) { s.Stream = new WebStreamView(Prefs.LineWidth, skin); WebAudio.Thwip(hp, 0.6f); }
                s.Stream.S.FromPoints(pts);
                s.Stream.Draw(hp);
                s.Keep.Clear(); s.Keep.AddRange(pts);
                s.Last = mode;
                return;
            }
            if (s.Stream != null)
            {
                // A stream that ended normally with at least two points is handed to WebStreams to
                // persist; otherwise it is destroyed. If the new mode isn't None, control falls
                // through so the same packet can start a line.
                if (mode == WebEventData.ModeNone && s.Keep.Count > 1 && !cleared)
                {
                    s.Stream.S.FromPoints(s.Keep);
                    WebStreams.Add(s.Stream);
                }
                else s.Stream.Destroy();
                s.Stream = null;
                if (mode == WebEventData.ModeNone) { s.Last = WebEventData.ModeNone; return; }
            }
            if (mode == WebEventData.ModeNone || pts.Count == 0)
            {
                if (s.View != null) LetGo(s, hp, cleared);
                s.Last = WebEventData.ModeNone; return;
            }
            bool pin = mode == WebEventData.ModePinWait;

            // A held pin is released when the sender switches to shooting, or when it is still
            // pinning a static spot but the anchor moved more than 1.5 m, which means a fresh pin.
            if (s.View != null && s.Last == WebEventData.ModePinWait &&
                (mode == WebEventData.ModeShot ||
                 (pin && s.Body == null && Vector3.Distance(pts[0], s.Anchor) > 1.5f)))
            { LetGo(s, hp, false); s.Last = WebEventData.ModeNone; }

            if (s.View == null)
            {
                // Pinning at the same spot again: reuse the web already pinned there, splat and all.
                if (pin && s.Last == WebEventData.ModeNone && DanglingWebs.TakePinnedAt(pts[0], 0.3f, out var rv, out var rs))
                { s.View = rv; s.Splat = rs; s.Body = null; s.Sky = false; }
                else
                {
                    s.View = new WebLineView(Prefs.LineWidth, skin);
                    var wp = pts[pts.Count - 1];
                    s.View.Strand.Init(wp, hp, Vector3.Distance(wp, hp));
                    if (mode == WebEventData.ModeShot) WebAudio.Thwip(hp, 0.6f);
                }
            }

            // Runs once, on entering pin-wait without a splat, so a reused dangling web keeps its
            // own splat.
            if (pin && s.Last != WebEventData.ModePinWait && s.Splat == null)
                Stick(s, pts, hp, (flags & 2) != 0);
            s.Endless = (flags & 1) != 0;
            if (mode == WebEventData.ModeShot)
            {
                var d = pts[0] - hp;
                if (d.sqrMagnitude > 0.01f) s.Dir = d.normalized;
            }
            s.Anchor = pts[0];
            s.Keep.Clear(); s.Keep.AddRange(pts);
            s.Last = mode;

            var wall = pts[pts.Count - 1];
            var vs = s.View.Strand;
            vs.StartPin = wall; vs.EndPin = hp;
            float d0 = Vector3.Distance(wall, hp);
            // A flying shot gets 3% slack so it sags; with d0 = 10 the length is 10.3. A pin is
            // kept taut at d0.
            vs.SetLength(mode == WebEventData.ModeShot ? d0 * 1.03f : d0);
            vs.Simulate(dt, Physics.gravity, 2.0f, 6);
            s.View.Draw(pin ? pts : null);
        }

        // We only know the remote anchor point — find the surface there and place a splat on it.
        static void Stick(Side s, List<Vector3> pts, Vector3 hp, bool sky)
        {
            s.Sky = sky;
            s.Body = null;
            if (sky) return;
            var p = pts[0];
            // Points from the anchor toward the next point, or toward the hand. The ray starts
            // 0.25 out along it and casts back 0.6, so it reaches 0.35 past the anchor.
            var dir = (pts.Count > 1 ? pts[1] : hp) - p;
            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up;
            var n = dir;
            Transform par = null;
            if (Physics.Raycast(p + dir * 0.25f, -dir, out var hit, 0.6f,
                                PlayerBody.Mask, QueryTriggerInteraction.Ignore))
            {
                n = hit.normal;
                par = hit.collider.transform;
                var rb = hit.collider.attachedRigidbody;
                // Only a non-kinematic body is recorded, with the anchor in its local space, so a
                // dangling web can follow it.
                if (rb != null && !rb.isKinematic) { s.Body = rb; s.Local = rb.transform.InverseTransformPoint(p); }
            }
            s.Splat = WebLook.PlaceSplat(p, n, par, 0.3f, s.View?.Skin ?? -1);
            WebAudio.Splat(p, 0.4f);
        }

        /// <summary>
        /// How a released web lives on depends on Last. A pin dangles with its points and splat, an
        /// endless shot flies off at no less than 40, a plain shot dangles loose, and anything else
        /// is destroyed.
        /// </summary>
        static void LetGo(Side s, Vector3 hp, bool cleared)
        {
            if (cleared) { s.DropView(); return; }
            if (s.Last == WebEventData.ModePinWait)
            {
                WebAudio.Snap(hp);
                var keep = !s.Sky && s.Keep.Count > 0 ? new List<Vector3>(s.Keep) : null;
                DanglingWebs.Add(s.View, keep, s.Body, s.Local, s.Splat);
            }
            else if (s.Last == WebEventData.ModeShot && s.Endless)
                DanglingWebs.FlyAway(s.View, s.Dir * Mathf.Max(Prefs.WebSpeed, 40f));
            else if (s.Last == WebEventData.ModeShot)
                DanglingWebs.Add(s.View, null, null, Vector3.zero, null);
            else { s.DropView(); return; }
            // The handed-over objects now belong elsewhere, so the references are cleared and a
            // later DropView can't destroy them.
            s.View = null; s.Splat = null; s.Body = null; s.Endless = false;
        }

        /// <summary>
        /// Uses a stricter 0.5 s freshness than drawing does. Player fields hold id + 1, so 0 never
        /// matches a player.
        /// </summary>
        internal static void PullsOnMe(byte me, List<FusionPvP.Pull> into)
        {
            into.Clear();
            foreach (var kv in _remotes)
            {
                var d = kv.Value.Data;
                if (d == null || Time.time - kv.Value.Last > 0.5f) continue;
                if (d.ModeL == WebEventData.ModePinWait && d.PlayerL == me + 1)
                    into.Add(new FusionPvP.Pull { Owner = kv.Key, Side = 0, Bone = d.BoneL, Local = d.LocalL, Len = d.LenL });
                if (d.ModeR == WebEventData.ModePinWait && d.PlayerR == me + 1)
                    into.Add(new FusionPvP.Pull { Owner = kv.Key, Side = 1, Bone = d.BoneR, Local = d.LocalR, Len = d.LenR });
            }
        }

        /// <summary>The remote suit's current pose, for replicating it into our stand-in rig.</summary>
        public static bool TryGetTilt(byte id, out Quaternion tilt, out LegAngles legs, out float glide)
        {
            // Neutral values are returned whenever there is no fresh record.
            tilt = Quaternion.identity; legs = default; glide = 0;
            if (!_remotes.TryGetValue(id, out var r)) return false;
            if (Time.time - r.Last > 1.5f) return false;
            tilt = r.Tilt; legs = r.Legs; glide = r.Glide;
            return true;
        }

        /// <summary>
        /// Drops every hand's visuals before clearing the records, then resets strands and PvP
        /// state.
        /// </summary>
        public static void Clear()
        {
            foreach (var r in _remotes.Values) { r.L.DropAll(); r.R.DropAll(); }
            _remotes.Clear();
            RemoteStrands.Clear();
            FusionPvP.Clear();
        }
    }
}
