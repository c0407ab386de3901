// Stand-in for LabFusion.Player: player ids (host 0, joiner 1) and their metadata. The local
// player's metadata changes are passed on to the peer.
using System.Collections.Generic;
using LabFusion.Network;

namespace LabFusion.Player
{
    public partial class LocalPlayer
    {
        public static PlayerMetadata Metadata => PlayerIDManager.GetPlayerID(PlayerIDManager.LocalSmallID)?.Metadata;
    }
    public partial class NetworkMetadata
    {
        readonly Dictionary<string, string> _values = new();
        readonly bool _local;
        public NetworkMetadata(bool local) => _local = local;

        public bool TryGetMetadata(string key, ref string value) => _values.TryGetValue(key, out value);
        public bool TrySetMetadata(string key, string value)
        {
            Set(key, value);
            if (_local && NetworkInfo.HasServer)
                FusionWire.Queue(FusionWire.Meta, w => { w.Write(key); w.Write(value); }, "meta " + key + "=" + value);
            return true;
        }
        internal void Set(string key, string value) => _values[key] = value;
    }
    public partial class PlayerID
    {
        public PlayerID(byte smallId, bool isMe)
        {
            SmallID = smallId; IsMe = isMe;
            Metadata = new PlayerMetadata { Metadata = new NetworkMetadata(isMe) };
        }
        public bool IsMe { get; }
        public PlayerMetadata Metadata { get; }
        public byte SmallID { get; }
    }
    public partial class PlayerIDManager
    {
        static readonly Dictionary<byte, PlayerID> _ids = new();
        public static void Add(PlayerID id) => _ids[id.SmallID] = id;
        public static PlayerID GetPlayerID(byte smallId) => _ids.TryGetValue(smallId, out var id) ? id : null;
        public static byte LocalSmallID { get; set; }
    }
    public partial class PlayerMetadata
    {
        public NetworkMetadata Metadata { get; set; }
    }
}
