/*
 * Static event counters that any code bumps by name; Take formats all of them into one report line
 * and then sets each one back to zero, so every report covers only the time since the previous
 * call.
 */
namespace WebSlinger;

// Counters for the diagnostics line; Take() reports and zeroes them.
public static class Stats
{
    public static int Shots, Catches, Cut, Grabs, Zips, GripZips, Yanks, Snapped, Bridges, Balls, Ties, TwoHanded,
                      Regrabs, Strikes, Slings, Landings, Climbs, WallRuns, Glides, FriendHits, Trapped, Ripped;

    public static string Take()
    {
        string s = $"shots {Shots}, caught {Catches}, cut while held {Cut}, grabbed props {Grabs}, zips {Zips}, " +
                   $"yanks {Yanks}, snapped {Snapped}, bridges {Bridges}, B-webs {Balls}, ties {Ties}, " +
                   $"grip zips {GripZips}, two-handed {TwoHanded}, regrabs {Regrabs}, strikes {Strikes}, " +
                   $"slings {Slings}, landings {Landings}, climbs {Climbs}, wall runs {WallRuns}, glides {Glides}, " +
                   $"friend hits {FriendHits}, trapped {Trapped}, ripped {Ripped}";
        // This reset must name every counter in the string above, or that counter would carry over
        // into the next report.
        Shots = Catches = Cut = Grabs = Zips = GripZips = Yanks = Snapped = Bridges = Balls = Ties = TwoHanded =
            Regrabs = Strikes = Slings = Landings = Climbs = WallRuns = Glides = FriendHits = Trapped = Ripped = 0;
        return s;
    }
}
