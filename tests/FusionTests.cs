// Multiplayer jobs: two host/ processes joined through the LabFusion stand-in.
using System.Text.RegularExpressions;
using LabFusion.Network.Serialization;
using UnityEngine;
using Xunit;
using static WebSlinger.Tests.HostRun;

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
    static (string[] a, string[] b) Pair(string job, string b = null) => HostPair.Files($"fusion_{job}_a.txt", b ?? $"fusion_{job}_b.txt");

    // The vector after LABEL in a print, e.g. V(p, "player pos .*? vel").
    static Vector3 V(string text, string label)
    {
        var m = Regex.Match(text, label + @" \(([-0-9.]+), ([-0-9.]+), ([-0-9.]+)\)");
        Assert.True(m.Success, "no " + label);
        float F(int i) => float.Parse(m.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture);
        return new Vector3(F(1), F(2), F(3));
    }

    [Fact]
    public void J04_FusionDetectedAndHandlersRegistered()
    {
        var (a, b) = Pair("j04");
        foreach (var o in new[] { string.Concat(a), string.Concat(b) })
        {
            Assert.Contains("Fusion web sync registered.", o);
            Assert.Contains("Loaded. Fusion sync: on", o);
        }
        Assert.Contains("[host] fusion host on 127.0.0.1", a[0]);
        Assert.Matches(@"net sent WebStateMessage \d+ B", a[1]);
        Assert.Matches(@"net recv WebStateMessage \d+ B", b[1]);
        Assert.Contains("Loaded. Fusion sync: Fusion not installed", HostRun.Run("0.1 end"));
    }

    [Fact]
    public void J58_MyWebDrawnOnTheOtherSide()
    {
        var (a, b) = Pair("j58");
        Assert.Matches(@"hand right Attached .* anchor \(0\.30, 3\.16, 6\.00\)", a[1]);
        // there: a web from the wall anchor to this player's right hand, with its splat and thwip
        Assert.Matches(@"line Web Line \d+ \(0\.30, 3\.16, 6\.00\) -> \(0\.30, 1\.2\d, 0\.\d+\)", b[1]);
        Assert.Contains("Web Splat x1", b[1]);
        Assert.Contains("sound thwip", b[1]);
        // let go: it dangles there too, and the state stops after the idle packet
        Assert.Matches(@"hand right Idle", a[2]);
        Assert.Matches(@"line Web Line \d+ \(0\.30, 3\.16, 6\.00\) -> \(0\.\d+, 0\.\d+, 0\.\d+\)", b[2]);
        Assert.Contains("sound snap", b[2]);
    }

    [Fact]
    public void J59_MyLeanLegsAndGlideShownOnMyRigThere()
    {
        var (a, b) = Pair("j59");
        // swinging: the other side's copy of this rig leans and bends its legs like this one
        float lean = Num(a[1], @"body lean ([0-9.]+)"), leg = Num(a[1], @"body lean [0-9.]+ legs ([0-9.]+)");
        Assert.True(lean > 20 && leg > 20, a[1]);
        Assert.InRange(Num(b[1], @"remote pos .* lean ([0-9.]+)"), lean - 8, lean + 8);
        Assert.InRange(Num(b[1], @"remote pos .* legs ([0-9.]+)"), leg - 8, leg + 8);
        // gliding: the body lies forward there too
        Assert.True(Num(b[2], @"remote pos .* lean ([0-9.]+)") > 60, b[2]);
    }

    [Fact]
    public void J60_OneShotEventsMirrored()
    {
        var (a, b) = Pair("j60");
        // web ball: the ball flies there and its tether holds the prop there too
        Assert.Contains("net recv WebEventMessage 51 B x2", b[1]);
        Assert.Contains("joint SpringJoint on Prop", b[1]);
        // bridge, then "Clear all webs" takes it (and the tether) away there
        Assert.Contains("Web Bridge x1", a[2]);
        Assert.Contains("Web Bridge x1", b[2]);
        Assert.DoesNotContain("Web Bridge", b[3]);
        Assert.DoesNotContain("joint", b[3]);
        // zip sound, and the enemy tied to the wall
        Assert.Contains("sound zip", b[4]);
        Assert.Contains("joint SpringJoint on Enemy", a[5]);
        Assert.Contains("joint SpringJoint on Enemy", b[5]);
    }

    [Fact]
    public void J61_OwnershipOfAPulledProp()
    {
        var (a, b) = Pair("j61");
        Assert.Contains("net sent create entity 1001 Prop", b[1]);
        Assert.Contains("net sent own entity 1001", b[1]);
        Assert.Contains("net recv create entity 1001 Prop", a[1]);
        Assert.Contains("net recv own entity 1001", a[1]);
        // the joiner owns it now, so here the prop follows the joiner's yank
        var there = V(b[2], "prop pos");
        Assert.True((V(a[2], "prop pos") - there).magnitude < 0.05f && there.z < 2f, a[2]);
    }

    [Fact]
    public void J62_WebThePlayerAndPullThem()
    {
        var (a, b) = Pair("j62");
        Assert.Matches(@"hand right Attached .* anchor \(0\.0\d, 0\.9\d, 3\.8\d\)", a[1]);
        // stepping back pulls them toward this hand (-z), on their side and on this one
        Assert.True(V(b[2], "player pos .*? vel").z < -3f, b[2]);
        Assert.True(V(a[2], "remote pos .*? vel").z < -3f, a[2]);
    }

    [Fact]
    public void J63_TieThePlayerToAWallUntilItWearsOff()
    {
        var (a, b) = Pair("j63");
        // held at the wall (z 6), off the ground, on both sides
        var held = V(b[1], "player pos");
        Assert.True(held.z > 5.5f && held.y > 1f, b[1]);
        Assert.True((V(a[1], "remote pos") - held).magnitude < 0.2f, a[1]);
        Assert.Contains("grounded False", b[1]);
        // worn off: dropped to the ground
        Assert.Contains("grounded True", b[2]);
        Assert.True(V(b[2], "player pos").y < 0.1f, b[2]);
    }

    [Fact]
    public void J64_LandingAndWebStrikeHitThePlayer()
    {
        var (a, b) = Pair("j64");
        Assert.Contains("net sent WebEventMessage 51 B", a[1]);
        Assert.Contains("net recv WebEventMessage 51 B", b[1]);
        // knocked away from the landing (-x) with the hit's buzz
        Assert.True(V(b[1], "player pos .*? vel").x < -0.3f, b[1]);
        Assert.Contains("buzz left 0.10s 0.80", b[1]);
        // a double-tap zip along a web on them ends in Moves.StrikePlayer: the strike's buzz here, and they are knocked up
        (a, b) = Pair("j64_zip");
        Assert.Contains("buzz right 0.15s 1.00", a[1]);
        Assert.Contains("buzz left 0.10s 0.80", b[1]);
        Assert.True(V(b[1], "player pos .*? vel").y > 2f, b[1]);
    }

    [Fact]
    public void J29_WebBallOnAPlayerPushesAndTiesThem()
    {
        var (a, b) = HostPair.Files("fusion_ball_a.txt", "fusion_ball_b.txt");
        // the shot, the hit and the trap; there they are pushed toward the wall, buzz, and a strand runs to the wall
        Assert.Contains("net sent WebEventMessage 51 B x3", a[1]);
        Assert.True(V(b[1], "player pos .*? vel").z > 1f, b[1]);
        Assert.Contains("buzz left 0.10s 0.80", b[1]);
        Assert.Matches(@"line Web Line \d+ \([-\d.]+, [-\d.]+, 6\.00\) -> \([-\d.]+, [-\d.]+, 3\.\d+\)", b[1]);
        // safe mode: only the shot is sent and they stay put
        (a, b) = HostPair.Files("fusion_ball_a.txt", "fusion_ball_b_safe.txt");
        Assert.Matches(@"net sent WebEventMessage 51 B\r?\n", a[1]);
        Assert.True((V(b[1], "player pos") - new Vector3(0, 0, 3.5f)).magnitude < 0.01f, b[1]);
    }

    [Fact]
    public void J65_RipYourselfFree()
    {
        var (a, b) = Pair("j65");
        Assert.Contains("hand right Attached", a[1]);
        // they grip the line and tear it: this hand lets go
        Assert.Contains("buzz right 0.20s 1.00", b[2]);
        Assert.Contains("net sent WebEventMessage 51 B", b[2]);
        Assert.Contains("hand right Idle", a[2]);
        Assert.Contains("sound snap", a[2]);
    }

    [Fact]
    public void J66_SafeModeOnEitherSideStopsIt()
    {
        foreach (var (x, y) in new[] { ("fusion_j66_a.txt", "fusion_j66_b.txt"), ("fusion_j66_c.txt", "fusion_j62_b.txt") })
        {
            var (a, b) = HostPair.Files(x, y);
            Assert.Contains("DynamicSpiderMan.SafeMode=1", a[1]);
            // the web does not stick to the player (it lands behind them) and nobody is pulled
            Assert.DoesNotMatch(@"anchor \(0\.0\d, 0\.9\d, 3\.8\d\)", a[1]);
            Assert.True(V(b[2], "player pos .*? vel").magnitude < 0.1f, b[2]);
            Assert.Equal(4f, V(b[2], "player pos").z, 2);
        }
    }
}
