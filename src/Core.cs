/*
 * Mod entry point that drives two web hands and the subsystems around them, builds the settings
 * menu and resets shared state between levels. MelonLoader calls OnInitializeMelon once: it loads
 * preferences, applies Harmony patches, detects LabFusion, subscribes the level hooks and builds
 * the menu. After that, OnUpdate runs Tick for input, gestures, B / Y shots, the aim marker,
 * effects and network sends. OnFixedUpdate steps rope physics, body tilt, bridges and landing, and
 * OnLateUpdate moves the acrobatics camera. All state is static and shared, and every Fusion call
 * goes through a NoInlining helper guarded by FusionLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using BoneLib.Notifications;
using Il2CppInterop.Runtime.InteropTypes;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// Spider-Sense - Dynamic Spider-Man web slinging for BONELAB:
    ///
    ///   TRIGGER (empty hand)  shoot a web - pull/swing on it, yank grabbed
    ///                         props at it, let go to drop
    ///   TRIGGER double-tap    also zip up & over obstacles
    ///   GRIP                  reel the web in
    ///   B / Y button          shoot a web ball (glues what it hits)
    ///   Grip + B / Y          big impact web ball
    /// </summary>
    public class Core : MelonMod
    {
        /// <summary>
        /// Assigned first in OnInitializeMelon; it stays null until then, so static code here must
        /// not log earlier.
        /// </summary>
        public static MelonLoader.MelonLogger.Instance Log;

        /// <summary>
        /// Used as the menu page title and the popup title. It is also compared with each
        /// registered melon's Info.Name to skip this mod when warning, so it must match that
        /// registered name.
        /// </summary>
        public const string ModName = "Dynamic Spider-Man";

        /// <summary>Migrates the old WebSlinger userdata folder once.</summary>
        public static string DataDir
        {
            // The path is rebuilt on every read, but the folder migration is attempted only on the
            // first read in the process.
            get
            {
                var dir = System.IO.Path.Combine(MelonEnvironment.UserDataDirectory,
                                                 "DynamicSpiderMan");
                if (!_dataChecked)
                {
                    // The flag is set before the move is tried, so a failed move is not retried
                    // later in the session.
                    _dataChecked = true;
                    var old = System.IO.Path.Combine(MelonEnvironment.UserDataDirectory,
                                                     "WebSlinger");
                    // The move happens only when the new folder is absent and the old one exists,
                    // so existing new data is never overwritten. Any IO error is swallowed and the
                    // new path is returned anyway.
                    try
                    {
                        if (!System.IO.Directory.Exists(dir) &&
                            System.IO.Directory.Exists(old))
                            System.IO.Directory.Move(old, dir);
                    }
                    catch { }
                }
                return dir;
            }
        }
        private static bool _dataChecked;

        /// <summary>
        /// Both hands are created once at type load and never replaced. Level changes and "Clear
        /// all webs" only Kill them.
        /// </summary>
        public static readonly WebHand Left  = new WebHand(left: true);
        public static readonly WebHand Right = new WebHand(left: false);

        /// <summary>
        /// Tracks the hands-together hold that turns two world-anchored lines into a bridge.
        /// </summary>
        private static readonly BridgeGesture _bridge = new BridgeGesture();
        /// <summary>
        /// A separate tracker for the tie gesture, so tie and bridge progress never mix. Both read
        /// their hold time from Prefs.BridgeHold.
        /// </summary>
        private static readonly BridgeGesture _tie    = new BridgeGesture();

        /// <summary>
        /// Per-controller B / Y press state. It is fed the raw button and the time each frame, and
        /// it yields Shoot or OpenMenu.
        /// </summary>
        private static readonly ShotButton _shotR = new ShotButton();
        private static readonly ShotButton _shotL = new ShotButton();
        /// <summary>
        /// True only when a LabFusion assembly was loaded at init and FusionSync.Register did not
        /// throw. Every path into Fusion types checks it first.
        /// </summary>
        public static bool FusionLoaded;

        /// <summary>
        /// Created lazily by Reticle, destroyed and nulled by ClearAll, so the next visible frame
        /// rebuilds it.
        /// </summary>
        private static LineRenderer _reticle;
        /// <summary>
        /// Game time of the next diagnostics line; each write pushes it 30 s ahead.
        /// </summary>
        private static float _nextDiag;
        /// <summary>
        /// One shared throttle for the tie and bridge charge buzz, so together they pulse at most
        /// every 0.15 s.
        /// </summary>
        private static float _bridgeBuzz;
        /// <summary>
        /// Counts every reported error; ReportError prints only while the count is below 12.
        /// </summary>
        private static int _errors;

        // Fields kept so pages can be refreshed after loading a preset.
        private static BoneLib.BoneMenu.EnumElement _styleElement;
        private static BoneLib.BoneMenu.EnumElement _skinElement;
        private static BoneLib.BoneMenu.EnumElement _handsElement;
        private static BoneLib.BoneMenu.EnumElement _skyElement;
        private static BoneLib.BoneMenu.EnumElement _lookElement;
        /// <summary>
        /// One entry per Toggle or Slider. Refresh copies the preference's current value back into
        /// its menu element.
        /// </summary>
        private sealed class Binding
        {
            public Action Refresh;
        }
        /// <summary>
        /// Filled once while BuildMenu runs and walked by RefreshMenu. Enum elements are not in it
        /// and are refreshed through their own fields.
        /// </summary>
        private static readonly List<Binding> _bindings = new List<Binding>();

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            // Must run before any Prefs value is read, including the two lines below and
            // BuildMenu.
            Prefs.Init();

            // These consumers keep their own copies instead of reading Prefs, so the copies are
            // seeded here and rewritten by Changed.
            DanglingWebs.Lifetime = Prefs.DangleLife.Value;
            WebAudio.Volume = Prefs.Vol.Value;

            // A failed patch is logged and ignored, and loading continues without that hook.
            Patch(typeof(ArtRigPatch), "body rotation");
            Patch(typeof(SetFingersPatch), "web-shooter hand pose");

            // Matches by simple assembly name among assemblies already loaded when this runs.
            FusionLoaded = AppDomain.CurrentDomain.GetAssemblies()
                .Any(a => a.GetName().Name == "LabFusion");
            if (FusionLoaded)
            {
                // If registration throws, the flag is cleared so no later frame touches Fusion
                // types.
                try { FusionSync.Register(); }
                catch (Exception e)
                {
                    FusionLoaded = false;
                    Log.Warning("Fusion sync off: " + e.Message);
                }
            }

            // Each level load starts from a clean state. The dangling-web cap follows PerfMode (6
            // with it on, 14 off), textures are warmed, the once-only popup may show, and the
            // showcase gets the level's barcode and title.
            Hooking.OnLevelLoaded += info =>
            {
                ClearAll();
                Comfort.Clear();
                DanglingWebs.Max = Prefs.PerfMode.Value ? 6 : 14;
                try { WebLook.Warm(); } catch (Exception e)
                { Log.Warning("Web textures: " + e.Message); }
                ReadyPopup();
                Showcase.OnLevel(info.barcode, info.title);
            };
            // Unloading clears as well, so nothing from the old level survives into the loading
            // period.
            Hooking.OnLevelUnloaded += ClearAll;

            // Runs after Prefs.Init because every element is created with the preference's current
            // value.
            BuildMenu();
            WarnAboutOtherWebMods();
            Log.Msg("Loaded. Fusion sync: " + (FusionLoaded ? "on" : "Fusion not installed"));
        }

        /// <summary>
        /// Applies one Harmony patch class. It returns false instead of throwing, so a missing game
        /// method disables only that feature.
        /// </summary>
        private bool Patch(Type t, string what)
        {
            try { HarmonyInstance.CreateClassProcessor(t).Patch(); return true; }
            catch (Exception e)
            {
                Log.Warning("Couldn't hook " + what + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Checked once at init. The match is a case-insensitive substring test on "spider" or
        /// "web", and each matching mod other than this one gets its own warning.
        /// </summary>
        private static void WarnAboutOtherWebMods()
        {
            // Other spider/web mods fight each other for the same buttons:
            // B fires two sets of webs, holding does odd things. Say so
            // once, clearly.
            foreach (var m in MelonMod.RegisteredMelons)
            {
                if (m == null) continue;
                if (m.Info.Name == ModName) continue;
                var n = m.Info.Name.ToLowerInvariant();
                if (n.Contains("spider") || n.Contains("web"))
                    Log.Warning("Another web mod is installed: '" + m.Info.Name +
                        "'. Both will react to the same buttons (trigger, B) - " +
                        "disable one of them.");
            }
        }

        /// <summary>
        /// Tears down everything tied to the current level: the hands, all web and effect lists,
        /// body and camera state, input gates and both gesture trackers. Remote webs are cleared
        /// only through ClearRemote, so Fusion types stay untouched when Fusion is absent.
        /// </summary>
        private static void ClearAll()
        {
            Left.Kill();
            Right.Kill();
            DanglingWebs.Clear();
            WebStreams.Clear();
            WebShots.Clear();
            WebBridges.Clear();
            if (FusionLoaded) ClearRemote();
            PlayerBody.Clear();
            BodyTilt.Clear();
            AcroCamera.Clear();
            InputGate.Clear();
            StrandRip.Clear();
            HandPoses.Clear();
            Moves.Clear();
            WallMoves.Clear();
            _bridge.Reset();
            EnemyAim.Clear();
            _tie.Reset();
            WebTies.Clear();
            Net.Clear();
            // The marker's whole GameObject is destroyed, not just hidden, and the field is nulled
            // so Reticle builds a fresh one.
            if (_reticle != null) UnityEngine.Object.Destroy(_reticle.gameObject);
            _reticle = null;
        }

        // Fusion types live only here, so they are never touched when the
        // mod runs without Fusion.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ClearRemote() { RemoteWebs.Clear(); }

        /// <summary>
        /// Per frame: advances remote players' webs, then sends this player's hands, body rotation,
        /// leg pose, hand-pose bits and glide amount.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void FusionTick(float dt)
        {
            RemoteWebs.Update(dt);
            FusionSync.SendState(Left, Right, BodyTilt.BodyRotation,
                                 BodyTilt.LocalLegs, HandPoses.LocalBits(),
                                 BodyTilt.LocalGlide);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void FusionFixed(float dt)
        {
            // Only while players share a server - otherwise webs would
            // strangle the player every step with no one to answer.
            if (FusionSync.InServer()) FusionPvP.FixedUpdate(dt);
        }

        /// <summary>
        /// NoInlining wrapper so callers guarded by FusionLoaded never pull in Fusion types. id and
        /// layer default to 0 for events that do not use them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SendFusionEvent(byte kind, Vector3 a, Vector3 b,
                                            ushort id = 0, int layer = 0)
        {
            FusionSync.SendEvent(kind, a, b, id, layer);
        }

        /// <summary>
        /// Called after every menu change. It saves, then pushes the values that live outside
        /// Prefs; for example, PerfMode on gives a cap of 6 dangling webs and off gives 14.
        /// </summary>
        private static void Changed()
        {
            Prefs.Save();
            DanglingWebs.Max = Prefs.PerfMode.Value ? 6 : 14;
            DanglingWebs.Lifetime = Prefs.DangleLife.Value;
            WebAudio.Volume = Prefs.Vol.Value;
        }

        /// <summary>
        /// Creates a bool element. Its callback writes the preference, saves through Changed, then
        /// runs the optional extra action with the new value.
        /// </summary>
        private static void Toggle(Page p, string label, Color c,
                                   MelonPreferences_Entry<bool> e,
                                   Action<bool> also = null)
        {
            var el = p.CreateBool(label, c, e.Value, v =>
            {
                e.Value = v; Changed(); also?.Invoke(v);
            });
            // The closure reads the entry at refresh time, so RefreshMenu shows whatever a preset
            // or reset wrote.
            _bindings.Add(new Binding { Refresh = () => el.Value = e.Value });
        }

        /// <summary>
        /// Creates a float element with the given step and range. swingFeel marks the settings that
        /// a swing style preset controls.
        /// </summary>
        private static void Slider(Page p, string label, Color c,
                                   MelonPreferences_Entry<float> e,
                                   float step, float min, float max,
                                   bool swingFeel = false)
        {
            var el = p.CreateFloat(label, c, e.Value, step, min, max, v =>
            {
                e.Value = v;
                // Nudging a power or timing setting makes it custom, so the
                // preset label never lies about what is applied.
                if (swingFeel && Prefs.Style.Value != SwingStyle.Custom)
                {
                    Prefs.Style.Value = SwingStyle.Custom;
                    if (_styleElement != null) _styleElement.Value = SwingStyle.Custom;
                }
                Changed();
            });
            _bindings.Add(new Binding { Refresh = () => el.Value = e.Value });
        }

        /// <summary>Sets every element bound to preferences so the menu
        /// matches a freshly loaded preset.</summary>
        private static void RefreshMenu()
        {
            // Each refresh is isolated, so one element that throws does not stop the rest from
            // updating.
            foreach (var b in _bindings)
                try { b.Refresh(); } catch { }
            // Enum elements are set from their fields because they have no Binding.
            if (_styleElement != null)  _styleElement.Value  = Prefs.Style.Value;
            if (_skinElement != null)   _skinElement.Value   = Prefs.Skin.Value;
            if (_handsElement != null)  _handsElement.Value  = Prefs.Hands.Value;
            if (_skyElement != null)    _skyElement.Value    = Prefs.Sky.Value;
            if (_lookElement != null)   _lookElement.Value   = Prefs.Look.Value;
        }

        /// <summary>
        /// Set once per session, so the tip shows on the first level load only, not on every level.
        /// </summary>
        private static bool _popped;

        private static void ReadyPopup()
        {
            // The message depends on Prefs.WebsOn at the moment of showing. Any failure in the
            // notification call is logged rather than thrown into the level-load hook.
            if (_popped || !Prefs.StartupTip.Value) return;
            _popped = true;
            try
            {
                Notifier.Send(new Notification
                {
                    Title = ModName,
                    Message = Prefs.WebsOn
                        ? "Ready! Trigger = web. Help: BoneMenu > Dynamic Spider-Man > How to play"
                        : "Webs are OFF (BoneMenu > Dynamic Spider-Man > Webs ON)",
                    ShowTitleOnPopup = true,
                    PopupLength = 4.0f,
                    Type = NotificationType.Information
                });
            }
            catch (Exception e) { Log.Warning("Popup: " + e.Message); }
        }

        /// <summary>
        /// Shared by the skin enum and the Web skins page. Updating _skinElement keeps the enum in
        /// step when a page button picks the skin, and Warm reloads textures for the new look.
        /// </summary>
        private static void SetSkin(WebSkin s)
        {
            Prefs.Skin.Value = s;
            Prefs.Save();
            if (_skinElement != null) _skinElement.Value = s;
            try { WebLook.Warm(); } catch (Exception e)
            { Log.Warning("Web skin: " + e.Message); }
        }

        private static void BuildMenu()
        {
            var red    = new Color(0.86f, 0.1f, 0.12f);
            var blue   = new Color(0.25f, 0.5f, 1.0f);

            // The main page hangs off BoneMenu's root; every other page below is created under it.
            var main = Page.Root.CreatePage(ModName, red, 0, true);

            // Turning webs off releases both hands at once, with false passed to Release, instead
            // of leaving lines attached.
            Toggle(main, "Webs ON", Color.green, Prefs.Enabled, v =>
            {
                if (!v) { Left.Release(false); Right.Release(false); }
            });

            Toggle(main, "SAFE MODE (multiplayer): no web fights", Color.green, Prefs.Safe);
            // Picking a named style applies its whole preset via ApplyStyle. Custom only stores
            // the choice. Either way RefreshMenu then moves every bound slider to the stored
            // values.
            _styleElement = main.CreateEnum("Swing style", Color.yellow, Prefs.Style.Value,
                v =>
                {
                    var s = (SwingStyle)v;
                    if (s != SwingStyle.Custom) Prefs.ApplyStyle(s);
                    else { Prefs.Style.Value = s; Prefs.Save(); }
                    RefreshMenu();      // the settings move with the style
                });
            Toggle(main, "Acrobatics mode (body + view swing)", Color.cyan, Prefs.BodyRotation);
            Toggle(main, "Dynamic legs", Color.cyan, Prefs.LegPose);
            _skinElement = main.CreateEnum("Web skin", Color.white, Prefs.Skin.Value,
                v => SetSkin((WebSkin)v));
            _lookElement = main.CreateEnum("Web look", Color.white, Prefs.Look.Value,
                v => { Prefs.Look.Value = (WebLookMode)v; Changed(); WebLook.Warm(); });
            // On the main page this single toggle also copies its value to the left-hand shot
            // setting. The Web balls page can still set the two hands separately.
            Toggle(main, "Web balls on B / Y", Color.magenta, Prefs.Shots,
                v => { Prefs.LeftShots.Value = v; Changed(); });
            // Clears local webs on demand. Bridges are removed only through RemoveOwner(255), not
            // Clear. With Fusion, a ClearAll event with zero vectors is sent so peers clear too.
            main.CreateFunction("Clear all webs", Color.red, () =>
            {
                Left.Kill(); Right.Kill();
                DanglingWebs.Clear();
                WebStreams.Clear();
                WebShots.Clear();
                WebTies.Clear();
                WebBridges.RemoveOwner(255);
                if (FusionLoaded) SendFusionEvent(WebEventData.ClearAll, Vector3.zero, Vector3.zero, 0, 0);
            });

            // Help first, small->big, colour-coded
            var how = main.CreatePage("How to play", Color.green, 0, true);
            // Each HowTo call adds a nested page of text rows. The rows are functions with empty
            // actions, so pressing them does nothing.
            HowTo(how, "1. Swinging", Color.yellow,
                "TRIGGER (empty hand): shoot a web",
                "Hold the TRIGGER: swing on it",
                "Let go at the top of a swing: fly forward",
                "Let go of the trigger: the web stays 15 s",
                "Aim at the sky: endless web (see Swinging)",
                "No webs in menus, holsters or force grabs");
            HowTo(how, "2. Reel, zip and climb", Color.yellow,
                "GRIP while swinging: reel in",
                "DOUBLE-TAP the trigger: zip up and over",
                "GRIP, then pull the trigger: one-hand zip",
                "Other hand GRIPs your line: hold it 2-handed",
                "Grab it higher and pull down: CLIMB the web",
                "GRIP a hanging web: swing on it again",
                "GRIP a loose web: drag it around");
            HowTo(how, "3. Climbing, walls and air", Color.cyan,
                "GRIP any surface: climb it like normal",
                "Pull up or push off, let go: THROW yourself",
                "(Moves > Climb throw power)",
                "A while climbing: jump off the wall",
                "Run at a wall, stick forward: WALL RUN",
                "Left stick in the air: steer",
                "Land hard: SUPERHERO LANDING shockwave");
            HowTo(how, "4. Web balls and fighting", Color.magenta,
                "Tap B / Y: web ball (glues things down)",
                "GRIP + tap B / Y: big impact web",
                "HOLD B / Y: the game's own menu",
                "Web a prop or enemy, yank back: pull it",
                "Web an enemy + DOUBLE-TAP: WEB STRIKE",
                "Shoot near an enemy: the web snaps onto them");
            HowTo(how, "5. Slingshot, bridges, ties", Color.green,
                "Grip your own tie or glue strand + yank: RIP it",
                "2 webs ahead, walk back, let go: SLINGSHOT",
                "2 webs on walls + hands together: BRIDGE",
                "Bridges are solid: walk and bounce on them",
                "Web an enemy + a wall, hands together: TIE",
                "(hold your hands together about 1.5 s)");
            HowTo(how, "6. Multiplayer (Fusion)", Color.red,
                "Your webs work on friends, theirs on you",
                "Webbed? GRIP the web on you and yank: RIP it",
                "Webs on you also wear off after a while",
                "Main page > SAFE MODE: no web fights",
                "Only one of you needs safe mode on",
                "Everyone needs the same mod version");
            HowTo(how, "7. Your controllers", Color.gray,
                "Quest / Pico / Index / Vive / WMR all work",
                "Index: a light squeeze counts as GRIP",
                "Vive / WMR: TOUCHPAD = left stick",
                "Vive / WMR: right touchpad click = A",
                "Webs too high or low? Swinging > Aim angle");

            // Main page stays short: the common things only.

            var g = main.CreatePage("Swinging", Color.yellow);
            // The swingFeel sliders flip the style to Custom when moved. Aim angle and palm offset
            // below are not marked, so they leave the chosen style alone.
            Slider(g, "Swing boost (0 = real physics)", Color.yellow, Prefs.AssistE, 0.1f, 0f, 2f, swingFeel: true);
            Slider(g, "Web shoot speed", Color.yellow, Prefs.WebSpeedE, 10f, 30f, 400f, swingFeel: true);
            Slider(g, "Zip speed", Color.yellow, Prefs.ZipE, 2f, 10f, 70f, swingFeel: true);
            Slider(g, "Reel speed", Color.yellow, Prefs.ReelE, 1f, 0f, 30f, swingFeel: true);
            Slider(g, "Web reach (m)", Color.yellow, Prefs.RangeE, 10f, 20f, 300f, swingFeel: true);
            Slider(g, "Aim assist", Color.green, Prefs.AimAssistE, 1f, 0f, 15f, swingFeel: true);
            Slider(g, "Aim angle (if webs go too high/low)", Color.green, Prefs.AimPitchE, 2f, -40f, 40f);
            Slider(g, "Web start behind palm (cm)", Color.green, Prefs.WristOffsetE, 1f, 0f, 15f);
            // Kept in a field so RefreshMenu can reset it after a preset or reset.
            _handsElement = g.CreateEnum("Web hands", Color.yellow, Prefs.Hands.Value,
                v => { Prefs.Hands.Value = (WebHandsMode)v; Changed(); });
            _skyElement = g.CreateEnum("Sky webs", Color.yellow, Prefs.Sky.Value,
                v => { Prefs.Sky.Value = (SkyWebMode)v; Changed(); });
            Toggle(g, "Aim marker (half-press trigger)", Color.green, Prefs.Reticle);
            Toggle(g, "Webs wrap around buildings", Color.white, Prefs.Wrap);

            var a = main.CreatePage("Acrobatics & hands", Color.cyan);
            // Bound to the same preference as the main page toggle. Each element has its own
            // Binding, so both are resynced by RefreshMenu.
            Toggle(a, "Acrobatics mode", Color.cyan, Prefs.BodyRotation);
            Toggle(a, "Keep lean in the air (until landing)", Color.cyan, Prefs.KeepLean);
            Slider(a, "View turns with body (0-1)", Color.cyan, Prefs.CameraFollow, 0.1f, 0f, 1f);
            Slider(a, "Max lean (deg)", Color.cyan, Prefs.MaxTilt, 5f, 10f, 90f);
            Slider(a, "Comfort vignette (0 = off)", Color.cyan, Prefs.Vignette, 0.1f, 0f, 1f);
            // A text-only row: a function element whose action does nothing.
            a.CreateFunction("(turning view can cause motion sickness)", Color.gray, () => { });
            Toggle(a, "Dynamic legs (flop when swinging/falling)", Color.cyan, Prefs.LegPose);
            Toggle(a, "Web-shooter hand pose", Color.cyan, Prefs.FingerPose);
            Toggle(a, "Web wings (glide)", Color.white, Prefs.Wings);
            Toggle(a, "Glide pose (body lies flat)", Color.white, Prefs.GlidePose);
            Toggle(a, "Controller buzz", Color.white, Prefs.Haptics);

            var fight = main.CreatePage("Moves", new Color(1f, 0.5f, 0.1f));
            var act = new Color(1f, 0.6f, 0.2f);
            Toggle(fight, "Web slingshot", act, Prefs.Slingshot);
            Slider(fight, "Slingshot power", act, Prefs.SlingPower, 0.1f, 0.3f, 2f);
            Toggle(fight, "Web strike (zip into enemies)", act, Prefs.WebStrike);
            Toggle(fight, "Enemy aim snap", act, Prefs.EnemySnap);
            Toggle(fight, "Superhero landing", act, Prefs.HeroLanding);
            Toggle(fight, "Speed streaks", act, Prefs.SpeedLinesOn);
            Toggle(fight, "One-hand zip (grip + trigger)", act, Prefs.GripZip);
            Toggle(fight, "Hold a web with two hands", act, Prefs.TwoHands);
            Toggle(fight, "Grab hanging webs (grip)", act, Prefs.GrabWebs);
            Toggle(fight, "Climb anything (grip)", Color.green, Prefs.WallClimb);
            Slider(fight, "Climb throw power (1 = normal)", Color.green, Prefs.ClimbThrow, 0.25f, 1f, 4f);
            Toggle(fight, "Wall running", Color.green, Prefs.WallRun);
            Toggle(fight, "Air control (left stick)", Color.cyan, Prefs.AirControl);
            Slider(fight, "Air control strength", Color.cyan, Prefs.AirSpeed, 0.1f, 0.1f, 3f);

            var looks = main.CreatePage("Web skins", Color.white);
            // idx is copied per iteration so each button's closure keeps its own index rather than
            // the loop's final value. The index is cast straight to WebSkin, so WebSkins.All order
            // has to match the enum.
            for (int i = 0; i < WebSkins.All.Length; i++)
            {
                int idx = i;
                looks.CreateFunction(WebSkins.All[i].Name, WebLook.SkinColor(i),
                    () => SetSkin((WebSkin)idx));
            }
            looks.CreateFunction("(new webs use the new skin)", Color.gray, () => { });

            var shots = main.CreatePage("Web balls", Color.magenta);
            Toggle(shots, "Right hand (B)",  Color.magenta, Prefs.Shots);
            Toggle(shots, "Left hand (Y)",   Color.magenta, Prefs.LeftShots);
            Slider(shots, "Speed",           Color.magenta, Prefs.ShotSpeedE, 2f, 10f, 100f);
            Slider(shots, "Power",           Color.magenta, Prefs.ShotPower, 0.25f, 0f, 5f);
            Slider(shots, "Glue time (s)",   Color.magenta, Prefs.TetherLife, 5f, 5f, 120f);

            var bridge = main.CreatePage("Bridges & webs", Color.white);
            Toggle(bridge, "Web bridges", Color.white, Prefs.Bridges);
            Toggle(bridge, "Web ties (enemy to wall, hands together)", Color.white, Prefs.TiesE);
            Toggle(bridge, "Bouncy bridges", Color.white, Prefs.BouncyBridges);
            Slider(bridge, "Bounciness", Color.white, Prefs.Bounce, 0.1f, 0.2f, 3f);
            Slider(bridge, "Hands-together time (s)", Color.white, Prefs.BridgeHold, 0.25f, 0.5f, 4f);
            Slider(bridge, "Webs stay after letting go (s)", Color.white, Prefs.DangleLife, 1f, 0f, 60f);
            Slider(bridge, "Sky web distance (m)", Color.white, Prefs.SkyLength, 5f, 5f, 120f);
            Slider(bridge, "Web thickness (cm)", Color.white, Prefs.WidthE, 0.1f, 0.3f, 5f);
            Toggle(bridge, "Realistic web lighting", Color.white, Prefs.RealLight);

            var sound = main.CreatePage("Sound", blue);
            Slider(sound, "Volume", blue, Prefs.Vol, 0.1f, 0f, 2f);
            Toggle(sound, "Recorded sounds (off = synthesized)", blue, Prefs.RecordedSounds);
            // Flipping the toggle reloads the audio so the chosen sound source takes effect at
            // once.
            Toggle(sound, "Use my own sounds (folder)", blue, Prefs.CustomSounds,
                _ => WebAudio.Reload());
            sound.CreateFunction("Reload sounds", blue, () => WebAudio.Reload());
            sound.CreateFunction("Folder: UserData/DynamicSpiderMan/Sounds",
                Color.gray, () => { });

            var mp = main.CreatePage("Multiplayer", blue);
            Toggle(mp, "Others see my webs (Fusion)", blue, Prefs.Sync);
            Toggle(mp, "Show other players' webs", blue, Prefs.ShowOthers);
            mp.CreateFunction("Safe mode is on the main page",
                Color.green, () => { });
            mp.CreateFunction("Stuck? Grip the web and yank your hand away",
                Color.gray, () => { });

            var adv = main.CreatePage("Advanced", Color.gray);
            Slider(adv, "Line stiffness", Color.white, Prefs.StiffE, 0.5f, 0.5f, 30f, swingFeel: true);
            Slider(adv, "Catch softness", Color.white, Prefs.CatchE, 0.2f, 0.4f, 20f, swingFeel: true);
            Slider(adv, "Yank strength", Color.white, Prefs.YankE, 0.5f, 0f, 10f);
            Toggle(adv, "Let go of pulled props", Color.white, Prefs.AutoCatchE);
            // The extra action calls Changed again after Toggle's own call; the effect is the same
            // apply-and-save.
            Toggle(adv, "Performance mode (lighter webs)", Color.white, Prefs.PerfMode,
                _ => Changed());
            Toggle(adv, "Ready popup on level load", Color.white, Prefs.StartupTip);
            Toggle(adv, "Diagnostics log", Color.gray, Prefs.Diag);
            // Reset runs in order: defaults, then apply-and-save, then menu refresh, so the
            // elements show the restored values.
            adv.CreateFunction("RESET ALL SETTINGS", Color.red, () =>
            {
                Prefs.ResetAll(); Changed();
                RefreshMenu();      // otherwise the menu shows the old values
            });
        }

        /// <summary>Step-by-step instructions, most basic first, each topic
        /// in its own nested page.</summary>
        private static void HowTo(Page how, string title, Color col, params string[] lines)
        {
            var p = how.CreatePage(title, col, 0, true);
            foreach (var s in lines) p.CreateFunction(s, Color.white, () => { });
        }

        // --------------------------------------------------- Input ---

        public override void OnUpdate()
        {
            // Any exception from a frame's work is reported, not rethrown, so one bad frame does
            // not stop later frames.
            try { Tick(); }
            catch (Exception e) { ReportError("Update", e); }
        }

        /// <summary>
        /// Per-frame driver. The showcase runs even before the player body is ready; everything
        /// after the Ready check needs a spawned rig.
        /// </summary>
        private static void Tick()
        {
            Showcase.Update(Time.unscaledDeltaTime);
            if (!PlayerBody.Ready) return;
            Controls.LogTypes(BoneLib.Player.LeftController, BoneLib.Player.RightController);

            // now is scaled game time, which is also what the shot buttons and throttles compare
            // against.
            float now = Time.time;
            float dt = Time.deltaTime;

            // Sampled before the hands update, so the slingshot check sees the armed state from
            // before this frame's hand changes.
            bool slingArmed = Moves.SlingArmed;
            Left.Update(now, dt);
            Right.Update(now, dt);
            Moves.SlingshotUpdate(Left, Right, slingArmed, now);

            // Gestures run after both hands update, so they read this frame's anchors and hand
            // positions.
            Bridges(dt);
            Ties(dt);
            ShotButtons(now);
            Reticle();
            HandPoses.UpdateLocal(dt);
            WebBridges.Update();
            WebTies.Update(dt);
            StrandRip.Update();
            DanglingWebs.Update(dt);
            WebStreams.Update(dt);
            WebShots.Update(dt);
            ShockRing.Update(dt);
            SpeedLines.Update(dt, BoneLib.Player.Head, PlayerBody.Velocity);
            WebBridges.Prune();
            WebLook.SweepSplats(now);
            // Net updates before the state send, and both run only with Fusion present.
            if (FusionLoaded) { Net.Update(); FusionTick(dt); }

            // Air whoosh while gliding or falling.
            bool air = !PlayerBody.Grounded &&
                       (Left.State == WebHand.Mode.Attached ||
                        Right.State == WebHand.Mode.Attached ||
                        WebWings.Gliding || PlayerBody.Velocity.y < -6f);
            // The wind gets the body speed only while airborne and attached, gliding or falling
            // faster than 6 m/s; otherwise it gets 0.
            WebAudio.UpdateWind(BoneLib.Player.Head,
                                air ? PlayerBody.Velocity.magnitude : 0f, dt);

            // Writes at most one diagnostics line every 30 s. The line is skipped when the stats
            // text starts with all counters at zero.
            if (Prefs.Diag.Value && now > _nextDiag)
            {
                _nextDiag = now + 30f;
                string s = Stats.Take();
                if (!s.StartsWith("shots 0, caught 0, cut while held 0, grabbed props 0, zips 0, yanks 0, snapped 0, bridges 0, B-webs 0"))
                    Log.Msg("[diag] " + s + $"; body {PlayerBody.Mass:0} kg, {PlayerBody.Rbs.Count} parts, shader {WebLook.ShaderName}");
            }
        }

        public override void OnLateUpdate()
        {
            // Camera and vignette run in LateUpdate, after the frame's movement, and only once the
            // body is ready.
            try { if (PlayerBody.Ready) { AcroCamera.LateUpdate(Time.deltaTime); Comfort.LateUpdate(Time.deltaTime); } }
            catch (Exception e) { ReportError("Acrobatics view", e); }
        }

        public override void OnFixedUpdate()
        {
            try
            {
                // Physics order: slingshot first, then both hands' rope forces, wall moves and the
                // Fusion PvP step, then body tilt and the rest.
                if (!PlayerBody.Ready) return;
                float dt = Time.fixedDeltaTime;
                Moves.SlingshotFixed(Left, Right);
                Left.FixedUpdate(dt);
                Right.FixedUpdate(dt);
                WallMoves.FixedUpdate(dt);
                if (FusionLoaded) FusionFixed(dt);

                // A swing counts only while a hand is swinging, the body is off the ground and not
                // ragdolled.
                bool sL = Left.Swinging, sR = Right.Swinging;
                bool swinging = (sL || sR) && !PlayerBody.Grounded &&
                                !PlayerBody.Ragdolled;
                // The tilt pivot is the midpoint when both hands swing; for example, pivots
                // (0,10,0) and (4,10,0) give (2,10,0). With no swing it falls back to 1 m above
                // the chest.
                Vector3 pivot = sL && sR ? (Left.Rope.Pivot + Right.Rope.Pivot) * 0.5f
                              : sL ? Left.Rope.Pivot
                              : sR ? Right.Rope.Pivot
                              : PlayerBody.Chest + Vector3.up;
                BodyTilt.FixedUpdate(swinging, pivot, dt);
                WebBridges.FixedUpdate(dt);
                Moves.LandingFixed(dt);
                SwingWhoosh(swinging, dt);
                // Wings learn whether either hand is doing anything other than idle.
                WebWings.FixedUpdate(Left.State != WebHand.Mode.Idle ||
                                     Right.State != WebHand.Mode.Idle, dt);
            }
            catch (Exception e) { ReportError("Physics", e); }
        }

        /// <summary>
        /// The previous fixed step's vertical speed, used to spot the bottom of an arc.
        /// </summary>
        private static float _lastVy;
        private static float _nextWhoosh;

        /// <summary>Whoosh at the bottom of a swing, where it is fast.</summary>
        private static void SwingWhoosh(bool swinging, float dt)
        {
            // The bottom of a swing is where vertical speed turns from negative to zero or
            // positive. For example, vy going -2 to +1 at 12 m/s plays the sound. At most one
            // whoosh every 0.8 s, and only above 10 m/s.
            var v = PlayerBody.Velocity;
            if (swinging && _lastVy < 0f && v.y >= 0f && v.magnitude > 10f &&
                Time.time > _nextWhoosh)
            {
                _nextWhoosh = Time.time + 0.8f;
                WebAudio.Swing(PlayerBody.Chest, v.magnitude);
            }
            // Stored even when not swinging, so the next swing compares against a current value.
            _lastVy = v.y;
        }

        // ---------------------------------------------- Web ties ---

        /// <summary>Pin a stuck enemy or player to whatever the other hand's
        /// line reaches, with both hands held together.</summary>
        private static void Ties(float dt)
        {
            // Turning ties off also resets the tracker, so a half-held pose cannot complete later.
            if (!Prefs.TiesE.Value) { _tie.Reset(); return; }
            _tie.HoldSeconds = Prefs.BridgeHold.Value;

            // The stuck hand is the one on a body or a remote player, checked left first, so Left
            // wins when both qualify. The other hand must hold a world anchor.
            var stuck = Left.StuckBody != null || Left.PlayerTarget != 0 ? Left
                      : Right.StuckBody != null || Right.PlayerTarget != 0 ? Right : null;
            var other = stuck == null ? null : (stuck == Left ? Right : Left);
            bool ok = stuck != null && other.AnchoredToWorld;
            // The distance between the hands drives the hands-together gesture; the tracker
            // decides what gap counts as together.
            float gap = Vector3.Distance(Left.HandPos, Right.HandPos);

            // Update returns true on the frame the hold completes; otherwise its progress feeds
            // the charge buzz below.
            if (_tie.Update(ok, gap, dt))
            {
                var body = stuck.StuckBody;
                var worldAt = other.Rope.Anchor;
                // PlayerTarget is one above the player index, hence the -1. The pin lasts twice
                // the glue time but at least 30 s; for example, 10 s gives 30 s and 20 s gives 40
                // s.
                if (stuck.PlayerTarget != 0)
                {
                    // Other player: the pin goes over the network.
                    Net.TrapPlayer((byte)(stuck.PlayerTarget - 1),
                        stuck.PlayerBone, stuck.PlayerLocal,
                        worldAt, other.AnchorNormal,
                        Mathf.Max(Prefs.TetherLife.Value * 2f, 30f),
                        kind: WebEventData.LayerTie);
                    // Hand splats are not in the protocol, so they clean up.
                    var hs = stuck.TakeSplat();
                    var hs2 = other.TakeSplat();
                    if (hs != null) UnityEngine.Object.Destroy(hs);
                    if (hs2 != null) UnityEngine.Object.Destroy(hs2);
                }
                else
                WebTies.Make(body, stuck.StuckLocal,
                             worldAt, other.AnchorNormal,
                             stuck.TakeSplat(), other.TakeSplat(),
                             WebLook.LocalSkin);
                // Both lines are consumed by the tie, so both hands reset.
                Left.Kill(); Right.Kill();
                Haptics.Pulse(Left.Controller, 0.2f, 1f);
                Haptics.Pulse(Right.Controller, 0.2f, 1f);
                WebAudio.Bridge(worldAt);
                Stats.Ties++;
            }
            else if (ok && _tie.Progress > 0f && Time.time > _bridgeBuzz)
            {
                // Buzz strength grows with hold progress: 0.2 at the start, 0.5 halfway and 0.8
                // near completion.
                _bridgeBuzz = Time.time + 0.15f;
                Haptics.Pulse(Left.Controller, 0.05f, 0.2f + _tie.Progress * 0.6f);
                Haptics.Pulse(Right.Controller, 0.05f, 0.2f + _tie.Progress * 0.6f);
            }
        }

        // ------------------------------- Web-to-web bridges ---

        private static void Bridges(float dt)
        {
            // Same pattern as Ties: when off, the tracker resets so partial progress is dropped.
            if (!Prefs.Bridges.Value) { _bridge.Reset(); return; }
            _bridge.HoldSeconds = Prefs.BridgeHold.Value;

            // A bridge needs both hands anchored to world geometry.
            bool anchored = Left.AnchoredToWorld && Right.AnchoredToWorld;
            float gap = Vector3.Distance(Left.HandPos, Right.HandPos);

            if (_bridge.Update(anchored, gap, dt))
            {
                // The bridge takes the left anchor's layer for both ends.
                Vector3 a = Left.Rope.Anchor, b = Right.Rope.Anchor;
                int layer = Left.AnchorLayer;
                var made = WebBridges.Create(a, b, layer);
                // When Create returns null, the hands keep their lines and nothing is sent.
                if (made != null)
                {
                    Left.Kill(); Right.Kill();
                    Haptics.Pulse(Left.Controller, 0.3f, 1f);
                    Haptics.Pulse(Right.Controller, 0.3f, 1f);
                    // The created bridge's Id is sent, so peers can refer to the same bridge.
                    if (FusionLoaded)
                        SendFusionEvent(WebEventData.Bridge, a, b, made.Id, layer);
                }
            }
            else if (anchored && _bridge.Progress > 0f && Time.time > _bridgeBuzz)
            {
                // Gentle growing buzz while you hold the pose.
                _bridgeBuzz = Time.time + 0.15f;
                // Same buzz curve and shared throttle as the tie charge.
                Haptics.Pulse(Left.Controller, 0.05f, 0.2f + _bridge.Progress * 0.6f);
                Haptics.Pulse(Right.Controller, 0.05f, 0.2f + _bridge.Progress * 0.6f);
            }
        }

        // ----------------------------- Web balls from B / Y ---

        /// <summary>Reads each controller's B / Y button: a shot fires a web
        /// ball, otherwise the game's own menu opens.</summary>
        private static void ShotButtons(float now)
        {
            // MenuTap.Update runs before the early return, so it can give the game back its menu
            // tap when shots are off.
            var right = BoneLib.Player.RightController;
            var left  = BoneLib.Player.LeftController;

            // The mod takes over B / Y only while webs are on and at least one hand's shots are
            // enabled.
            bool ours = Prefs.WebsOn && (Prefs.Shots.Value || Prefs.LeftShots.Value);
            MenuTap.Update(ours);
            if (!ours) return;

            if (right != null) Button(_shotR, right, BoneLib.Player.RightHand,
                Prefs.Shots.Value, now);
            if (left != null) Button(_shotL, left, BoneLib.Player.LeftHand,
                Prefs.LeftShots.Value, now);
        }

        /// <summary>
        /// Turns one controller's B / Y press into a web ball or a menu open.
        /// </summary>
        private static void Button(ShotButton b, Il2CppSLZ.Marrow.BaseController c,
                                  Il2CppSLZ.Marrow.Hand hand, bool shots, float now)
        {
            // The raw B button reading is passed in and the tracker returns the result for this
            // frame.
            var r = b.Update(c.GetBButton(), now);
            // Shooting must never steal the game's own menu. If the hand is
            // doing its own thing (holding a weapon, reload with B, ...) the
            // button opens the menu, exactly as without the mod.
            bool handBusy = hand == null ||
                InputGate.MenuFor(hand == BoneLib.Player.LeftHand) ||
                InputGate.HandBusy(hand, 0f);
            // A shot becomes a menu open when that hand's shots are off, there is no hand, or the
            // input gate reports the hand busy or in menu use.
            if (r == ShotButton.Result.Shoot && (!shots || handBusy))
                r = ShotButton.Result.OpenMenu;
            switch (r)
            {
                case ShotButton.Result.Shoot:
                {
                    var from = hand.transform.position;
                    var dir = Aim.Direction(c, hand == BoneLib.Player.LeftHand);
                    // Grip above 0.6 at the moment of firing makes it the big impact ball.
                    bool impact = Controls.Grip(c) > 0.6f;
                    var rb = hand.rb;
                    // The hand's rigidbody velocity is used when present, otherwise the body's, so
                    // thrown shots inherit motion.
                    var handVel = rb != null ? rb.velocity : PlayerBody.Velocity;
                    WebShots.Fire(from, dir, handVel, impact, hand.transform);
                    HandPoses.Shot(hand == BoneLib.Player.LeftHand);
                    Haptics.Pulse(c, 0.07f, impact ? 1f : 0.6f);
                    if (FusionLoaded)
                    {
                        // Kind carries impact; speed matches the local shot.
                        float spd = Prefs.ShotSpeed * (impact ? 0.85f : 1f);
                        // Peers get a start point 12 cm along the aim and a velocity of direction
                        // times speed plus 60% of the hand velocity. Impact shots use 85% speed;
                        // for example, a speed of 40 sends 34.
                        SendFusionEvent(impact ? WebEventData.ImpactShot : WebEventData.Shot,
                            from + dir * 0.12f, dir * spd + handVel * 0.6f);
                    }
                    break;
                }
                case ShotButton.Result.OpenMenu:
                    // The menu opens through MenuTap, since the rig's own tap handling is disabled
                    // while shots are active.
                    MenuTap.Open(c);
                    break;
            }
        }

        /// <summary>Owns BaseController._menuTap, which is one flag shared
        /// by both controllers. Disabling the game's tap handling whenever
        /// we want no fresh menu is what makes the B shots safe for every
        /// other weapon and tool: no stale grant can ever fire later.</summary>
        private static class MenuTap
        {
            /// <summary>
            /// Remembers that this code set IsMenuTapDisabled, so it is restored only when this
            /// code was the one that disabled it.
            /// </summary>
            private static bool _weDisabled;
            /// <summary>
            /// The controller that was given a menu grant and may still hold it.
            /// </summary>
            private static Il2CppSLZ.Marrow.BaseController _pending;
            /// <summary>
            /// The first frame on which a pending grant gets cleared.
            /// </summary>
            private static int _clearFrame;

            /// <summary>
            /// Call every frame, whether shots are on or not.
            /// </summary>
            public static void Update(bool ours)
            {
                var rig = BoneLib.Player.ControllerRig;
                if (rig != null)
                {
                    // While shots are active, the game's tap handling stays disabled every frame;
                    // once they stop, it is re-enabled a single time.
                    if (ours) { rig.IsMenuTapDisabled = true; _weDisabled = true; }
                    else if (_weDisabled) { rig.IsMenuTapDisabled = false; _weDisabled = false; }
                }
                // If the game never read the grant (its gate closed that
                // frame), drop it next frame so it cannot surprise a later
                // single tap. If it opened, _menuTap is already false.
                if (_pending != null && Time.frameCount >= _clearFrame)
                {
                    // Write failures are ignored, and the pending slot is dropped either way.
                    try { _pending._menuTap = false; } catch { }
                    _pending = null;
                }
            }

            /// <summary>
            /// Grants one menu tap. The grant lives for one frame: given on frame 100, the Update
            /// on frame 101 or later clears it.
            /// </summary>
            public static void Open(Il2CppSLZ.Marrow.BaseController c)
            {
                c._menuTap = true;
                _pending = c;
                _clearFrame = Time.frameCount + 1;
            }
        }

        // --------------------------------- Green aim marker ---

        private static Vector3 _retAt;
        /// <summary>
        /// The cached marker state reused between searches.
        /// </summary>
        private static bool _retShow;

        /// <summary>
        /// Shows a marker where a trigger press would land, only while the trigger is half pressed
        /// on an idle, unblocked hand.
        /// </summary>
        private static void Reticle()
        {
            // The target search runs on every third frame and is cached in
            // between, to save raycasts.
            bool show = _retShow;
            var at = _retAt;
            // On frames that are multiples of 3 the cache is cleared, then refilled only if a
            // target is found. Frames 1 and 2 after that reuse it.
            if (Time.frameCount % 3 == 0)
            {
                show = false;
                at = default;
            }
            if (Time.frameCount % 3 == 0 && Prefs.Reticle.Value && Prefs.WebsOn)
            {
                // Preview the same shot a full trigger press would make,
                // including the assist nudge.
                foreach (var h in new[] { Right, Left })
                {
                    // A hand is skipped when its controller or game hand is missing, when its web
                    // is not idle, or when the input gate blocks it at the current grip.
                    var c = h.Controller;
                    var hand = h.Left ? BoneLib.Player.LeftHand : BoneLib.Player.RightHand;
                    if (c == null || hand == null) continue;
                    if (h.State != WebHand.Mode.Idle ||
                        InputGate.Blocked(hand, Controls.Grip(c)))
                        continue;
                    // The preview only shows while the press is live, so it
                    // agrees with a real shot in both trigger styles.
                    float tr = c.GetPrimaryInteractionButtonAxis();
                    // The marker shows only for a partial press: axis from 0.1 up to 0.55, with
                    // the button not yet reporting pressed. For example, 0.3 shows it and 0.6 does
                    // not.
                    if (tr < 0.1f || tr >= 0.55f || c.GetPrimaryInteractionButton())
                        continue;
                    var from = hand.transform.position;
                    var dir = Aim.Direction(c, h.Left);
                    // Over a webbable enemy the marker lands exactly where
                    // the shot would stick.
                    if (EnemyAim.Find(from, dir, out var hit) ||
                        Cast.Aim(from, dir, Prefs.Range, Prefs.AimAssist, out hit))
                    {
                        // The first hit wins; Right is checked before Left, so the right hand's
                        // target is shown when both aim.
                        at = hit.point;
                        show = true;
                        break;
                    }
                }
            }
            // Stored back so the next two frames reuse this result.
            _retAt = at;
            _retShow = show;

            // Hidden by dropping to zero points rather than destroying, so the line is reused.
            if (!show)
            {
                if (_reticle != null) _reticle.positionCount = 0;
                return;
            }
            // Built on the first visible frame after start or after ClearAll.
            if (_reticle == null)
            {
                // Guarded: if the material cannot be made, the marker falls
                // back to the plain colour instead of throwing.
                _reticle = WebLook.NewLine("Web Aim Marker", 0.05f);
                try
                {
                    _reticle.sharedMaterial = WebLook.MakeMaterial(Color.white, WebTextures.AimIcon());
                    _reticle.textureMode = LineTextureMode.Stretch;
                    _reticle.numCapVertices = 0;
                }
                catch (Exception e) { Log.Warning("Aim marker: " + e.Message); }
            }
            // Short upright segment, sized with distance to the head.
            var head = BoneLib.Player.Head;
            // Height scales with distance at 0.008 per metre, clamped from 0.022 to 0.8. For
            // example, 10 m gives 0.08 and 1 m gives 0.022; with no head a 5 m distance is
            // assumed.
            float d = Mathf.Clamp((head != null ? Vector3.Distance(head.position, at) : 5f) * 0.008f, 0.022f, 0.8f);
            // The segment is pulled 5 cm toward the head and stands upright, centred on the hit.
            var toHead = head != null ? (head.position - at).normalized : Vector3.up;
            _reticle.positionCount = 2;
            _reticle.SetPosition(0, at + toHead * 0.05f - Vector3.up * d * 0.5f);
            _reticle.SetPosition(1, at + toHead * 0.05f + Vector3.up * d * 0.5f);
            _reticle.startWidth = d;
            _reticle.endWidth = d;
        }

        /// <summary>Runs after the game's own art rig code each frame, so the
        /// body turn is guaranteed to land on top - no matter whether a
        /// combat mod patched the same method. Own body and remote players.</summary>
        internal static void AfterArtRig(Il2CppSLZ.Marrow.PhysicsRig rig)
        {
            // Called from the art rig patch for every rig. It returns early when the rig or its
            // manager is missing.
            if (rig == null) return;
            var rm = rig.manager;
            if (rm == null) return;

            // Own body: untouched unless acrobatics took over - costs one
            // managed comparison per frame when idle.
            var own = BoneLib.Player.RigManager;
            // Compares native pointers, so the local player is recognised even through different
            // managed wrappers.
            if (own != null && own.Pointer == rm.Pointer)
            {
                BodyTilt.Apply(rm, BodyTilt.BodyRotation, BodyTilt.LocalLegs,
                               BodyTilt.LocalGlide);
                return;
            }
            // Without Fusion, no other rig is changed.
            if (!FusionLoaded) return;

            RemoteTilt(rm);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RemoteTilt(Il2CppSLZ.Marrow.RigManager rm)
        {
            // A rig without a Fusion player id is left untouched.
            int id = FusionSync.PlayerId(rm);
            if (id < 0) return;
            // A remote rig gets its synced tilt only when data exists and the player wants to see
            // others. Otherwise it is set back to identity with no legs or glide, so it is not
            // left turned.
            if (RemoteWebs.TryGetTilt((byte)id, out var rot,
                                       out var legs, out var glide)
                && Prefs.ShowOthers.Value)
            {
                BodyTilt.Apply(rm, rot, legs, glide);
            }
            else
            {
                BodyTilt.Apply(rm, Quaternion.identity, default, 0f);
            }
        }

        /// <summary>
        /// Every call counts, but only the first 12 errors of the session are logged, which keeps a
        /// per-frame fault from flooding the log.
        /// </summary>
        internal static void ReportError(string where, Exception e)
        {
            if (_errors++ < 12) Log.Error(where + ": " + e);
        }
    }
}
