/*
 * Declares the mod's MelonLoader preferences in one category and exposes clamped read-only views
 * of the tuning values. Init must run before anything else touches this class: it creates the
 * category and every entry, then calls Migrate. Migrate compares a stored settings version with
 * the current constant, rewrites values still sitting on older defaults, stamps the new version
 * and saves. ApplyStyle overwrites a group of swing entries with a preset, and ResetAll returns
 * every entry to its default. The getters at the end clamp raw entry values into fixed ranges and
 * convert centimetre settings to metres.
 */
using MelonLoader;

namespace WebSlinger
{
    public static class Prefs
    {
        /// <summary>
        /// Assigned only in Init. Save, ResetAll and every entry below rely on it, so calling them
        /// before Init fails on a null category.
        /// </summary>
        private static MelonPreferences_Category _c;
        /// <summary>
        /// The public entry fields stay null until Init assigns them. Reading .Value on them
        /// directly skips the clamping that the properties at the end of the class apply.
        /// </summary>
        public static MelonPreferences_Entry<bool> Enabled, Wrap;
        public static MelonPreferences_Entry<bool> BodyRotation, LegPose, Shots, LeftShots, Bridges, Wings;
        public static MelonPreferences_Entry<bool> Haptics, Sync, ShowOthers;
        public static MelonPreferences_Entry<bool> AutoCatchE, Reticle, Diag, FingerPose, BouncyBridges, CustomSounds, RecordedSounds, RealLight, PerfMode, StartupTip;
        public static MelonPreferences_Entry<bool> GlidePose;
        public static MelonPreferences_Entry<bool> Slingshot, HeroLanding, SpeedLinesOn;
        public static MelonPreferences_Entry<bool> WebStrike, WallClimb, WallRun, AirControl, TwoHands, GrabWebs, GripZip, KeepLean, EnemySnap, TiesE, Safe;
        /// <summary>
        /// Several of these floats, such as TetherLife, Vol, Bounce and SlingPower, have no clamped
        /// property in this class, so their .Value is whatever the file holds.
        /// </summary>
        public static MelonPreferences_Entry<float> RangeE, WebSpeedE, AssistE, ReelE, ZipE, StiffE, CatchE, AimPitchE, AimAssistE, WidthE,
            ShotSpeedE, TetherLife, DangleLife, BridgeHold, WristOffsetE, MaxTilt, Vol, YankE, ShotPower, SkyLength, Bounce, CameraFollow, SlingPower,
            AirSpeed, ClimbSpeed, Vignette, ClimbThrow;
        public static MelonPreferences_Entry<WebSkin> Skin;
        public static MelonPreferences_Entry<WebHandsMode> Hands;
        public static MelonPreferences_Entry<SkyWebMode> Sky;
        public static MelonPreferences_Entry<WebLookMode> Look;

        public static MelonPreferences_Entry<SwingStyle> Style;
        /// <summary>
        /// Holds the version of the stored settings. It defaults to 1, so a file without this entry
        /// is treated as the oldest layout and goes through every Migrate step.
        /// </summary>
        private static MelonPreferences_Entry<int> _version;
        /// <summary>
        /// To give existing files a one-time upgrade, raise this and add a matching block to
        /// Migrate that tests the old version.
        /// </summary>
        private const int Version = 7;

        public static void Init()
        {
            _c = MelonPreferences.CreateCategory("WebSlinger", "Dynamic Spider-Man");
            // Created before the other entries so that Migrate can read the value loaded from the
            // file.
            _version = _c.CreateEntry("SettingsVersion", 1, "(internal)");
            Enabled = _c.CreateEntry("Enabled", true, "Webs on");
            // The Movie preset in ApplyStyle writes exactly the defaults given below: assist 0.6,
            // speed 140, zip 34, reel 12, catch 2.6, stiffness 7, aim assist 5 and range 120. A
            // fresh install therefore starts on Movie without ApplyStyle being called. Changing
            // this entry alone does not change any numbers.
            Style = _c.CreateEntry("SwingStyle", SwingStyle.Movie,
                "Realistic / Movie / Fast set the swing feel in one go; Custom = your own numbers");
            RangeE = _c.CreateEntry("WebRange", 120f, "How far a web line reaches (m)");
            WebSpeedE = _c.CreateEntry("WebSpeed", 140f, "How fast a shot line flies (m/s)");
            AssistE = _c.CreateEntry("SwingAssist", 0.6f,
                "Extra push at the bottom of each swing and lift when letting go on the way up. 0 = pure physics");
            ReelE = _c.CreateEntry("ReelSpeed", 12f, "Grip while swinging reels the line in (m/s at full grip)");
            ZipE = _c.CreateEntry("ZipSpeed", 34f, "Double-tap the trigger: zip to the web's end at this speed (m/s)");
            StiffE = _c.CreateEntry("LineStiffness", 7f, "How hard a stretched line pulls back (1/s). Lower = springier webs");
            CatchE = _c.CreateEntry("CatchSoftness", 2.6f,
                "Max speed change per physics step when a line goes taut (m/s). Lower = the web stretches more as it catches you");
            YankE = _c.CreateEntry("YankStrength", 3f, "How hard yanking your hand back pulls props and enemies in");
            AutoCatchE = _c.CreateEntry("LetGoOfPulledProps", true, "A yanked prop's line lets go as it reaches you, so you can catch it");
            Wrap = _c.CreateEntry("WrapAroundBuildings", true, "Web lines bend around corners and wrap around pillars and buildings");
            AimPitchE = _c.CreateEntry("AimAngle", -12f, "Tilts where webs go relative to the controller (degrees, negative = lower)");
            AimAssistE = _c.CreateEntry("AimAssistDegrees", 5f, "Webs catch a surface you almost pointed at (0 = off)");
            Reticle = _c.CreateEntry("ShowReticle", true, "A small web marker where the web would stick, while the trigger is half pressed");
            WidthE = _c.CreateEntry("LineThicknessCm", 0.9f, "Web line thickness (cm)");
            DangleLife = _c.CreateEntry("HangingWebSeconds", 15f, "Lines you let go of stay (hanging, or lying on the ground) this long. 0 = vanish at once");
            SkyLength = _c.CreateEntry("SkyWebLength", 40f, "Pour and fall: how far the head of a web shot at the open sky can land and still catch. Stick to the sky: how far away it catches");
            FingerPose = _c.CreateEntry("WebShooterHandPose", true,
                "Hands make the web-shooter pose (index + pinky out) when shooting, and grip the line while swinging");
            BodyRotation = _c.CreateEntry("RealisticBodyRotation", false,
                "Acrobatics mode: while swinging, your body hangs along the web and swings, and your view turns with it. Only while swinging");
            CameraFollow = _c.CreateEntry("AcrobaticsViewFollow", 0.4f,
                "Acrobatics mode: how much your view turns with your body (0 = body only, 1 = fully)");
            MaxTilt = _c.CreateEntry("BodyRotationMaxDegrees", 50f, "How far the swinging body may lean");
            LegPose = _c.CreateEntry("SwingLegPose", true,
                "Dynamic legs: they flop, trail and flail when swinging, falling, wall running or hanging (synced in Fusion)");
            Shots = _c.CreateEntry("WebShotsOnB", true, "Tap B: shoot a web ball from the right hand. Hold B to open the game's menu");
            LeftShots = _c.CreateEntry("WebShotsOnY", true, "Tap Y: shoot from the left hand too. Hold Y for the game's menu");
            ShotSpeedE = _c.CreateEntry("WebShotSpeed", 42f, "Web ball speed (m/s)");
            ShotPower = _c.CreateEntry("WebShotPower", 1f, "Web ball impact push (1 = normal)");
            TetherLife = _c.CreateEntry("WebShotTetherSeconds", 25f, "How long web balls keep things stuck to walls and floors");
            Bridges = _c.CreateEntry("WebBridges", true,
                "Two webs stuck to walls + hands held together = a web bridge between them");
            BridgeHold = _c.CreateEntry("BridgeHoldSeconds", 1.5f, "How long to hold your hands together");
            BouncyBridges = _c.CreateEntry("BouncyBridges", true, "Bridges are springy: they sink under you, bounce and jiggle");
            Bounce = _c.CreateEntry("BridgeBounciness", 1f, "How much bridges sink and bounce (0.3 = stiff, 2 = trampoline)");
            Slingshot = _c.CreateEntry("WebSlingshot", true, "Two webs stuck in front of you while standing: walk back to stretch them, let go of a trigger to launch");
            SlingPower = _c.CreateEntry("SlingshotPower", 1f, "How hard the slingshot launches (1 = normal)");
            TiesE = _c.CreateEntry("WebTies", true,
                "One web on an enemy or loose prop, the other on a wall: hold your hands together (like a bridge) to tie them to the wall with one strand");
            WebStrike = _c.CreateEntry("WebStrike", true, "Double-tap the trigger on a web stuck to an enemy: zip into them and hit them");
            EnemySnap = _c.CreateEntry("EnemyAimSnap", true,
                "Shoot a web roughly at a nearby enemy (wide cone up close, narrower further off, up to 30 m) and it sticks to them");
            Skin = _c.CreateEntry("WebSkin", WebSkin.Classic,
                "How your webs look: Classic, Organic, Symbiote, CrimsonSymbiote, Electric, NanoTech, Noir, Toxic");
            Look = _c.CreateEntry("WebLook", WebLookMode.New,
                "How webs are drawn: New (twisted silk cable lines, 3D splats that wrap round corners and edges) or Old (fibrous lines with wisps, flat splats)");
            GripZip = _c.CreateEntry("GripZip", true, "Hold the grip, then pull the trigger: the web zips you straight to where it hits (one hand)");
            TwoHands = _c.CreateEntry("HoldWebWithTwoHands", true,
                "Grab your web line with your other hand (grip near the line) to hold it with both hands; you can let go with the first");
            GrabWebs = _c.CreateEntry("GrabHangingWebs", true,
                "Grip a web left hanging from a wall to swing on or climb it; grip a loose one to drag it around");
            WallClimb = _c.CreateEntry("WallClimbing", true,
                "Grip any surface to climb it like the game's own climbing; let go while moving to throw yourself; A jumps off");
            ClimbSpeed = _c.CreateEntry("WallCrawlSpeed", 3f, "How fast the left stick crawls you along a wall (m/s)");
            ClimbThrow = _c.CreateEntry("ClimbThrowPower", 2f, "Letting go of a wall while moving throws you this many times faster (1 = like the base game)");
            WallRun = _c.CreateEntry("WallRunning", true,
                "Run along walls (jump at a wall beside you, stick forward) and up walls (run straight at one)");
            AirControl = _c.CreateEntry("AirControl", true,
                "In the air, the left stick pushes you along so you can build up more speed");
            AirSpeed = _c.CreateEntry("AirControlStrength", 1f, "How strong air control is (1 = normal)");
            KeepLean = _c.CreateEntry("AcrobaticsKeepLeanInAir", true,
                "Acrobatics mode: after letting go of a web you stay leaned/turned until you land");
            RealLight = _c.CreateEntry("RealisticWebLighting", true,
                "Webs take the light of the level (dim in the dark, tinted, silk glints that move as you look)");
            Hands = _c.CreateEntry("WebHands", WebHandsMode.Both,
                "Which hands shoot webs: Both, RightOnly, LeftOnly (keep the other hand free for a gun)");
            Sky = _c.CreateEntry("SkyWebs", SkyWebMode.EndlessLine,
                "A web shot at the open sky: EndlessLine (default: flies straight out for as long as you hold the trigger and sticks to whatever it reaches, however far; let go first and it comes off your wrist and flies on), StickToSky (catches high up in the air), PourAndFall (pours out of your hand while you hold the trigger and falls; catch its head to swing)");
            PerfMode = _c.CreateEntry("PerformanceMode", false,
                "Lighter webs for slower PCs: no loose fibres, fewer webs left hanging");
            GlidePose = _c.CreateEntry("GlidePose", true,
                "When gliding, your body smoothly lies flat like a skydiver (legs trailing, knees bent); your view stays your own");
            Vignette = _c.CreateEntry("ComfortVignette", 0f,
                "Darkens the edges of your view when flying fast or tilting (0 = off, 1 = strong); helps with motion sickness");
            StartupTip = _c.CreateEntry("ShowReadyPopup", true, "Show a short popup when the mod is ready in a level");
            WristOffsetE = _c.CreateEntry("WebStartBehindPalmCm", 7f,
                "How far behind the palm (toward the wrist) the web leaves your hand, in cm");
            RecordedSounds = _c.CreateEntry("RecordedSounds", true,
                "Use the recorded sound effects built into the mod; off = all synthesized");
            HeroLanding = _c.CreateEntry("SuperheroLanding", true, "Hitting the ground hard sends out a shockwave that knocks things back");
            SpeedLinesOn = _c.CreateEntry("SpeedStreaks", true, "Air streaks rush past when you move fast");
            Wings = _c.CreateEntry("WebWings", true, "Spread your arms wide while falling to glide");
            // Haptics, Vol and ShowOthers are created without a description.
            Haptics = _c.CreateEntry("Haptics", true);
            Vol = _c.CreateEntry("SoundVolume", 1f);
            CustomSounds = _c.CreateEntry("UseCustomSounds", true,
                "Use your own .wav files from UserData/DynamicSpiderMan/Sounds when they're there (thwip.wav, zip.wav, splat.wav, bridge.wav, snap.wav, swing.wav, wind.wav)");
            Sync = _c.CreateEntry("SyncFusion", true,
                "Other players with this mod see your webs, bridges, web balls, hand pose and body rotation");
            ShowOthers = _c.CreateEntry("ShowOthersWebs", true);
            Safe = _c.CreateEntry("SafeMode", false,
                "Fusion safe mode: other players' webs can't knock you, pull you or web you down, and yours can't do it to them");
            Diag = _c.CreateEntry("DiagnosticsLog", true, "A short line in the MelonLoader log every 30 s while webs are used");
            // Must come after every CreateEntry, because Migrate reads and writes DangleLife, Sky,
            // SkyLength, CameraFollow and the other entries.
            Migrate();
        }

        /// <summary>
        /// Older builds had timings that no longer feel right (a web stuck for only 10 s, slower webs, a weaker swing assist).
        /// Lift anything still on an older default to the new default, and bring a few older choices up to date.
        /// </summary>
        private static void Migrate()
        {
            // An up-to-date file returns here, so it is neither rewritten nor saved.
            if (_version.Value >= Version) return;
            bool changed = false;
            // Rewrites an entry only if it still holds the old default, within a 0.001 tolerance,
            // so values the user chose are kept. For example, DangleLife at 10 becomes 15, while
            // 12 is left alone. It also sets the captured changed flag used for the log line.
            void Up(MelonPreferences_Entry<float> e, float oldDefault, float newDefault)
            {
                if (UnityEngine.Mathf.Abs(e.Value - oldDefault) < 0.001f) { e.Value = newDefault; changed = true; }
            }
            Up(DangleLife, 10f, 15f);
            Up(WebSpeedE, 95f, 140f);
            Up(AssistE, 0.4f, 0.6f);
            Up(ReelE, 9f, 12f);
            Up(ZipE, 26f, 34f);
            Up(RangeE, 110f, 120f);
            // Not every step raises a value: line thickness drops from 1.3 to 0.9 cm.
            Up(WidthE, 1.3f, 0.9f);
            // Settings older than v5 get the recorded sounds switched back on.
            if (_version.Value < 5 && !RecordedSounds.Value) { RecordedSounds.Value = true; changed = true; }
            // Before v6 every sky web choice is moved to the endless line.
            if (_version.Value < 6)
            {
                // Unlike the Up steps, this overrides any sky mode the user picked, not just a
                // default.
                if (Sky.Value != SkyWebMode.EndlessLine) { Sky.Value = SkyWebMode.EndlessLine; changed = true; }
                // Applies only to files at version 4 or 5; a version 3 file keeps its length. For
                // example, a version 4 file with SkyLength 30 gets 120, which still fits inside
                // the 5 to 150 clamp of SkyWebLength.
                if (_version.Value >= 4 && UnityEngine.Mathf.Abs(SkyLength.Value - 30f) < 0.01f) { SkyLength.Value = 120f; changed = true; }
            }
            // v7: acrobatics defaults eased to more realistic values.
            if (_version.Value < 7)
            {
                // These are caps, not old-default checks. A CameraFollow of 0.8 becomes 0.4, while
                // 0.45 stays.
                if (CameraFollow.Value > 0.5f) { CameraFollow.Value = 0.4f; changed = true; }
                // Likewise, a tilt of 60 becomes 50, while 55 stays.
                if (MaxTilt.Value > 55f) { MaxTilt.Value = 50f; changed = true; }
            }
            // The version is stamped and saved even when nothing changed, so a fresh install goes
            // from version 1 to 7 in one pass. Its entries already hold the new defaults, so no Up
            // step matches and no log line is written.
            _version.Value = Version;
            Save();
            // Logs only when at least one value was actually rewritten.
            if (changed) Core.Log.Msg("Settings updated to the new defaults.");
        }

        /// <summary>
        /// Writes the whole category to the preferences file.
        /// </summary>
        public static void Save() => _c.SaveToFile(false);

        /// <summary>
        /// Records the chosen style and saves. For Realistic, Movie and Fast it overwrites the same
        /// eight entries: assist, web speed, zip, reel, catch, stiffness, aim assist and range. Any
        /// other style, such as Custom, keeps the current numbers. The preset values are stored raw
        /// and later pass through the clamps below; Fast's range of 170 fits within 5 to 400.
        /// </summary>
        public static void ApplyStyle(SwingStyle s)
        {
            Style.Value = s;
            switch (s)
            {
                case SwingStyle.Realistic:   AssistE.Value = 0.1f; WebSpeedE.Value = 110f; ZipE.Value = 24f; ReelE.Value = 8f;  CatchE.Value = 1.8f; StiffE.Value = 6f; AimAssistE.Value = 3f; RangeE.Value = 100f; break;
                case SwingStyle.Movie:       AssistE.Value = 0.6f; WebSpeedE.Value = 140f; ZipE.Value = 34f; ReelE.Value = 12f; CatchE.Value = 2.6f; StiffE.Value = 7f; AimAssistE.Value = 5f; RangeE.Value = 120f; break;
                case SwingStyle.Fast:        AssistE.Value = 1.2f; WebSpeedE.Value = 220f; ZipE.Value = 48f; ReelE.Value = 18f; CatchE.Value = 3.5f; StiffE.Value = 9f; AimAssistE.Value = 8f; RangeE.Value = 170f; break;
            }
            Save();
        }

        public static void ResetAll()
        {
            // Resets every entry in the category, including _version, which falls back to 1.
            foreach (var e in _c.Entries) e.ResetToDefault();
            // Restores the current version after the reset. Without this, the next Init would run
            // Migrate again on the fresh defaults.
            _version.Value = Version;
            Save();
        }

        public static bool WebsOn => Enabled.Value;
        public static bool NewLook => Look.Value == WebLookMode.New;
        /// <summary>
        /// A range edited to 1000 in the file reads back here as 400, and 2 reads back as 5.
        /// </summary>
        public static float Range => UnityEngine.Mathf.Clamp(RangeE.Value, 5f, 400f);
        public static float WebSpeed => UnityEngine.Mathf.Clamp(WebSpeedE.Value, 10f, 500f);
        /// <summary>
        /// Zero is allowed and means no assist, matching the entry's own description of pure
        /// physics.
        /// </summary>
        public static float SwingAssist => UnityEngine.Mathf.Clamp(AssistE.Value, 0f, 2f);
        public static float ReelSpeed => UnityEngine.Mathf.Clamp(ReelE.Value, 0f, 40f);
        public static float ZipSpeed => UnityEngine.Mathf.Clamp(ZipE.Value, 5f, 80f);
        public static float Stiffness => UnityEngine.Mathf.Clamp(StiffE.Value, 0.5f, 30f);
        /// <summary>
        /// The floor of 0.3 m/s keeps a taut line from catching with almost no speed change per
        /// step, even if the entry is set to 0.
        /// </summary>
        public static float MaxCatchPerStep => UnityEngine.Mathf.Clamp(CatchE.Value, 0.3f, 50f);
        public static float YankStrength => UnityEngine.Mathf.Clamp(YankE.Value, 0f, 10f);
        public static bool AutoCatch => AutoCatchE.Value;
        public static bool WrapAroundBuildings => Wrap.Value;
        /// <summary>
        /// Limits the aim tilt to 60 degrees either way; the default of -12 points webs lower.
        /// </summary>
        public static float AimPitch => UnityEngine.Mathf.Clamp(AimPitchE.Value, -60f, 60f);
        public static float AimAssist => UnityEngine.Mathf.Clamp(AimAssistE.Value, 0f, 15f);
        /// <summary>
        /// With Both, every hand is allowed. Otherwise a hand is allowed when the LeftOnly test
        /// equals the side asked about. For example, RightOnly with left false gives false ==
        /// false, which is true, while left true gives false.
        /// </summary>
        public static bool HandAllowed(bool left) => Hands.Value == WebHandsMode.Both || (Hands.Value == WebHandsMode.LeftOnly) == left;
        /// <summary>
        /// Converts centimetres to metres after clamping to 0 to 20 cm, so the default 7 becomes
        /// 0.07 and the largest possible result is 0.2.
        /// </summary>
        public static float WristOffset => UnityEngine.Mathf.Clamp(WristOffsetE.Value, 0f, 20f) * 0.01f;
        /// <summary>
        /// Also centimetres to metres: 0.9 cm becomes 0.009, and the range is 0.002 to 0.06.
        /// </summary>
        public static float LineWidth => UnityEngine.Mathf.Clamp(WidthE.Value, 0.2f, 6f) * 0.01f;
        public static bool HapticsOn => Haptics.Value;
        public static float ShotSpeed => UnityEngine.Mathf.Clamp(ShotSpeedE.Value, 5f, 150f);
        /// <summary>
        /// The 150 ceiling also bounds the value of 120 that Migrate can write.
        /// </summary>
        public static float SkyWebLength => UnityEngine.Mathf.Clamp(SkyLength.Value, 5f, 150f);
    }
}
