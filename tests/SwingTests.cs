// Shooting a web and swinging on it.
using Xunit;

namespace WebSlinger.Tests;

public class SwingTests
{
    [Fact]
    public void J10_ShootAWebAndSwing()
    {
        // The trigger is pressed at 0.1 s after aiming; the print at 0.15 s shows the hand Flying
        // and the one at 1.5 s shows it Attached.
        var o = HostRun.Run(@"
0 right aim 0 0.8 0.6
0.1 right trigger 1
0.15 print
1.5 print
");
        Assert.Matches(@"hand right Flying", o);
        // Only the anchor's z is pinned at 25.00; x and y may vary.
        Assert.Matches(@"hand right Attached at \(.*?\) anchor \([-0-9.]+, [0-9.]+, 25\.00\)", o);
    }
}
