// Multiplayer jobs (issue 9): two host/ processes joined through the LabFusion stand-in.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LabFusion.Network.Serialization;
using UnityEngine;
using Xunit;

namespace WebSlinger.Tests;

public class FusionTests
{
    [Fact]
    public void WebDataComesBackEqualThroughWriterAndReader()
    {
        var e = new WebEventData { Kind = 11, A = new Vector3(1, 2, 3), B = new Vector3(-4, 5.5f, 6), C = Vector3.up, Id = 7,
                                   Layer = 2, Skin = 3, Key = 65000, Entity = 1001, Index = 4, Life = 30.5f, Target = 1 };
        byte[] eb = NetSerializer.Write(e);
        Assert.Equal(e.GetSize(), eb.Length);
        var e2 = NetSerializer.Read<WebEventData>(eb);
        Assert.Equal((e.Kind, e.A, e.B, e.C, e.Id, e.Layer, e.Skin, e.Key, e.Entity, e.Index, e.Life, e.Target),
                     (e2.Kind, e2.A, e2.B, e2.C, e2.Id, e2.Layer, e2.Skin, e2.Key, e2.Entity, e2.Index, e2.Life, e2.Target));

        var s = new WebStateData { ModeL = 2, ModeR = 3, FlagsL = 1, FlagsR = 4, Pose = 5, Skin = 2, Glide = 200, PlayerL = 2, BoneL = 3,
                                   LocalL = new Vector3(0.1f, 0.2f, 0.3f), LenL = 4.5f, LenR = 1f, Tilt = new Quaternion(0, 0.6f, 0, 0.8f),
                                   Legs = new byte[] { 1, 2, 3, 4, 5, 6, 7 } };
        s.PtsL.AddRange(new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(7, 8, 9) });
        s.PtsR.AddRange(new[] { Vector3.zero, Vector3.one });
        byte[] sb = NetSerializer.Write(s);
        Assert.Equal(s.GetSize(), sb.Length);
        var s2 = NetSerializer.Read<WebStateData>(sb);
        Assert.Equal((s.ModeL, s.ModeR, s.FlagsL, s.FlagsR, s.Pose, s.Skin, s.Glide, s.PlayerL, s.PlayerR, s.BoneL, s.BoneR, s.LocalL, s.LocalR, s.LenL, s.LenR),
                     (s2.ModeL, s2.ModeR, s2.FlagsL, s2.FlagsR, s2.Pose, s2.Skin, s2.Glide, s2.PlayerL, s2.PlayerR, s2.BoneL, s2.BoneR, s2.LocalL, s2.LocalR, s2.LenL, s2.LenR));
        Assert.Equal(s.PtsL, s2.PtsL);
        Assert.Equal(s.PtsR, s2.PtsR);
        Assert.Equal(s.Legs, s2.Legs);
        Assert.Equal((s.Tilt.x, s.Tilt.y, s.Tilt.z, s.Tilt.w), (s2.Tilt.x, s2.Tilt.y, s2.Tilt.z, s2.Tilt.w));
    }
}
