// Stand-in for LabFusion.Network.Serialization (LabFusion multiplayer API the mod calls).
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

namespace LabFusion.Network.Serialization
{
    public partial interface INetSerializable
    {
    }
    public partial interface INetSerializer
    {
        bool IsReader { get; }
        void SerializeValue(ref byte value);
        void SerializeValue(ref Quaternion value);
        void SerializeValue(ref Vector3 value);
        void SerializeValue(ref float value);
        void SerializeValue(ref ushort value);
    }
}
