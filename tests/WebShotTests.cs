// Web balls, ties and ripping: J29, J34, J35, each run from its host/scripts file.
using Xunit;
using static WebSlinger.Tests.HostRun;

namespace WebSlinger.Tests;

public class WebShotTests
{
    [Fact]
    public void J29_WebBallGluesWhatItHits()
    {
        var p = Prints("j29_web_ball.txt");
        Assert.Contains("Web Ball x1", p[1]);                                     // in flight
        Assert.Contains("sound thwip", p[1]);
        Assert.Contains("sound splat", p[2]);
        Assert.Matches(@"joint SpringJoint on Prop at .* to \([-\d.]+, [-\d.]+, 6\.00\)", p[2]);   // held toward the wall face
        Assert.True(Num(p[3], @"prop pos \([-\d.]+, [-\d.]+, ([-\d.]+)\)") > 4.5f, p[3]);       // pushed and pulled from z = 3
        Assert.DoesNotContain("Web Ball", p[3]);
        Assert.Contains("joint SpringJoint on Enemy", p[4]);                      // grip + tap: the impact ball
        Assert.Contains("buzz right 0.07s 1.00", p[4]);
        Assert.Contains("B-webs 2,", p[^1]);
    }

    [Fact]
    public void J34_TieAnEnemyToTheWall()
    {
        var p = Prints("j34_tie.txt");
        Assert.Contains("hand left Attached", p[1]);
        Assert.Contains("hand left Idle", p[2]);                                   // both hands let go for the tie
        Assert.Contains("sound bridge", p[2]);
        Assert.Matches(@"joint SpringJoint on Enemy at .* to \(1\.73, 2\.65, 6\.00\)", p[2]);
        Assert.True(Num(p[3], @"enemy pos \([-\d.]+, [-\d.]+, ([-\d.]+)\)") > 4.5f, p[3]); // pulled from z = 3.5 toward the wall
        Assert.Contains("ties 1,", p[^1]);
    }

    [Fact]
    public void J35_RipATether()
    {
        var p = Prints("j35_rip.txt");
        Assert.Contains("joint SpringJoint on Prop", p[1]);
        Assert.DoesNotContain("joint", p[2]);
        Assert.DoesNotContain("Web Line", p[2]);
        Assert.Contains("sound snap", p[2]);
        Assert.Contains("ripped 1;", p[^1]);
    }
}
