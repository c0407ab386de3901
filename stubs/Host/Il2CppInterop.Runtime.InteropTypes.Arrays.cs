// Stand-in for Il2CppInterop.Runtime.InteropTypes.Arrays (host library API the mod calls).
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

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public partial class Il2CppArrayBase<T> : IEnumerable<T>
    {
        public IEnumerator<T> GetEnumerator() { throw new System.NotImplementedException(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public int Length { get; set; }
        public static implicit operator T[](Il2CppArrayBase<T> a) { throw new System.NotImplementedException(); }
        public virtual T this[int index] { get { throw new System.NotImplementedException(); } set { } }
    }
    public partial class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppReferenceArray(long size) { }
        public static implicit operator Il2CppReferenceArray<T>(T[] arr) { throw new System.NotImplementedException(); }
    }
    public partial class Il2CppStructArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppStructArray(long size) { }
        public Il2CppStructArray(T[] arr) { }
        public static implicit operator Il2CppStructArray<T>(T[] arr) { throw new System.NotImplementedException(); }
    }
}
