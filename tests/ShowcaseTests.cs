// Showcase: with the showcase.txt flag the mod photographs a set of webs before the wall into PNGs.
using System;
using System.Buffers.Binary;
using System.IO;
using Xunit;

namespace WebSlinger.Tests;

public class ShowcaseTests : SavedData
{
    [Fact]
    public void J67_ShowcaseRenders()
    {
        // CreateDirectory also returns the folder when it already exists, and the flag file must
        // be in place before Run starts.
        var dir = Directory.CreateDirectory(Path.Combine(Data, "DynamicSpiderMan")).FullName;
        // The file is written empty because the test only needs it to exist.
        File.WriteAllText(Path.Combine(dir, "showcase.txt"), "");
        var o = Run(Script("showcase.txt"));
        Assert.Contains("Showcase: wall 6.0 m away", o);
        Assert.Contains("Showcase: pictures saved to ", o);
        foreach (var n in new[] { "1_overview", "2_splat_closeup", "3_line_closeup", "4_skins", "5_hanging_web" })
        {
            // Assert.Single requires exactly one file per picture name, so a missing or duplicate
            // "0_*_name.png" fails the test, and it returns that file's path for reading.
            var png = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(dir, "Showcase"), $"0_*_{n}.png")));
            // Latin1 maps each byte to the character with the same code, so byte 0x89 reads back
            // as "\x89" and the first four bytes can be compared as text.
            Assert.Equal("\x89PNG", System.Text.Encoding.Latin1.GetString(png, 0, 4));
            // A PNG's 8-byte signature is followed by the IHDR chunk's 4-byte length and 4-byte
            // type, so the width is a big-endian int at offset 16 and the height at 20; both must
            // read 1600 by 900.
            Assert.Equal((1600, 900), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        }
        // The headset picture is not in the list above, so only its existence is checked, not its
        // size.
        Assert.Single(Directory.GetFiles(Path.Combine(dir, "Showcase"), "0_*_0_headset_view.png"));
    }
}
