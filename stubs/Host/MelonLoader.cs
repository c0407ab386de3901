// Stand-in for MelonLoader (host library API the mod calls).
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

namespace MelonLoader
{
    public abstract partial class MelonBase
    {
        public Harmony HarmonyInstance { get; set; }
        public MelonInfoAttribute Info { get; set; }
        public MelonLogger.Instance LoggerInstance { get; set; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnLateUpdate() { }
    }
    [AttributeUsage(AttributeTargets.Assembly)]
    public partial class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author) { SystemType = type; Name = name; Version = version; Author = author; }
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }
    [AttributeUsage(AttributeTargets.Assembly)]
    public partial class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer, string name) { Developer = developer; Name = name; }
        public string Developer { get; }
        public string Name { get; }
    }
    public partial class MelonLogger
    {
        public partial class Instance
        {
            public void Error(string txt) { throw new System.NotImplementedException(); }
            public void Msg(string txt) { throw new System.NotImplementedException(); }
            public void Warning(string txt) { throw new System.NotImplementedException(); }
        }
    }
    public abstract partial class MelonMod : MelonTypeBase<MelonMod>
    {
    }
    public partial class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null) { throw new System.NotImplementedException(); }
    }
    public partial class MelonPreferences_Category
    {
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null, bool is_hidden = false, bool dont_save_default = false) { throw new System.NotImplementedException(); }
        public List<MelonPreferences_Entry> Entries { get; set; }
        public void SaveToFile(bool printmsg = true) { throw new System.NotImplementedException(); }
    }
    public abstract partial class MelonPreferences_Entry
    {
        public abstract void ResetToDefault();
    }
    public partial class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public override void ResetToDefault() { }
        public T Value { get; set; }
    }
    public abstract partial class MelonTypeBase<T> : MelonBase
    {
        public static IReadOnlyList<T> RegisteredMelons { get; set; }
    }
}
