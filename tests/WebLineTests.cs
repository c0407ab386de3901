// Lifecycle and trigger-web jobs: J02, J05, J08, J11-J19, each run from its host/scripts file.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static WebSlinger.Tests.HostRun;

namespace WebSlinger.Tests;

public class WebLineTests
{
    [Fact]
    public void J02_OldUserDataFolderMoved()
    {
        var o = HostRun.Run(HostPair.Script("j02_old_folder.txt"), dir =>
        {
            Directory.CreateDirectory(Path.Combine(dir, "UserData", "WebSlinger"));
            File.WriteAllText(Path.Combine(dir, "UserData", "WebSlinger", "showcase.txt"), "");
        });
        Assert.Contains("Showcase: loading a level to photograph", o);   // the flag was found under DynamicSpiderMan
    }

    [Fact]
    public void J05_LevelLoadAndUnloadClearEverything()
    {
        var p = Prints("j05_level_reset.txt");
        Assert.Contains("Web Aim Marker x1, Web Line x2", p[1]);
        Assert.Contains("hand right Attached", p[1]);
        foreach (var i in new[] { 2, 4 })
        {
            Assert.DoesNotContain("Web Line", p[i]);
            Assert.DoesNotContain("Web Splat", p[i]);
            Assert.DoesNotContain("Web Aim Marker", p[i]);
            Assert.Contains("hand right Idle", p[i]);
        }
        Assert.Contains("hand right Attached", p[3]);                 // webs work again in the new level
    }

    [Fact]
    public void J08_DiagnosticsLine()
    {
        var o = HostRun.Run(HostPair.Script("j08_diagnostics.txt"));
        Assert.Contains("Controllers: Index / Index", o);
        Assert.Single(Regex.Matches(o, @"\[diag\]"));                  // the idle start logs nothing
        Assert.Matches(@"\[diag\] shots 1, caught 1, .*; body 80 kg, 8 parts, shader Universal Render Pipeline/Unlit", o);
    }

    [Fact]
    public void J11_LetGoWithBoostAndTheWebStaysHanging()
    {
        var p = Prints("j11_let_go.txt");
        Assert.Contains("grounded False", p[1]);
        Assert.Contains("hand right Idle", p[2]);
        float[] a = Vec(p[1], "vel"), b = Vec(p[2], "vel");
        Assert.True(b[2] - a[2] > 1f && b[1] - a[1] > 0.35f, p[1] + p[2]);   // boost (1.5, 0.54) on top of two steps
        Assert.Contains("sound snap", p[2]);
        Assert.Matches(@"line Web Line 18 \(-9\.70, 44\.72, 25\.00\)", p[3]);   // still hangs from its anchor
        Assert.DoesNotContain("Web Line", p[4]);                         // gone after its 3 s
    }

    [Fact]
    public void J12_OverstretchedLineSnaps()
    {
        var p = Prints("j12_overstretch_snaps.txt");
        Assert.Contains("hand right Attached", p[1]);
        Assert.Contains("hand right Idle", p[2]);                        // the trigger is still held
        Assert.Contains("sound snap", p[2]);
        Assert.Contains("Web Line x1", p[2]);                            // left hanging
    }

    [Fact]
    public void J13_LineWrapsRoundThePillar()
    {
        var p = Prints("j13_wrap_pillar.txt");
        Assert.Contains("wraps 0", p[1]);
        Assert.Contains("wraps 1", p[2]);
        var w = Vec(p[2], "wrap right");
        Assert.True(w[0] > 7.5f && w[0] < 8.5f && w[1] > 15f && w[1] < 15.1f && w[2] < 13.5f, p[2]);  // just off the pillar's top edge
        Assert.Contains("line Web Line 19 (8.00, 19.50, 22.50)", p[2]);  // drawn through the wrap point
    }

    [Fact]
    public void J14_ReelInWithGrip()
    {
        var p = Prints("j14_reel_in.txt");
        float l0 = Num(p[1], @"length ([\d.]+)"), l1 = Num(p[2], @"length ([\d.]+)");
        Assert.InRange(l0 - l1, 3.2f, 3.8f);                              // 12 m/s for 0.3 s
        var v = Vec(p[2], "vel");
        Assert.True(v[1] > 1f && v[2] > 5f, p[2]);                        // pulled up and toward the building
    }

    // The player's speed along the line toward its anchor.
    static float Closing(string p)
    {
        float[] v = Vec(p, "vel"), h = Vec(p, "hand right"), a = Vec(p, "anchor");
        float dx = a[0] - h[0], dy = a[1] - h[1], dz = a[2] - h[2], d = System.MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        return (v[0] * dx + v[1] * dy + v[2] * dz) / d;
    }

    [Fact]
    public void J15_DoubleTapZip()
    {
        var p = Prints("j15_double_tap_zip.txt");
        Assert.Matches(@"sound thwip.*\n(.*\n)*sound zip", p[1]);
        Assert.True(Closing(p[2]) > 30f, p[2]);                          // at zip speed (34)
        Assert.Contains("hand right Idle", p[5]);                         // hopped off at the end
        Assert.Contains("sound snap", p[5]);
    }

    [Fact]
    public void J16_GripAndTriggerZip()
    {
        var p = Prints("j16_grip_zip.txt");
        Assert.Matches(@"sound splat.*\n(.*\n)*sound zip", p[1]);          // the zip starts as it sticks
        Assert.True(Closing(p[1]) > 20f, p[1]);
        Assert.Contains("hand right Idle", p[2]);
    }

    [Fact]
    public void J17_KeepTheLineInTheGrip()
    {
        var p = Prints("j17_keep_in_grip.txt");
        Assert.Matches(@"hand right Attached .* by-grip", p[1]);
        Assert.Contains("hand right Idle", p[2]);
        Assert.Contains("sound snap", p[2]);
    }

    [Fact]
    public void J18_HoldWithTwoHandsAndClimb()
    {
        var p = Prints("j18_two_hands.txt");
        Assert.Contains("hand left Idle", p[1]);
        Assert.Contains("hand right Attached at (-9.70, 1.20, -9.70) anchor (-9.70, 23.73, 25.00) length 41.38", p[1]);
        Assert.Contains("hand left Holding", p[2]);
        Assert.Contains("anchor (-9.70, 23.73, 25.00) length 40.72", p[2]);    // shortened to the higher grip
        Assert.Contains("hand left Attached at (-9.70, 1.55, -9.15) anchor (-9.70, 23.73, 25.00) length 40.72 wraps 0 by-grip", p[3]);
        Assert.Contains("hand right Idle", p[3]);
        Assert.True(Vec(p[4], "player pos")[2] > -9.5f, p[4]);             // pulling down moves the body along the web
    }

    [Fact]
    public void J19_GrabAHangingWebDragALooseOne()
    {
        var p = Prints("j19_grab_hanging.txt");
        Assert.Contains("hand left Idle", p[1]);
        Assert.Contains("hand right Idle", p[1]);
        Assert.Contains("line Web Line 18 (-9.70, 19.50, 22.97)", p[1]);   // hanging from the ledge
        Assert.Contains("hand left Attached at (-9.70, 1.60, 22.75) anchor (-9.70, 19.50, 22.97)", p[2]);
        Assert.Contains("by-grip", p[2]);
        Assert.Contains("Web Line x1,", p[2]);                               // the same line, no new one
        // A sky web let go of falls loose; the left hand catches its end and drags it along.
        Assert.Contains("hand left Idle at (-0.50, 1.00, -149.40)", p[3]);
        Assert.Matches(@"line Web Line \d+ \([^)]*\) -> \(-0\.50, 1\.00, -149\.40\)", p[3]);
        Assert.Contains("buzz left 0.04s 0.40", p[3]);                      // DanglingWebs.HoldLoose took it
    }
}
