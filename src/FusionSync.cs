/*
 * Sends the local web-slinging state to the other players over LabFusion and maps physics bodies
 * to network ids and back. Register must run first so both message types have handlers. SendState
 * is throttled and reuses one packet object, while SendEvent and SendStrand send one-off reliable
 * events. Own asks for ownership of a pulled prop, or has the prop made networked first and takes
 * it over in the creation callback. BodyRef turns a rigidbody into an entity id and a body index,
 * and FindBody turns that pair back into a rigidbody on the receiving side.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.Attributes;
using Il2CppInterop.Runtime.InteropTypes.Fields;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.SDK.Modules;
using LabFusion.Senders;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Interaction;
using UnityEngine;

namespace WebSlinger
{
    public static class FusionSync
    {
        // web state goes out to the other players at up to 20 packets a second
        // while anything is active; once idle, a single idle packet is sent.

        private static bool _sentIdle = true;

        // the state counts as active for half a second after the last activity,
        // so the final frames of a swing still reach the others.
        private static float _activeAt = -10f;

        /// <summary>
        /// unscaled time before which no state packet may leave; each send pushes it 0.05 s ahead.
        /// </summary>
        private static float _nextSend;
        /// <summary>
        /// one packet object is refilled on every send instead of a new one being built; its point
        /// and leg arrays are written in place.
        /// </summary>
        private static readonly WebStateData _out = new WebStateData();

        /// <summary>
        /// every Fusion-touching method is marked no-inlining, so its body stays in its own method
        /// and is never folded into a caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register()
        {
            // both the state message and the event message are registered here, since web events
            // and strands share the event message.
            ModuleMessageManager.RegisterHandler<WebStateMessage>();
            ModuleMessageManager.RegisterHandler<WebEventMessage>();
            Core.Log.Msg("Fusion web sync registered.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool InServer() => NetworkInfo.HasServer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendState(WebHand l, WebHand r, Quaternion tilt, LegAngles legs, byte pose, float glide)
        {
            // maps a whole-degree angle to a byte offset by 128, so -128..127 survive; e.g. -30.4
            // rounds to -30 and gives 98, while 200 gives 328 and clamps to 255.
            static byte D(float deg) => (byte)Mathf.Clamp(Mathf.RoundToInt(deg) + 128, 0, 255);

            // preference lands next state packet, not next mod load.
            if (!NetworkInfo.HasServer || !Prefs.Sync.Value) return;

            // any hand not idle, a tilt more than 1 degree from upright, a pose, a glide or leg
            // weight above 0.01, or any hand flag makes this frame active.
            bool active = l.State != WebHand.Mode.Idle || r.State != WebHand.Mode.Idle
                          || Quaternion.Angle(Quaternion.identity, tilt) > 1f
                          || pose != 0 || glide > 0.01f || legs.W > 0.01f
                          || l.SyncFlags != 0 || r.SyncFlags != 0;
            if (active) _activeAt = Time.unscaledTime;
            else if (Time.unscaledTime - _activeAt < 0.5f) active = true;

            // the first idle frame after activity still gets through, which sends the single idle
            // packet; later idle frames stop here until something is active again.
            if (!active && _sentIdle) return;
            if (Time.unscaledTime < _nextSend) return;
            _nextSend = Time.unscaledTime + 0.05f;

            _out.ModeL = l.SyncMode;
            _out.ModeR = r.SyncMode;
            _out.FlagsL = l.SyncFlags;
            _out.FlagsR = r.SyncFlags;
            // the hands write their points straight into the packet's existing arrays.
            l.GetSyncPoints(_out.PtsL);
            r.GetSyncPoints(_out.PtsR);
            _out.PlayerL = l.PlayerTarget;
            _out.BoneL = l.PlayerBone;
            _out.LocalL = l.PlayerLocal;
            _out.LenL = l.FreeLength;
            _out.PlayerR = r.PlayerTarget;
            _out.BoneR = r.PlayerBone;
            _out.LocalR = r.PlayerLocal;
            _out.LenR = r.FreeLength;
            _out.Tilt = tilt;
            _out.Legs[0] = D(legs.LP); _out.Legs[1] = D(legs.LR); _out.Legs[2] = D(legs.LK);
            _out.Legs[3] = D(legs.RP); _out.Legs[4] = D(legs.RR); _out.Legs[5] = D(legs.RK);
            // leg weight is clamped to 0..1 and scaled to a byte; e.g. 0.4 becomes 102.
            _out.Legs[6] = (byte)Mathf.RoundToInt(Mathf.Clamp01(legs.W) * 255f);
            _out.Pose = pose;
            _out.Glide = (byte)Mathf.RoundToInt(Mathf.Clamp01(glide) * 255f);
            _out.Skin = (byte)WebLook.LocalSkin;

            // the unreliable channel is used, and a lost packet is replaced by the next one 0.05 s
            // later.
            MessageRelay.RelayModule<WebStateMessage, WebStateData>(_out, new MessageRoute(RelayType.ToOthers, NetworkChannel.Unreliable));
            // only a packet that actually went out while idle marks the idle state as sent.
            _sentIdle = !active;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendEvent(byte kind, Vector3 a, Vector3 b, ushort id = 0, int layer = 0)
        {
            if (!NetworkInfo.HasServer || !Prefs.Sync.Value) return;
            // events go reliably; the id is also written as the key, and the layer is clamped to
            // 0..31 so it fits the byte.
            MessageRelay.RelayModule<WebEventMessage, WebEventData>(
                new WebEventData
                {
                    Kind = kind, A = a, B = b, Id = id, Key = id,
                    Layer = (byte)Mathf.Clamp(layer, 0, 31), Skin = (byte)WebLook.LocalSkin
                },
                new MessageRoute(RelayType.ToOthers, NetworkChannel.Reliable));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendStrand(byte kind, ushort key, ushort entity, byte index,
                                      Vector3 a, Vector3 wall, Vector3 normal, float life, byte strong)
        {
            if (!NetworkInfo.HasServer || !Prefs.Sync.Value) return;
            // the strong byte travels in the Layer field, and the wall point in B.
            MessageRelay.RelayModule<WebEventMessage, WebEventData>(
                new WebEventData
                {
                    Kind = kind, A = a, B = wall, C = normal,
                    Key = key, Entity = entity, Index = index, Life = life, Layer = strong,
                    Skin = (byte)WebLook.LocalSkin
                },
                new MessageRoute(RelayType.ToOthers, NetworkChannel.Reliable));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int PlayerId(RigManager rm)
        {
            // -1 means either no server or a rig that does not belong to a known network player.
            if (!NetworkInfo.HasServer) return -1;
            return NetworkPlayerManager.TryGetPlayer(rm, out var np) && np != null ? np.PlayerID.SmallID : -1;
        }

        // --- networked world bodies ----------------------------------------------

        private static MarrowEntity EntityOf(Rigidbody rb, out MarrowBody body)
        {
            // the entity of the body's own MarrowBody is preferred, and the nearest parent
            // MarrowEntity is the fallback; body can still be null when an entity is found.
            body = rb.GetComponent<MarrowBody>();
            var me = body != null ? body.Entity : null;
            return me != null ? me : rb.GetComponentInParent<MarrowEntity>();
        }

        private static NetworkEntity Networked(MarrowEntity me)
        {
            NetworkEntity ne = null;
            // null when the entity has no network entity yet, which is what sends Own down the
            // creation path.
            return IMarrowEntityExtender.Cache.TryGet(me, ref ne) ? ne : null;
        }

        // ownership of a pulled prop is requested at most every 0.4 s per entity;
        // props that are not networked yet are created first and taken over once
        // the creation callback arrives.
        private static readonly Dictionary<ushort, float> _askedFor = new Dictionary<ushort, float>();
        private static readonly HashSet<nint> _creating = new HashSet<nint>();
        private static float _createWindow;
        private static int _created;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Own(Rigidbody rb)
        {
            if (!NetworkInfo.HasServer || rb == null) return;
            // player bodies are the remote player's own stream, not ours.
            if (rb.GetComponentInParent<RigManager>() != null) return;
            var me = EntityOf(rb, out _);
            if (me == null) return;
            var ne = Networked(me);
            if (ne != null)
            {
                // nothing is asked when we already own the entity, when ownership is locked, or
                // when the entity is not registered yet.
                if (ne.IsOwner || ne.IsOwnerLocked || !ne.IsRegistered) return;
                float tNow = Time.unscaledTime;
                if (_askedFor.TryGetValue(ne.ID, out var when) && tNow - when < 0.4f) return;
                _askedFor[ne.ID] = tNow;
                // past 256 entries every timestamp is dropped, so an entity may be asked for again
                // sooner than 0.4 s.
                if (_askedFor.Count > 256) _askedFor.Clear();
                NetworkEntityManager.TakeOwnership(ne);
                return;
            }

            // at most six creations a second, and one pending creation per entity
            // until its callback arrives.
            float t = Time.unscaledTime;
            // a window lasts one second from its first creation; e.g. a creation at t=10.2 opens a
            // window until 11.2 that allows six creations.
            if (t > _createWindow) { _createWindow = t + 1f; _created = 0; }
            if (_created >= 6) return;
            nint key = me.Pointer;
            // keyed by the entity's native pointer; a false Add means a creation for this entity
            // is still pending.
            if (!_creating.Add(key)) return;
            _created++;
            // overflow clears every pending key except the current one, so older entities may be
            // created again.
            if (_creating.Count > 256) { _creating.Clear(); _creating.Add(key); }
            // the callback frees the key, then takes ownership unless we already own the new
            // entity or it is locked.
            PropSender.SendPropCreation(me, made =>
            {
                _creating.Remove(key);
                if (made != null && !made.IsOwner && !made.IsOwnerLocked)
                    NetworkEntityManager.TakeOwnership(made);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool BodyRef(Rigidbody rb, out ushort id, out byte index)
        {
            // both outs are zeroed first, so every false return leaves 0 and 0.
            id = 0; index = 0;
            if (!NetworkInfo.HasServer || rb == null) return false;
            var me = EntityOf(rb, out var body);
            if (me == null || body == null) return false;
            var ne = Networked(me);
            if (ne == null || !ne.IsRegistered) return false;
            var bodies = me.Bodies;
            if (bodies == null) return false;
            // bodies are matched by instance id in the entity's body list, and the search stops at
            // 256 so the index fits a byte.
            int k = body.GetInstanceID();
            for (int i = 0; i < bodies.Length && i < 256; i++)
            {
                var b = bodies[i];
                if (b != null && b.GetInstanceID() == k)
                {
                    id = ne.ID; index = (byte)i;
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rigidbody FindBody(ushort id, byte index)
        {
            if (!NetworkInfo.HasServer) return null;
            if (!NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup.TryGetValue(id, out var ne) || ne == null) return null;
            var me = ne.GetExtender<IMarrowEntityExtender>()?.MarrowEntity;
            if (me == null) return null;
            var bodies = me.Bodies;
            // an index past the entity's body list yields null rather than throwing.
            if (bodies == null || index >= bodies.Length) return null;
            var b = bodies[index];
            if (b == null) return null;
            Rigidbody rb = null;
            // the body's cached rigidbody is used when it has one, and a GetComponent lookup
            // otherwise.
            return b.TryGetRigidbody(ref rb) ? rb : b.GetComponent<Rigidbody>();
        }
    }
}
