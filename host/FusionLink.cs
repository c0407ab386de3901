// Joins two host/ processes through the LabFusion stand-in (--fusion host|join PORT, loopback only).
// Each frame both sides send their rig's pose, the bodies of the entities they own and the queued
// records (module messages, metadata, ownership, creations), then wait for the other side's frame:
// the two advance in lockstep. The other player shows here as a second, kinematic rig.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Interaction;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Player;
using UnityEngine;

namespace HostApp;

public static class FusionLink
{
    static BinaryReader _in;
    static BinaryWriter _out;
    static byte _peer;
    static Rig _remote;

    // Called once, after the level and the local rig are built and before the mod is loaded.
    public static void Start(string role, int port)
    {
        if (role != "host" && role != "join") throw new ArgumentException("--fusion host|join PORT");
        bool host = role == "host";
        var c = host ? Accept(port) : Connect(port);
        c.NoDelay = true;
        c.ReceiveTimeout = 120_000;
        _in = new BinaryReader(c.GetStream());
        _out = new BinaryWriter(c.GetStream());
        byte me = (byte)(host ? 0 : 1);
        _peer = (byte)(1 - me);
        PlayerIDManager.LocalSmallID = me;
        var mine = new PlayerID(me, true);
        var theirs = new PlayerID(_peer, false);
        PlayerIDManager.Add(mine);
        PlayerIDManager.Add(theirs);
        // Moved by the other side's pose, not by physics here; on the level's layer, since the
        // mod's casts skip the layers of its own player's colliders.
        _remote = Rig.Build("Remote Player", Vector3.zero);
        foreach (var rb in Bodies(_remote)) { rb.isKinematic = true; rb.useGravity = false; rb.gameObject.layer = 0; }
        // the joiner spawns 2 m to the side of the host, not inside them
        if (!host) Program.Player.Teleport(Program.Player.Feet + Vector3.right * 2f);
        NetworkPlayer.Add(mine, Program.Player.Manager);
        NetworkPlayer.Add(theirs, _remote.Manager);
        // The level's NPCs are networked from the start (the server owns them); loose props
        // are networked when somebody first acts on them (PropSender).
        ushort id = 1;
        foreach (var e in UnityEngine.Object.FindObjectsOfType<MarrowEntity>())
            if (e.GetComponentInChildren<AIBrain>() != null) NetworkEntityManager.Register(e, id++, 0);
        NetworkInfo.HasServer = true;
        Console.WriteLine($"[host] fusion {role} on 127.0.0.1:{port}, player {me}");
    }

    static TcpClient Accept(int port)
    {
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        var t = l.AcceptTcpClientAsync();
        if (!t.Wait(60_000)) throw new TimeoutException("no player joined within 60 s");
        l.Stop();
        return t.Result;
    }

    static TcpClient Connect(int port)
    {
        for (int i = 0; ; i++)
        {
            try { return new TcpClient(IPAddress.Loopback.ToString(), port); }
            catch (SocketException) when (i < 600) { System.Threading.Thread.Sleep(100); }
        }
    }

    static Rigidbody[] Bodies(Rig r)
    {
        var t = r.Phys.torso;
        return new[] { t.rbPelvis, t.rbSpine, t.rbChest, t.rbHead, r.Phys.rbKnee, r.Phys.rbFeet, r.LeftH.rb, r.RightH.rb };
    }

    static void Put(BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
    static void Put(BinaryWriter w, Quaternion q) { w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
    static Vector3 V(BinaryReader r) => new(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    static Quaternion Q(BinaryReader r) => new(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());

    static IEnumerable<(ushort id, Rigidbody rb)> EntityBodies(bool mine)
    {
        foreach (var ne in NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup.Values)
        {
            if (ne.IsOwner != mine) continue;
            var me = ne.GetExtender<IMarrowEntityExtender>()?.MarrowEntity;
            var rb = me != null ? me.GetComponent<Rigidbody>() : null;
            if (rb != null) yield return (ne.ID, rb);
        }
    }

    // Called once a frame, after the script's input and before OnFixedUpdate.
    public static void Frame()
    {
        if (_in == null) return;
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        foreach (var rb in Bodies(Program.Player)) { Put(w, rb.position); Put(w, rb.rotation); Put(w, rb.velocity); }
        Put(w, Program.Player.Head.position); Put(w, Program.Player.Head.rotation);
        var owned = EntityBodies(true).ToList();
        w.Write(owned.Count);
        foreach (var (id, rb) in owned) { w.Write(id); Put(w, rb.position); Put(w, rb.rotation); Put(w, rb.velocity); Put(w, rb.angularVelocity); }
        w.Write(FusionWire.Out.Count);
        foreach (var rec in FusionWire.Out) { w.Write(rec.Length); w.Write(rec); }
        FusionWire.Out.Clear();
        byte[] frame;
        try
        {
            _out.Write((int)ms.Length); _out.Write(ms.ToArray()); _out.Flush();
            frame = _in.ReadBytes(_in.ReadInt32());
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException)
        {
            Console.WriteLine("[host] fusion: the other player left");
            _in = null; NetworkInfo.HasServer = false;
            UnityEngine.Object.Destroy(_remote.Manager.gameObject);
            _remote = null;
            return;
        }
        var r = new BinaryReader(new MemoryStream(frame));
        var poses = Bodies(_remote).Select(_ => (p: V(r), q: Q(r), v: V(r))).ToArray();
        var head = (p: V(r), q: Q(r));
        var theirs = new List<(ushort id, Vector3 p, Quaternion q, Vector3 v, Vector3 av)>();
        for (int n = r.ReadInt32(); n > 0; n--) theirs.Add((r.ReadUInt16(), V(r), Q(r), V(r), V(r)));
        var recs = new List<byte[]>();
        for (int n = r.ReadInt32(); n > 0; n--) recs.Add(r.ReadBytes(r.ReadInt32()));

        // their records first (ownership may change hands), then their rig and bodies
        FusionWire.Tick();
        foreach (var rec in recs) FusionWire.Receive(_peer, rec);
        var rbs = Bodies(_remote);
        for (int i = 0; i < rbs.Length; i++) Place(rbs[i], poses[i].p, poses[i].q, poses[i].v, Vector3.zero);
        _remote.Head.SetPositionAndRotation(head.p, head.q);
        var lookup = NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup;
        foreach (var b in theirs)
            if (lookup.TryGetValue(b.id, out var ne) && !ne.IsOwner && ne.GetExtender<IMarrowEntityExtender>()?.MarrowEntity is { } me
                && me != null && me.GetComponent<Rigidbody>() is { } rb && rb != null)
                Place(rb, b.p, b.q, b.v, b.av);
        // the art rig runs on the other player's rig too, so the mod's patch sees it
        _remote.Art.ArtOutputLateUpdate(_remote.Phys);
    }

    static void Place(Rigidbody rb, Vector3 p, Quaternion q, Vector3 v, Vector3 av)
    {
        rb.position = p; rb.rotation = q; rb.velocity = v; rb.angularVelocity = av;
        rb.transform.SetPositionAndRotation(p, q);
    }

    // Appends the other player's body and the network records since the last print.
    public static void Print(StringBuilder sb)
    {
        if (_remote != null)
        {
            var anim = _remote.Avatar.animator;
            var hips = anim.GetBoneTransform(HumanBodyBones.Hips);
            float Bend(HumanBodyBones b) => Quaternion.Angle(hips.rotation, anim.GetBoneTransform(b).rotation);
            sb.AppendLine($"remote pos {Report.V(_remote.Feet)} vel {Report.V(_remote.Pelvis.velocity)} lean {Quaternion.Angle(_remote.Avatar.transform.rotation, hips.rotation):0.0} legs {Bend(HumanBodyBones.LeftUpperLeg):0.0} {Bend(HumanBodyBones.RightUpperLeg):0.0}");
        }
        foreach (var g in FusionWire.Log.GroupBy(s => s))
            sb.AppendLine($"net {g.Key}{(g.Count() > 1 ? " x" + g.Count() : "")}");
        FusionWire.Log.Clear();
    }
}
