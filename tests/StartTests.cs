// Start of the mod: the preferences file with its one-time migration, and the other-web-mod warning.
using System.Text.RegularExpressions;
using Xunit;

namespace WebSlinger.Tests;

public class StartTests : SavedData
{
    [Fact]
    public void J01_PreferencesWithMigration()
    {
        // The [Other] section and its key must survive the rewrite of the [WebSlinger] section.
        Cfg = "[Other]\nKeep = 1\n\n[WebSlinger]\nWebSpeed = 95\nSettingsVersion = 1\n";
        // At SettingsVersion 1, WebSpeed 95 is rewritten to 140, the version goes to 7 and
        // HangingWebSeconds = 15 is added.
        Assert.Contains("[Dynamic Spider-Man] Settings updated to the new defaults.", Run("0.1 end"));
        Has(Cfg, "[Other]", "Keep = 1", "[WebSlinger]", "SettingsVersion = 7", "WebSpeed = 140", "HangingWebSeconds = 15");
        // The file is already at version 7, so a second run prints no notice and leaves WebSpeed
        // at 140.
        Assert.DoesNotContain("Settings updated", Run("0.1 end"));   // once only
        Has(Cfg, "WebSpeed = 140");

        // A version-1 file with WebSpeed 96 keeps that value; only the version is raised and no
        // notice is printed.
        Cfg = "[WebSlinger]\nWebSpeed = 96\nSettingsVersion = 1\n";
        Assert.DoesNotContain("Settings updated", Run("0.1 end"));
        Has(Cfg, "WebSpeed = 96", "SettingsVersion = 7");
    }

    [Fact]
    public void J03_WarnAboutOtherWebMods()
    {
        // Two extra names are passed, but only 'WebShooter' is expected in the warning.
        var o = Run("0.1 end", "--melon", "WebShooter", "--melon", "BetterFPS");
        Assert.Contains("[Dynamic Spider-Man] [Warning] Another web mod is installed: 'WebShooter'. " +
            "Both will react to the same buttons (trigger, B) - disable one of them.", o);
        // Exactly one warning, so 'BetterFPS' must not trigger a second one.
        Assert.Single(Regex.Matches(o, "Another web mod"));
    }
}
