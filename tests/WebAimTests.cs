// Aiming and the gates on shooting: J20, J21, J23-J28, each run from its host/scripts file.
using System;
using Xunit;
using static WebSlinger.Tests.HostRun;

namespace WebSlinger.Tests;

public class WebAimTests
{
    [Fact]
    public void J20_YankThePropToYou()
    {
        var p = Prints("j20_yank_prop.txt");
        Assert.Contains("hand right Attached", p[1]);
        Assert.Contains("sound zip", p[2]);                       // the yank
        Assert.Contains("hand right Idle", p[3]);                 // let go once it came close
        // Index 2 of the vector is z.
        Assert.True(Vec(p[3], "prop pos")[2] < 1f, p[3]);         // pulled from z = 3 to the player
    }

    [Fact]
    public void J21_EnemyAimSnap()
    {
        var p = Prints("j21_enemy_snap.txt");
        var a = Vec(p[1], "anchor");
        // The anchor must be within 0.4 of x = -2.5 and z = 3.5; y is not checked.
        Assert.True(Math.Abs(a[0] + 2.5f) < 0.4f && Math.Abs(a[2] - 3.5f) < 0.4f, p[1]);   // on the enemy
        Assert.Equal(6f, Vec(p[2], "anchor")[2]);                 // snap off: the wall behind
    }

    [Fact]
    public void J23_SkyWebModes()
    {
        var p = Prints("j23_sky_webs.txt");
        Assert.Contains("hand right Flying", p[1]);
        Assert.Equal(25f, Vec(p[2], "anchor")[2]);                // the building, 175 m off
        // The anchor's y must be at least 1.2 + 0.45 × 40 = 19.2.
        Assert.True(Vec(p[3], "anchor")[1] >= 1.2f + 0.45f * 40f, p[3]);
        // That web leaves no splat.
        Assert.DoesNotContain("Web Splat", p[3]);
        Assert.Contains("hand right Streaming", p[4]);
        Assert.Contains("line Web Stream ", p[4]);
        Assert.Equal(0f, Vec(p[5], "anchor")[1]);                 // the stream stuck to the ground
    }

    [Fact]
    public void J24_AimMarkerOnHalfPress()
    {
        var p = Prints("j24_aim_marker.txt");
        var lo = Vec(p[1], "line Web Aim Marker 2");
        // z must be within 0.05 of 24.95 and y strictly between 22.5 and 22.8.
        Assert.True(Math.Abs(lo[2] - 24.95f) < 0.05f && lo[1] > 22.5f && lo[1] < 22.8f, p[1]);   // at the building
        Assert.DoesNotContain("line Web Aim Marker", p[2]);
        // Concat joins every print, so "thwip" may not appear anywhere in the run.
        Assert.DoesNotContain("thwip", string.Concat(p));
    }

    [Fact]
    public void J25_WhichHandsShoot()
    {
        var p = Prints("j25_web_hands.txt");
        // The left hand stays Idle and no Web Line is drawn, while the right hand still attaches.
        Assert.Contains("hand left Idle", p[1]);
        Assert.DoesNotContain("Web Line", p[1]);
        Assert.Contains("hand right Attached", p[2]);
    }

    [Fact]
    public void J26_NoWebInMenuOrHoldingAGun()
    {
        var p = Prints("j26_input_safety.txt");
        Assert.Contains("game menu open", p[1]);
        // Prints 1 to 4 must all show an idle hand with no line.
        for (int i = 1; i <= 4; i++)
        {
            Assert.Contains("hand right Idle", p[i]);
            Assert.DoesNotContain("Web Line", p[i]);
        }
        Assert.Contains("hand right Attached", p[5]);             // a fresh press with empty hands
    }

    [Fact]
    public void J27_WebsOnOff()
    {
        var p = Prints("j27_webs_off.txt");
        // [^\n]*\n requires the right hand's line to come directly after the left hand's.
        Assert.Matches("hand left Attached[^\n]*\nhand right Attached", p[1]);
        Assert.Matches("hand left Idle[^\n]*\nhand right Idle", p[2]);
        Assert.Contains("Web Line x2", p[2]);                     // both left hanging
        Assert.Contains("hand right Idle", p[3]);
        // After the webs are turned off, a press makes no "thwip".
        Assert.DoesNotContain("thwip", p[3]);
    }

    [Fact]
    public void J28_ClearAllWebs()
    {
        var p = Prints("j28_clear_all.txt");
        Assert.Contains("Web Line x2", p[1]);
        Assert.Matches("hand left Idle[^\n]*\nhand right Idle", p[2]);
        // Neither a line nor a splat may remain after clearing.
        Assert.DoesNotMatch("Web (Line|Splat)", p[2]);
    }
}
