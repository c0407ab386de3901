// Stand-in for LabFusion.Entities: networked entities (level props and enemies by id, with an
// owner) and networked players (the peer's rig, built by host/).
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Interaction;
using LabFusion.Network;
using LabFusion.Player;
using UnityEngine;

namespace LabFusion.Entities
{
    public partial class EntityIDManager
    {
        public EntityRegistry RegisteredEntities { get; } = new EntityRegistry();
    }
    public partial class EntityRegistry
    {
        public Dictionary<ushort, NetworkEntity> IDEntityLookup { get; } = new();
    }
    public partial class FusionComponentCache<TSource, TComponent> where TSource : class
    {
        readonly Dictionary<TSource, TComponent> _map = new(ReferenceEqualityComparer.Instance);
        public void Add(TSource source, TComponent component) => _map[source] = component;
        public bool TryGet(TSource source, ref TComponent component)
            => source != null && _map.TryGetValue(source, out component);
    }
    public partial interface IMarrowEntityExtender
    {
        public static readonly FusionComponentCache<MarrowEntity, NetworkEntity> Cache = new();
        MarrowEntity MarrowEntity { get; }
    }
    sealed class MarrowEntityExtender : IMarrowEntityExtender
    {
        public MarrowEntity MarrowEntity { get; init; }
    }
    public partial class NetworkEntity
    {
        readonly object _extender;
        public NetworkEntity(ushort id, MarrowEntity entity, byte owner)
        {
            ID = id; OwnerID = owner;
            _extender = new MarrowEntityExtender { MarrowEntity = entity };
        }
        /// <summary>
        /// LabFusion's NetworkEntity holds the extenders connected to it at runtime; this stub
        /// holds only the one made in the constructor, so any other T gives default.
        /// </summary>
        public T GetExtender<T>() => _extender is T t ? t : default;
        public ushort ID { get; }
        public byte OwnerID { get; set; }
        public bool IsOwner => OwnerID == PlayerIDManager.LocalSmallID;
        // nothing in this two-player stand-in locks ownership
        public bool IsOwnerLocked => false;
        public bool IsRegistered => NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup.TryGetValue(ID, out var e) && e == this;
    }
    public partial class NetworkEntityManager
    {
        public static EntityIDManager IDManager { get; } = new EntityIDManager();

        public static void TakeOwnership(NetworkEntity entity)
        {
            if (!NetworkInfo.HasServer || entity == null || entity.IsOwner) return;
            entity.OwnerID = PlayerIDManager.LocalSmallID;
            ushort id = entity.ID;
            FusionWire.Queue(FusionWire.Own, w => w.Write(id), "own entity " + id);
        }

        public static NetworkEntity Register(MarrowEntity entity, ushort id, byte owner)
        {
            var ne = new NetworkEntity(id, entity, owner);
            IDManager.RegisteredEntities.IDEntityLookup[id] = ne;
            IMarrowEntityExtender.Cache.Add(entity, ne);
            return ne;
        }

        // the entity's place in the level, the same in both processes
        public static string PathOf(Component c)
        {
            string p = c.gameObject.name;
            for (var t = c.transform.parent; !ReferenceEquals(t, null); t = t.parent) p = t.gameObject.name + "/" + p;
            return p;
        }
        public static MarrowEntity FindByPath(string path)
        {
            foreach (var me in Object.FindObjectsOfType<MarrowEntity>())
                if (PathOf(me) == path) return me;
            return null;
        }
    }
    public partial class NetworkPlayer
    {
        static readonly List<NetworkPlayer> _players = new();
        public static NetworkPlayer Add(PlayerID id, RigManager rig)
        {
            var np = new NetworkPlayer { PlayerID = id, RigRefs = new RigRefs { RigManager = rig } };
            _players.Add(np);
            return np;
        }
        public bool HasRig => RigRefs.RigManager != null;
        public PlayerID PlayerID { get; private set; }
        public static IReadOnlyList<NetworkPlayer> Players => _players;
        public RigRefs RigRefs { get; private set; }
    }
    public partial class NetworkPlayerManager
    {
        public static bool TryGetPlayer(byte smallId, out NetworkPlayer player)
        {
            foreach (var np in NetworkPlayer.Players)
                if (np.PlayerID.SmallID == smallId) { player = np; return true; }
            player = null; return false;
        }
        public static bool TryGetPlayer(RigManager rigManager, out NetworkPlayer player)
        {
            foreach (var np in NetworkPlayer.Players)
                if (rigManager != null && ReferenceEquals(np.RigRefs.RigManager, rigManager)) { player = np; return true; }
            player = null; return false;
        }
    }
    public partial class RigRefs
    {
        public RigManager RigManager { get; set; }
    }
}
