// Sounds (J48): volume from the Sound page, the user's own WAVs, and the WAV reader's error path.
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace WebSlinger.Tests;

public class AudioTests
{
    const string Shots = @"
0 right aim 0 0.9 0.6
0.1 right trigger 1
0.5 print
0.6 right trigger 0
1.0 menu ""Sound/Volume"" 0.5
1.1 right trigger 1
1.5 print
1.6 right trigger 0
2.0 teleport 0 30 -150
3.0 print
3.6 print
";
    // "Recorded sounds" off and on again, with no "Reload sounds": the snap is synthesized (0.15 s), then recorded (0.20 s).
    const string Recorded = @"
3.7 teleport 0 0 0
3.7 menu ""Sound/Recorded sounds (off = synthesized)"" false
3.8 right trigger 1
4.2 right trigger 0
4.3 print
4.4 menu ""Sound/Recorded sounds (off = synthesized)"" true
4.5 right trigger 1
4.9 right trigger 0
5.0 print
";

    static void Put(string dir, byte[] wav)
    {
        var d = Path.Combine(dir, "UserData", "DynamicSpiderMan", "Sounds");
        Directory.CreateDirectory(d);
        File.WriteAllBytes(Path.Combine(d, "thwip.wav"), wav);
    }

    // A 16-bit stereo PCM WAV of `frames` frames at 44.1 kHz.
    static byte[] Wav(int frames)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write("RIFF"u8); w.Write(36 + frames * 4); w.Write("WAVEfmt "u8); w.Write(16);
        w.Write((short)1); w.Write((short)2); w.Write(44100); w.Write(44100 * 4); w.Write((short)4); w.Write((short)16);
        w.Write("data"u8); w.Write(frames * 4);
        for (int i = 0; i < frames * 2; i++) w.Write((short)(i % 200 * 100));
        return m.ToArray();
    }

    [Fact]
    public void J48_SoundsFollowVolumeAndOwnFiles()
    {
        var o = HostRun.Run(Shots + Recorded, dir => Put(dir, Wav(22050))).Split("-- t=");
        Assert.Matches(@"sound thwip at .* vol 0\.90 pitch 1\.00 len 0\.50s", o[1]);
        Assert.Matches(@"sound splat at .* vol 0\.40 ", o[1]);
        Assert.Matches(@"sound thwip at .* vol 0\.45 .* len 0\.50s", o[2]);
        Assert.Matches(@"sound splat at .* vol 0\.20 ", o[2]);
        // a fall: the looping wind grows louder with speed
        float w1 = HostRun.Num(o[3], @"playing wind .* vol ([\d.]+)"), w2 = HostRun.Num(o[4], @"playing wind .* vol ([\d.]+)");
        Assert.True(w1 > 0f && w2 > w1, $"{w1} {w2}");
        // the switch alone changes the set; the own thwip stays
        Assert.Matches(@"sound snap at .* len 0\.15s", o[5]);
        Assert.Matches(@"sound thwip at .* len 0\.50s", o[5]);
        Assert.Matches(@"sound snap at .* len 0\.20s", o[6]);
    }

    [Fact]
    public void J48_BrokenWavWarnsOnceAndKeepsClip()
    {
        var o = HostRun.Run(Shots, dir => Put(dir, Wav(100)[..30]));
        Assert.Single(Regex.Matches(o, @"\[Warning\] Sound .*thwip\.wav skipped"));
        Assert.Matches(@"sound thwip at .* vol 0\.90 pitch 1\.00 len 0\.25s", o);
    }
}
