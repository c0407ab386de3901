// Stand-in for LabFusion.Player (LabFusion multiplayer API the mod calls).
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

namespace LabFusion.Player
{
    public partial class LocalPlayer
    {
        public static PlayerMetadata Metadata { get; set; }
    }
    public partial class NetworkMetadata
    {
        public bool TryGetMetadata(string key, ref string value) { throw new System.NotImplementedException(); }
        public bool TrySetMetadata(string key, string value) { throw new System.NotImplementedException(); }
    }
    public partial class PlayerID
    {
        public bool IsMe { get; set; }
        public PlayerMetadata Metadata { get; set; }
        public byte SmallID { get; set; }
    }
    public partial class PlayerIDManager
    {
        public static PlayerID GetPlayerID(byte smallId) { throw new System.NotImplementedException(); }
        public static byte LocalSmallID { get; set; }
    }
    public partial class PlayerMetadata
    {
        public NetworkMetadata Metadata { get; set; }
    }
}
