// Stand-in for LabFusion.Network (LabFusion multiplayer API the mod calls).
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

namespace LabFusion.Network
{
    public partial class MessageRelay
    {
        public static void RelayModule<TMessage, TData>(TData data, MessageRoute route) { throw new System.NotImplementedException(); }
    }
    public partial struct MessageRoute
    {
        public MessageRoute(RelayType type, NetworkChannel channel) { }
    }
    public enum NetworkChannel
    {
        Reliable = 0,
        Unreliable = 1,
    }
    public partial class NetworkInfo
    {
        public static bool HasServer { get; set; }
    }
    public partial struct ReceivedMessage
    {
        public T ReadData<T>() { throw new System.NotImplementedException(); }
        public byte? Sender { get; set; }
    }
    public enum RelayType
    {
        ToOtherClients = 3,
        ToOthers = 5,
    }
}
