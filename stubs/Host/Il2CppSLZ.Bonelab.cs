// Stand-in for Il2CppSLZ.Bonelab (host library API the mod calls).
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

namespace Il2CppSLZ.Bonelab
{
    public partial class LaserCursor : UnityEngine.MonoBehaviour
    {
        public BaseController activeController;
        public bool cursorHidden;
        public bool isOnPlane;
        public bool m_isActive;
        public bool m_IsActiveThisFrame;
    }
    public partial class PopUpMenuView : UnityEngine.MonoBehaviour
    {
        public MonoBehaviour avatarsPanelView;
        public bool isActive;
        public MonoBehaviour itemSlotsPanelView;
        public MonoBehaviour levelsPanelView;
        public bool m_IsActivated;
        public bool m_IsCursorShown;
        public MonoBehaviour preferencesPanelView;
        public MonoBehaviour spawnablesPanelView;
    }
    public partial class UIControllerInput : UnityEngine.MonoBehaviour
    {
        public bool m_IsMenuActive;
    }
    public partial class UIRig : UnityEngine.MonoBehaviour
    {
        public static UIRig Instance { get; set; }
        public UIControllerInput leftUIController;
        public PopUpMenuView popUpMenu;
        public UIControllerInput rightUIController;
    }
}
