// host/: plays the game's part for the mod. `host [--fusion host|join PORT] [--melon NAME] SCRIPT`
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BoneLib;
using Il2CppSLZ.Marrow.SceneStreaming;
using MelonLoader;
using UnityEngine;

namespace HostApp;

public static class Program
{
    public const float Dt = 1f / 90f;
    public static Rig Player;
    public static bool Fusion;

    public static int Main(string[] args)
    {
        // A fresh auto-flushing writer sends each line out at once, so output is not held back in
        // a buffer when the program exits.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        // Invariant culture makes float parsing and every printed number use '.' whatever the
        // machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string role = null, script = null; int port = 0;
        var melons = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            // --fusion takes the next two arguments as role and port; a non-numeric port makes
            // int.Parse throw.
            if (args[i] == "--fusion") { role = args[++i]; port = int.Parse(args[++i]); }
            else if (args[i] == "--melon") melons.Add(args[++i]);
            else script = args[i];
        }
        if (script == null) { Console.Error.WriteLine("usage: host [--fusion host|join PORT] [--melon NAME] SCRIPT"); return 2; }
        var cmds = Script.Parse(File.ReadAllLines(script));

        Physics.gravity = new Vector3(0, -9.81f, 0);
        // Every clock advances in fixed 1/90 s steps, so a run gives the same results each time.
        Time.fixedDeltaTime = Time.deltaTime = Time.unscaledDeltaTime = Dt;
        Level.Build();
        Player = Rig.Build("Player", Vector3.zero);
        Camera.main = Player.Head.gameObject.AddComponent<Camera>();
        BoneLib.Player.RigManager = Player.Manager;
        BoneLib.Player.PhysicsRig = Player.Phys;
        BoneLib.Player.Avatar = Player.Avatar;
        BoneLib.Player.ControllerRig = Player.Controllers;
        BoneLib.Player.Head = Player.Head;
        BoneLib.Player.LeftHand = Player.LeftH;
        BoneLib.Player.RightHand = Player.RightH;
        BoneLib.Player.LeftController = Player.LeftC;
        BoneLib.Player.RightController = Player.RightC;
        string level = null;
        // A requested level is only recorded here and is loaded at the top of the next loop pass,
        // outside the caller's frame.
        SceneStreamer.Loader = id => level = id;   // loaded at the start of the next frame

        if (role != null) { Fusion = true; FusionLink.Start(role, port); }
        // The snapshot is taken after the level and rig exist but before the mod loads, so only
        // objects made later appear in the printed counts.
        Report.Baseline();
        foreach (var m in melons) MelonLoaderHost.Register(new MelonInfoAttribute(typeof(object), m, "1.0.0", "test"));
        MelonLoaderHost.Load(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "WebSlinger.dll")));
        // Raising level-loaded once at start tells the mod that the test level is in place.
        Hooking.RaiseLevelLoaded(new LevelInfo("host.level.test", "Test Level"));

        int next = 0;
        for (int frame = 0; ; frame++)
        {
            float t = frame * Dt;
            Time.frameCount = frame;
            Time.time = Time.fixedTime = Time.unscaledTime = Time.realtimeSinceStartup = t;
            if (level != null) { Script.LoadLevel(level, level); level = null; }
            // A command runs on the first frame whose time reaches its own; the 1e-4 margin
            // absorbs float drift, so a command at 1.00 s runs on frame 90 even if 90 * Dt comes
            // out a hair under 1.
            while (next < cmds.Count && cmds[next].Time <= t + 1e-4f)
                if (!Script.Run(cmds[next++])) return 0;
            // The run ends on the frame after the last command, or at once when Run returns false.
            if (next >= cmds.Count) return 0;
            Player.Tick(Dt);
            if (Fusion) FusionLink.Frame();
            // inFixedTimeStep is true only around the mod's FixedUpdate and the physics step, as
            // in a fixed step.
            Time.inFixedTimeStep = true;
            MelonLoaderHost.FixedUpdate();
            Physics.Simulate(Dt);
            Time.inFixedTimeStep = false;
            // Follow comes after Simulate, so the rig's other bodies, its hands and the controller
            // rig are placed from where physics left the pelvis before Update and LateUpdate run.
            Player.Follow(Dt);
            Script.CarryHeld();
            MelonLoaderHost.Update();
            Player.Art.ArtOutputLateUpdate(Player.Phys);
            Script.Fingers(Player.LeftC, Player.Art.LeftAnimatorHand);
            Script.Fingers(Player.RightC, Player.Art.RightAnimatorHand);
            MelonLoaderHost.LateUpdate();
            Script.GameMenuTap();
        }
    }
}
