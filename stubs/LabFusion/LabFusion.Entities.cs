// Stand-in for LabFusion.Entities (LabFusion multiplayer API the mod calls).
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

namespace LabFusion.Entities
{
    public partial class EntityIDManager
    {
        public EntityRegistry RegisteredEntities { get; set; }
    }
    public partial class EntityRegistry
    {
        public Dictionary<ushort, NetworkEntity> IDEntityLookup { get; set; }
    }
    public partial class FusionComponentCache<TSource, TComponent>
    {
        public bool TryGet(TSource source, ref TComponent component) { throw new System.NotImplementedException(); }
    }
    public partial interface IMarrowEntityExtender
    {
        public static FusionComponentCache<MarrowEntity, NetworkEntity> Cache;
        MarrowEntity MarrowEntity { get; }
    }
    public partial class NetworkEntity
    {
        public T GetExtender<T>() { throw new System.NotImplementedException(); }
        public ushort ID { get; set; }
        public bool IsOwner { get; set; }
        public bool IsOwnerLocked { get; set; }
        public bool IsRegistered { get; set; }
    }
    public partial class NetworkEntityManager
    {
        public static EntityIDManager IDManager { get; set; }
        public static void TakeOwnership(NetworkEntity entity) { throw new System.NotImplementedException(); }
    }
    public partial class NetworkPlayer
    {
        public bool HasRig { get; set; }
        public PlayerID PlayerID { get; set; }
        public static IReadOnlyList<NetworkPlayer> Players { get; set; }
        public RigRefs RigRefs { get; set; }
    }
    public partial class NetworkPlayerManager
    {
        public static bool TryGetPlayer(byte smallId, out NetworkPlayer player) { throw new System.NotImplementedException(); }
        public static bool TryGetPlayer(RigManager rigManager, out NetworkPlayer player) { throw new System.NotImplementedException(); }
    }
    public partial class RigRefs
    {
        public RigManager RigManager { get; set; }
    }
}
