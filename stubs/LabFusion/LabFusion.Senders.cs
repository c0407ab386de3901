// Stand-in for LabFusion.Senders: networks a level entity that was not networked yet. It gets an id
// (the same on both sides: the record carries it), the server (id 0) owns it, and the callback
// runs at the next frame, as after a round trip.
using System;
using Il2CppSLZ.Marrow.Interaction;
using LabFusion.Entities;
using LabFusion.Network;

namespace LabFusion.Senders
{
    public partial class PropSender
    {
        static int _made;

        public static void SendPropCreation(MarrowEntity entity, Action<NetworkEntity> onFinished = null)
        {
            if (!NetworkInfo.HasServer || entity == null) return;
            NetworkEntity ne = null;
            if (!IMarrowEntityExtender.Cache.TryGet(entity, ref ne))
            {
                // odd ids from the joiner, even from the host, so two creations never clash
                ushort id = (ushort)(1000 + 2 * _made++ + Player.PlayerIDManager.LocalSmallID);
                string path = NetworkEntityManager.PathOf(entity);
                ne = NetworkEntityManager.Register(entity, id, 0);
                FusionWire.Queue(FusionWire.Create, w => { w.Write(id); w.Write(path); }, "create entity " + id + " " + path);
            }
            if (onFinished != null) FusionWire.Later(() => onFinished(ne));
        }
    }
}
