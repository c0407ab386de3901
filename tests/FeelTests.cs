// Body, feel and controller jobs: J39-J47, J57, each run from its host/scripts file.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static WebSlinger.Tests.HostRun;

namespace WebSlinger.Tests;

public class FeelTests
{
    [Fact]
    public void J39_SuperheroLandingShockwave()
    {
        var p = Prints("j39_hero_landing.txt");
        Assert.Contains("sound splat at (0.0, 0.0, 2.5) vol 0.59 pitch 0.50", p[2]);   // the slam
        Assert.Contains("line Landing Ring 40 ", p[2]);
        Assert.Contains("line Landing Ring Inner 40 ", p[2]);
        float[] prop = N(p[2], "prop pos"), enemy = N(p[2], "enemy pos");
        Assert.True(prop[3] > 1.5f && prop[4] > 0.5f, p[2]);                 // out (+x) and up
        Assert.True(enemy[3] < -1f && enemy[4] > 0.5f, p[2]);                // out (-x) and up
        Assert.True(N(p[4], "prop pos")[0] > 2.5f && N(p[4], "enemy pos")[0] < -2.9f, p[4]);
        Assert.DoesNotContain("Landing Ring", p[4]);                         // the rings fade out
    }

    [Fact]
    public void J40_WebWingsGlide()
    {
        var p = Prints("j40_web_wings.txt");
        float[] a = N(p[1], "player pos"), b = N(p[2], "player pos");
        Assert.InRange(b[4], -6f, -4.5f);                                    // the fall eased toward 3.5 m/s
        Assert.True(a[5] > 8f && b[5] > a[5] + 3f, p[2]);                    // traded forward, along the look
        Assert.Equal(72f, N(p[2], "body lean")[0]);                          // the belly-down glide pose
        Assert.True(N(p[3], "player pos")[4] < -10f, p[3]);                  // arms down: falling again
    }

    [Fact]
    public void J41_SpeedStreaks()
    {
        var p = Prints("j41_speed_streaks.txt");
        Assert.DoesNotContain("line Speed Streak", p[1]);                    // 9.8 m/s: too slow
        var streaks = Regex.Matches(p[2], @"line Speed Streak 2 (.*)");
        Assert.True(streaks.Count >= 5, p[2]);
        foreach (Match s in streaks)
        {
            var v = N(s.Value, "line Speed Streak 2");
            Assert.True(v[4] > v[1] + 0.5f && v[0] == v[3] && v[2] == v[5], s.Value);   // back up the fall
        }
        Assert.DoesNotContain("line Speed Streak", p[3]);                    // switched off
    }

    [Fact]
    public void J42_AcrobaticsBodyTilt()
    {
        var p = Prints("j42_body_tilt.txt");
        foreach (var i in new[] { 1, 2 })
        {
            Assert.Contains("hand right Attached", p[i]);
            Assert.InRange(N(p[i], "body lean")[0], 20f, 50f);               // leaning along the web, at most Max lean
        }
        foreach (var i in new[] { 3, 4 })
        {
            Assert.Contains("hand right Attached", p[i]);
            Assert.Equal(0f, N(p[i], "body lean")[0]);                       // mode off: upright
        }
    }

    [Fact]
    public void J43_AcrobaticsViewTurn()
    {
        var p = Prints("j43_view_turn.txt");
        Assert.Contains("Acrobatics view: turning 1 rig parts (Headset); headset under it: True, camera under it: True", p[0]);
        foreach (var i in new[] { 1, 2, 3 })
        {
            float[] feet = N(p[i], "player pos"), look = N(p[i], "body lean"), hand = N(p[i], "hand left");
            for (int k = 0; k < 3; k++)   // the eye stays put, and the rig is whole
                Assert.True(Math.Abs(look[4 + k] - feet[k] - 1.65f * (k == 1 ? 1 : 0)) < 0.011f
                            && Math.Abs(hand[k] - feet[k] - new[] { -0.3f, 1.2f, 0.3f }[k]) < 0.011f, p[i]);
            if (i < 3) Assert.InRange(look[3], 20f, 28.05f);                 // view turned with the lean, capped
        }
        Assert.Contains("WebSlinger Acrobatics View x1", p[2]);
        Assert.Equal(0f, N(p[3], "body lean")[3]);                           // landed: turned back
        Assert.DoesNotContain("Acrobatics View", p[3]);
    }

    [Fact]
    public void J44_DynamicLegs()
    {
        var p = Prints("j44_dynamic_legs.txt");
        var run = Enumerable.Range(1, 16).Select(i => N(p[i], "body lean")).ToArray();
        Assert.Contains(run, l => l[1] > l[2] + 5f);                         // left thigh ahead...
        Assert.Contains(run, l => l[2] > l[1] + 5f);                         // ...then the right
        Assert.Contains("legs 0.0 0.0", p[17]);                              // standing
        Assert.Matches(@"sound zip at .* pitch 0\.75", p[18]);               // running up again
        Assert.Contains("legs 0.0 0.0", p[18]);                              // legs off
        Assert.Contains("legs 0.0 0.0", p[19]);
    }

    [Fact]
    public void J45_ComfortVignette()
    {
        var p = Prints("j45_vignette.txt");
        Assert.DoesNotContain("overlay", p[1]);                              // 4.9 m/s
        Assert.InRange(N(p[2], "overlay Dynamic Spider-Man Comfort Vignette alpha")[0], 0.65f, 0.75f);   // (19.6-7)/18
        Assert.DoesNotContain("overlay", p[3]);                              // standing
        Assert.DoesNotContain("overlay", p[4]);                              // setting 0
    }

    [Fact]
    public void J46_WebShooterHandPose()
    {
        var p = Prints("j46_hand_pose.txt");
        Assert.Contains("right 0.05 0.00 1.00 1.00 0.00", p[1]);             // thwip
        Assert.Contains("right 0.85 1.00 1.00 1.00 1.00", p[2]);             // fist on the line
        Assert.Contains("right 0.00 1.00 0.00 0.00 0.00", p[3]);             // off: the controller's own
    }

    [Fact]
    public void J47_ControllerBuzz()
    {
        var p = Prints("j47_buzz.txt");
        Assert.Contains("buzz right 0.06s 0.50", p[1]);                      // the shot
        Assert.Contains("sound thwip", p[3]);
        Assert.DoesNotContain("buzz", p[3]);                                 // buzz off
    }

    [Fact]
    public void J57_ControllerTypes()
    {
        var p = Prints("j57_controllers.txt");
        Assert.Contains("joint ConfigurableJoint on Hand (right)", p[1]);    // curled fingers grip the wall
        Assert.True(N(p[2], "player pos")[1] > 0.5f, p[2]);                  // pulled up by it
        Assert.DoesNotContain("joint ConfigurableJoint", p[3]);              // touchpad click: jumped off
        Assert.True(N(p[3], "player pos")[5] < -2f, p[3]);
        Assert.True(N(p[4], "player pos")[3] > 1f, p[4]);                    // left touchpad steers toward +x
    }
}
