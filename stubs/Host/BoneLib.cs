// Stand-in for BoneLib (host library API the mod calls).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Input;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.VRMK;
using Il2CppSLZ.Bonelab;
using Il2CppSLZ.Marrow.Warehouse;
using BoneLib.BoneMenu;
using BoneLib.Notifications;
using MelonLoader;
using HarmonyLib;

namespace BoneLib
{
    public partial class Hooking
    {
        public static Action<LevelInfo> OnLevelLoaded;
        public static Action OnLevelUnloaded;
    }
    public partial struct LevelInfo
    {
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
