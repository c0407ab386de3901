// Stand-in for Il2CppSLZ.Marrow (host library API the mod calls).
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

namespace Il2CppSLZ.Marrow
{
    public partial class ArtRig : UnityEngine.MonoBehaviour
    {
        public void ArtOutputLateUpdate(PhysicsRig inRig) { throw new System.NotImplementedException(); }
        public HandPoseAnimator LeftAnimatorHand;
        public HandPoseAnimator RightAnimatorHand;
    }
    public partial class BaseController : UnityEngine.MonoBehaviour
    {
        public bool _menuTap;
        public void Vibrate(float seconds, float amplitude) { throw new System.NotImplementedException(); }
        public bool GetAButton() { throw new System.NotImplementedException(); }
        public bool GetBButton() { throw new System.NotImplementedException(); }
        public float GetGripForce() { throw new System.NotImplementedException(); }
        public float GetMiddleCurlAxis() { throw new System.NotImplementedException(); }
        public float GetPinkyCurlAxis() { throw new System.NotImplementedException(); }
        public bool GetPrimaryInteractionButton() { throw new System.NotImplementedException(); }
        public float GetPrimaryInteractionButtonAxis() { throw new System.NotImplementedException(); }
        public float GetRingCurlAxis() { throw new System.NotImplementedException(); }
        public Vector2 GetThumbStickAxis() { throw new System.NotImplementedException(); }
        public bool GetTouchPad() { throw new System.NotImplementedException(); }
        public Vector2 GetTouchPadAxis() { throw new System.NotImplementedException(); }
        public bool GetTouchPadTouch() { throw new System.NotImplementedException(); }
        public XRControllerType Type { get; set; }
    }
    public partial class ControllerRig : UnityEngine.MonoBehaviour
    {
        public bool IsMenuTapDisabled { get; set; }
    }
    public partial class Hand : UnityEngine.MonoBehaviour
    {
        public MonoBehaviour AttachedReceiver { get; set; }
        public MonoBehaviour farHoveringReciever { get; set; }
        public bool HasAttachedObject() { throw new System.NotImplementedException(); }
        public MonoBehaviour HoveringReceiver { get; set; }
        public GameObject m_CurrentAttachedGO;
        public Rigidbody rb;
    }
    public partial class HandPoseAnimator : UnityEngine.MonoBehaviour
    {
        public void SetFingers(float thumb, float index, float middle, float ring, float pinky) { throw new System.NotImplementedException(); }
    }
    public partial class InventoryAmmoReceiver : UnityEngine.MonoBehaviour
    {
    }
    public partial class InventorySlotReceiver : UnityEngine.MonoBehaviour
    {
    }
    public partial class OpenControllerRig : ControllerRig
    {
        public Transform headset;
    }
    public partial class PhysicsRig : UnityEngine.MonoBehaviour
    {
        public ArtRig artOutput;
        public bool ballLocoEnabled;
        public float footballRadius;
        public Hand leftHand;
        public RigManager manager;
        public Rigidbody rbFeet;
        public Rigidbody rbKnee;
        public Hand rightHand;
        public bool shutdown;
        public PhysTorso torso;
    }
    public partial class PhysTorso : UnityEngine.MonoBehaviour
    {
        public Rigidbody rbChest;
        public Rigidbody rbHead;
        public Rigidbody rbPelvis;
        public Rigidbody rbSpine;
    }
    public partial class RigManager : UnityEngine.MonoBehaviour
    {
        public Avatar avatar;
        public ControllerRig controllerRig;
        public PhysicsRig physicsRig;
    }
}
