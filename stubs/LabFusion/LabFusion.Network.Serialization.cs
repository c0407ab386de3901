// Stand-in for LabFusion.Network.Serialization: the wire format the mod's WebStateData/WebEventData
// write and read. NetSerializer is one writer/reader pair over real little-endian bytes.
using System.IO;
using UnityEngine;

namespace LabFusion.Network.Serialization
{
    public partial interface INetSerializable
    {
        int? GetSize();
        void Serialize(INetSerializer serializer);
    }
    public partial interface INetSerializer
    {
        bool IsReader { get; }
        void SerializeValue(ref byte value);
        void SerializeValue(ref Quaternion value);
        void SerializeValue(ref Vector3 value);
        void SerializeValue(ref float value);
        void SerializeValue(ref ushort value);
    }

    // new NetSerializer() writes; new NetSerializer(bytes) reads.
    public sealed class NetSerializer : INetSerializer
    {
        readonly BinaryWriter _w;
        readonly BinaryReader _r;
        public NetSerializer() => _w = new BinaryWriter(new MemoryStream());
        public NetSerializer(byte[] data) => _r = new BinaryReader(new MemoryStream(data));
        public bool IsReader => _r != null;
        public byte[] ToArray() => ((MemoryStream)_w.BaseStream).ToArray();

        /// <summary>
        /// The bytes hold only the values in call order, with no size prefix, and GetSize is not
        /// consulted; Read works only because the same Serialize body reads them back in that
        /// order.
        /// </summary>
        public static byte[] Write(INetSerializable data)
        {
            var s = new NetSerializer();
            data.Serialize(s);
            return s.ToArray();
        }
        public static T Read<T>(byte[] bytes) where T : INetSerializable, new()
        {
            var t = new T();
            t.Serialize(new NetSerializer(bytes));
            return t;
        }

        public void SerializeValue(ref byte value) { if (IsReader) value = _r.ReadByte(); else _w.Write(value); }
        public void SerializeValue(ref ushort value) { if (IsReader) value = _r.ReadUInt16(); else _w.Write(value); }
        public void SerializeValue(ref float value) { if (IsReader) value = _r.ReadSingle(); else _w.Write(value); }
        public void SerializeValue(ref Vector3 value)
        {
            SerializeValue(ref value.x); SerializeValue(ref value.y); SerializeValue(ref value.z);
        }
        public void SerializeValue(ref Quaternion value)
        {
            SerializeValue(ref value.x); SerializeValue(ref value.y); SerializeValue(ref value.z); SerializeValue(ref value.w);
        }
    }
}
