// Stand-in for BoneLib: Player (set by host/ from the rig it builds), Hooking (level events raised by host/), LevelInfo.
using System;
using UnityEngine;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.VRMK;

namespace BoneLib
{
    public partial class Hooking
    {
        public static Action<LevelInfo> OnLevelLoaded;
        public static Action OnLevelUnloaded;

        public static void RaiseLevelLoaded(LevelInfo info) => Raise(() => OnLevelLoaded?.Invoke(info));
        public static void RaiseLevelUnloaded() => Raise(() => OnLevelUnloaded?.Invoke());

        // A throwing handler is logged and the level goes on, as in the game.
        private static void Raise(Action a)
        {
            try { a(); }
            catch (Exception e) { Console.WriteLine("[BoneLib] [Error] " + e); }
        }
    }
    public partial struct LevelInfo
    {
        public LevelInfo(string barcode, string title) { this.barcode = barcode; this.title = title; }
        public string barcode;
        public string title;
    }
    public partial class Player
    {
        public static Avatar Avatar { get; set; }
        public static OpenControllerRig ControllerRig { get; set; }
        public static Transform Head { get; set; }
        public static BaseController LeftController { get; set; }
        public static Hand LeftHand { get; set; }
        public static PhysicsRig PhysicsRig { get; set; }
        public static BaseController RightController { get; set; }
        public static Hand RightHand { get; set; }
        public static RigManager RigManager { get; set; }
    }
}
