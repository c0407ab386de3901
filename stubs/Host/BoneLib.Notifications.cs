// Stand-in for BoneLib.Notifications (host library API the mod calls).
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

namespace BoneLib.Notifications
{
    public partial class Notification
    {
        public Notification() { }
        public NotificationText Message { get; set; }
        public float PopupLength { get; set; }
        public bool ShowTitleOnPopup { get; set; }
        public NotificationText Title { get; set; }
        public NotificationType Type { get; set; }
    }
    public partial class NotificationText
    {
        public static implicit operator NotificationText(string text) { throw new System.NotImplementedException(); }
    }
    public enum NotificationType
    {
        Information = 0,
    }
    public partial class Notifier
    {
        public static void Send(Notification notification) { throw new System.NotImplementedException(); }
    }
}
