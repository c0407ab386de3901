// Stand-in for LabFusion.SDK.Modules (LabFusion multiplayer API the mod calls).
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
using LabFusion.Entities;
using LabFusion.Player;
using LabFusion.Network;
using LabFusion.Network.Serialization;

namespace LabFusion.SDK.Modules
{
    public abstract partial class ModuleMessageHandler
    {
        protected virtual void OnHandleMessage(ReceivedMessage received) { }
    }
    public partial class ModuleMessageManager
    {
        public static void RegisterHandler<T>() { throw new System.NotImplementedException(); }
    }
}
