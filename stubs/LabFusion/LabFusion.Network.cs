// Stand-in for LabFusion.Network: server state and the module message relay. FusionWire is the
// stand-in's own plumbing: records queued for the peer (host/FusionLink ships them over loopback
// TCP each frame) and the handling of the peer's records on arrival.
using System;
using System.Collections.Generic;
using System.IO;
using LabFusion.Entities;
using LabFusion.Network.Serialization;
using LabFusion.Player;
using LabFusion.SDK.Modules;

namespace LabFusion.Network
{
    public partial class MessageRelay
    {
        public static void RelayModule<TMessage, TData>(TData data, MessageRoute route)
            where TMessage : ModuleMessageHandler where TData : INetSerializable
        {
            if (!NetworkInfo.HasServer) return;
            byte[] bytes = NetSerializer.Write(data);
            FusionWire.Queue(FusionWire.Module, w => { w.Write(typeof(TMessage).FullName); w.Write(bytes.Length); w.Write(bytes); },
                typeof(TMessage).Name + " " + bytes.Length + " B");
        }
    }
    // with two players every route leads to the other one, and loopback TCP loses nothing
    public partial struct MessageRoute
    {
        public MessageRoute(RelayType type, NetworkChannel channel) { }
    }
    public enum NetworkChannel
    {
        Reliable = 0,
        Unreliable = 1,
    }
    public partial class NetworkInfo
    {
        // true while the two host/ processes are joined
        public static bool HasServer { get; set; }
    }
    public partial struct ReceivedMessage
    {
        public byte[] Bytes;
        public T ReadData<T>() where T : INetSerializable, new() => NetSerializer.Read<T>(Bytes);
        public byte? Sender { get; set; }
    }
    public enum RelayType
    {
        ToOtherClients = 3,
        ToOthers = 5,
    }

    public static class FusionWire
    {
        public const byte Module = 1, Meta = 2, Own = 3, Create = 4;
        // records for the peer, taken by host/ each frame
        public static readonly List<byte[]> Out = new();
        // "sent ..." / "recv ..." lines since the last print
        public static readonly List<string> Log = new();
        static readonly List<Action> _later = new();

        public static void Queue(byte kind, Action<BinaryWriter> body, string what)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(kind);
            body(w);
            Out.Add(ms.ToArray());
            Log.Add("sent " + what);
        }

        // runs at the next frame, after the peer's frame has arrived (a round trip)
        public static void Later(Action a) => _later.Add(a);

        public static void Tick()
        {
            var now = _later.ToArray();
            _later.Clear();
            foreach (var a in now) a();
        }

        public static void Receive(byte sender, byte[] record)
        {
            var r = new BinaryReader(new MemoryStream(record));
            string what;
            switch (r.ReadByte())
            {
                case Module:
                {
                    string name = r.ReadString();
                    var bytes = r.ReadBytes(r.ReadInt32());
                    what = name.Substring(name.LastIndexOf('.') + 1) + " " + bytes.Length + " B";
                    Log.Add("recv " + what);
                    try { ModuleMessageManager.Deliver(name, new ReceivedMessage { Sender = sender, Bytes = bytes }); }
                    catch (Exception e) { Console.WriteLine("[LabFusion] [Error] " + name + ": " + e); }
                    return;
                }
                case Meta:
                {
                    string k = r.ReadString(), v = r.ReadString();
                    PlayerIDManager.GetPlayerID(sender)?.Metadata.Metadata.Set(k, v);
                    what = "meta " + k + "=" + v;
                    break;
                }
                case Own:
                {
                    ushort id = r.ReadUInt16();
                    if (NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup.TryGetValue(id, out var ne)) ne.OwnerID = sender;
                    what = "own entity " + id;
                    break;
                }
                case Create:
                {
                    ushort id = r.ReadUInt16();
                    string path = r.ReadString();
                    var me = NetworkEntityManager.FindByPath(path);
                    if (me != null) NetworkEntityManager.Register(me, id, 0);
                    what = "create entity " + id + " " + path;
                    break;
                }
                default: what = "unknown record"; break;
            }
            Log.Add("recv " + what);
        }
    }
}
