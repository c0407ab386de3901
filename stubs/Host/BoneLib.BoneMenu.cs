// Stand-in for BoneLib.BoneMenu (host library API the mod calls).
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

namespace BoneLib.BoneMenu
{
    public partial class BoolElement
    {
        public bool Value { get; set; }
    }
    public partial class EnumElement
    {
        public Enum Value { get; set; }
    }
    public partial class FloatElement
    {
        public float Value { get; set; }
    }
    public partial class FunctionElement
    {
    }
    public partial class Page
    {
        public BoolElement CreateBool(string name, Color color, bool value, Action<bool> callback) { throw new System.NotImplementedException(); }
        public EnumElement CreateEnum(string name, Color color, Enum value, Action<Enum> callback) { throw new System.NotImplementedException(); }
        public FloatElement CreateFloat(string name, Color color, float value, float increment, float min, float max, Action<float> callback) { throw new System.NotImplementedException(); }
        public FunctionElement CreateFunction(string name, Color color, Action callback) { throw new System.NotImplementedException(); }
        public Page CreatePage(string name, Color color, int maxElements = 0, bool createLink = true) { throw new System.NotImplementedException(); }
        public static Page Root { get; set; }
    }
}
