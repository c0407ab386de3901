// BoneMenu jobs: host/scripts/menu-*.txt go through the mod's menu as a player would.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace WebSlinger.Tests;

/// <summary>A UserData folder that outlives the runs (each run's folder links to it), so a test can read
/// the saved preferences and start the mod again on them.</summary>
public abstract class SavedData : IDisposable
{
    /// <summary>
    /// Made when the test class is constructed, which xUnit does once per test, so every test
    /// starts with an empty folder; Dispose deletes it with everything in it.
    /// </summary>
    protected readonly string Data = Directory.CreateTempSubdirectory("webslinger-data-").FullName;
    public void Dispose() => Directory.Delete(Data, true);

    /// <summary>
    /// Reading throws if no run has written the file yet; setting it before a Run makes the next
    /// run start on those preferences.
    /// </summary>
    protected string Cfg
    {
        get => File.ReadAllText(Path.Combine(Data, "MelonPreferences.cfg"));
        set => File.WriteAllText(Path.Combine(Data, "MelonPreferences.cfg"), value);
    }

    /// <summary>
    /// The callback gets each run's directory and links its UserData to Data, so every Run within
    /// one test reads and writes the same saved preferences.
    /// </summary>
    protected string Run(string script, params string[] args) =>
        HostRun.Run(script, d => Directory.CreateSymbolicLink(Path.Combine(d, "UserData"), Data), args);

    protected static string Script(string name) => HostPair.Script(name);

    /// <summary>Each of the lines is a whole line of the text (menu lines may be indented).</summary>
    protected static void Has(string text, params string[] lines)
    {
        // (?m) lets ^ and $ match at each line break, the leading spaces allow indentation, and
        // Escape makes the line literal, so "Zip speed = 48" does not match a line "Zip speed =
        // 480".
        foreach (var l in lines) Assert.Matches("(?m)^ *" + Regex.Escape(l) + "$", text);
    }
}

public class MenuTests : SavedData
{
    const string Ready = "[popup] Dynamic Spider-Man: Ready! Trigger = web. Help: BoneMenu > Dynamic Spider-Man > How to play";

    [Fact]
    public void J06_ReadyPopup()
    {
        var o = Run(Script("menu-popup.txt"));
        Assert.Single(Regex.Matches(o, Regex.Escape(Ready)));

        // Preferences written before the second run turn off both the ready popup and the webs, so
        // the only popup expected is the webs-off notice, which must come after "(Third Level)" in
        // the output.
        Cfg = "[WebSlinger]\nSettingsVersion = 7\nShowReadyPopup = false\nEnabled = false\n";
        o = Run(Script("menu-popup.txt"));
        Assert.Single(Regex.Matches(o, @"\[popup\]"));
        Assert.True(o.IndexOf("[popup] Dynamic Spider-Man: Webs are OFF (BoneMenu > Dynamic Spider-Man > Webs ON)") > o.IndexOf("(Third Level)"));
    }

    [Fact]
    public void J53_SwingStylePresets()
    {
        // Splitting on the menu marker leaves the text before the first menu dump in pages[0], so
        // pages[1] to pages[3] are the three dumps in the order the script opens them.
        var pages = Run(Script("menu-style.txt")).Split("[menu] ");
        Has(pages[1], "Swing boost (0 = real physics) = 1.2", "Web shoot speed = 220", "Zip speed = 48", "Reel speed = 18", "Web reach (m) = 170", "Aim assist = 8");
        Has(pages[2], "Line stiffness = 9", "Catch softness = 3.5");
        Has(pages[3], "Swing style = Custom", "Zip speed = 50");
        Has(Cfg, "SwingStyle = \"Custom\"", "ZipSpeed = 50", "SwingAssist = 1.2", "WebSpeed = 220", "ReelSpeed = 18",
            "CatchSoftness = 3.5", "LineStiffness = 9", "AimAssistDegrees = 8", "WebRange = 170");
    }

    [Fact]
    public void J54_SettingsPagesSaved()
    {
        var first = Run(Script("menu-pages.txt"));
        Has(first, "Web reach (m) = 120", "Web hands = Both", "Wall running = true");
        Has(Cfg, "WebRange = 250", "WallRunning = false", "WebHands = \"RightOnly\"", "SoundVolume = 2", "SwingStyle = \"Custom\"");
        // The second run starts on the preferences the first one saved, so the menu now shows the
        // saved values instead of the defaults checked above.
        var again = Run(Script("menu-pages.txt"));
        Has(again, "Web reach (m) = 250", "Web hands = RightOnly", "Wall running = false");
    }

    [Fact]
    public void J55_ResetAllSettings()
    {
        var o = Run(Script("menu-reset.txt"));
        Has(o, "Swing style = Movie", "Web skin = Classic", "Web hands = Both", "Wall running = true", "Web shoot speed = 140", "Volume = 1");
        var reset = Cfg;
        // With the file gone, a run of a minimal script makes the mod write a fresh file, which
        // must equal the one the reset left behind.
        File.Delete(Path.Combine(Data, "MelonPreferences.cfg"));
        Run("0.1 end");
        Assert.Equal(Cfg, reset);   // the file a first start writes
        Has(reset, "SettingsVersion = 7");
    }

    [Fact]
    public void J56_HowToPlayPages()
    {
        var o = Run(Script("menu-howto.txt"));
        // Group 1 is a topic title indented two spaces and ending in a slash, and group 2 is the
        // block of lines under it indented four spaces.
        var topics = Regex.Matches(o, @"(?m)^  (\d\. [^\n]+)/\n((?:    [^\n]+\n)+)");
        Assert.Equal(new[] { "1. Swinging", "2. Reel, zip and climb", "3. Climbing, walls and air", "4. Web balls and fighting",
            "5. Slingshot, bridges, ties", "6. Multiplayer (Fusion)", "7. Your controllers" }, topics.Select(m => m.Groups[1].Value));
        // Each topic's body must have 5 to 7 lines, counted as one newline per line.
        Assert.All(topics, m => Assert.InRange(m.Groups[2].Value.Count(c => c == '\n'), 5, 7));
        Has(o, "TRIGGER (empty hand): shoot a web", "Webs too high or low? Swinging > Aim angle");
    }
}
