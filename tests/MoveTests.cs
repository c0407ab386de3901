// Movement, bridge and strike jobs: J22, J30-J33, J36-J38, each run from its host/scripts file.
using System.Linq;
using Xunit;
using static WebSlinger.Tests.HostRun;

namespace WebSlinger.Tests;

public class MoveTests
{
    [Fact]
    public void J22_WebStrike()
    {
        var p = Prints("j22_web_strike.txt");
        float[] e = N(p[1], "enemy pos"), me = N(p[1], "player pos");
        Assert.True(e[6] < 100f, p[1]);                       // hurt
        Assert.True(e[3] < -3f && e[5] > 3f, p[1]);           // knocked away from the player
        Assert.True(me[4] > 3f && me[5] < 0f, p[1]);          // and the player bounced up and back
        Assert.Contains("hand right Idle", p[1]);
    }

    [Fact]
    public void J30_HoldBOpensTheGameMenu()
    {
        var p = Prints("j30_menu_hold.txt");
        Assert.DoesNotContain("game menu", p[0]);              // a tap shoots a ball
        Assert.Contains("buzz right 0.07s 0.60", p[1]);
        Assert.EndsWith("game menu opened (right)\n", p[1]);   // a hold is granted to the game
        Assert.Contains("game menu opened (left)", p[2]);     // ball hands off: the game's own tap again
    }

    [Fact]
    public void J31_WebSlingshot()
    {
        var p = Prints("j31_slingshot.txt");
        Assert.True(N(p[2], "player pos")[2] < -2f, p[2]);    // walked back on the stretched webs
        Assert.Contains("hand right Attached", p[2]);
        float[] v = N(p[3], "player pos");
        Assert.True(v[5] > 25f && v[4] > 5f, p[3]);           // launched at the wall and up
        Assert.Contains("hand left Idle", p[3]);
        Assert.Contains("hand right Idle", p[3]);
    }

    [Fact]
    public void J32_WebBridge()
    {
        var p = Prints("j32_bridge.txt");
        Assert.Contains("hand left Attached", p[1]);
        Assert.Contains("Bridge Collider x5,", p[2]);          // a 4.6 m span
        Assert.Contains("Web Bridge x1,", p[2]);
        Assert.Contains("hand left Idle", p[2]);
        Assert.Contains("hand right Idle", p[2]);
        Assert.Contains("sound bridge", p[2]);
        Assert.DoesNotContain("NaN", p[2]);
    }

    [Fact]
    public void J33_StandAndBounceOnABridge()
    {
        var p = Prints("j33_bridge_bounce.txt");
        var y = p.Skip(1).Select(s => N(s, "player pos")[1]).ToArray();
        Assert.True(y[0] > 2f && y[0] == y[1], p[2]);          // stands still on the stiff bridge
        int dip = System.Array.FindIndex(y, 2, v => v < y[0] - 0.1f);   // bouncy: it sags under the player
        Assert.True(dip > 0 && y.Skip(dip).Max() > y[dip] + 0.1f, string.Join(" ", y));   // and springs back
        Assert.True(y[7] > 1.8f && N(p[8], "player pos")[2] > 11.5f, p[8]);   // walked along it, still on it
    }

    [Fact]
    public void J36_WallClimbThrowAndJump()
    {
        var p = Prints("j36_wall_climb.txt");
        Assert.Contains("joint ConfigurableJoint on Hand (right)", p[1]);
        Assert.True(N(p[2], "player pos")[1] > 0.8f, p[2]);   // pulled up on the pinned hand
        Assert.DoesNotContain("joint", p[3]);
        Assert.True(N(p[3], "player pos")[4] > 7f, p[3]);     // let go rising: thrown (5 m/s x2)
        Assert.Contains("joint ConfigurableJoint on Hand (right)", p[4]);
        float[] v = N(p[5], "player pos");
        Assert.True(v[4] > 5f && v[5] < -3f, p[5]);            // A: up and off the wall
        Assert.DoesNotContain("joint", p[5]);
    }

    [Fact]
    public void J37_WallRunUpAndAlong()
    {
        var p = Prints("j37_wall_run.txt");
        float[] up = N(p[1], "player pos"), side = N(p[2], "player pos");
        Assert.True(up[2] > 5.3f && up[4] > 8f && up[5] == 2.5f, p[1]);         // up the wall, held to it
        Assert.True(side[2] > 24.5f && side[3] > 10f && side[4] == -1f, p[2]);  // along the face, sliding slowly
    }

    [Fact]
    public void J38_AirControl()
    {
        var p = Prints("j38_air_control.txt");
        float[] a = N(p[1], "player pos"), b = N(p[2], "player pos"), c = N(p[3], "player pos");
        Assert.Equal(0f, a[3]);
        Assert.InRange(b[3], -9.05f, -8.9f);                  // steered left at once...
        Assert.InRange(c[3], -9.05f, -8.9f);                  // ...up to 9 m/s and no faster
        Assert.Equal(a[5], c[5]);                             // the forward speed is kept
    }
}
