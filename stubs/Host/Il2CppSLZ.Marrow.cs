// Stand-in for Il2CppSLZ.Marrow (the game's player rig: RigManager, PhysicsRig, Hand, BaseController, ArtRig, HandPoseAnimator).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Il2CppSLZ.Marrow.Input;

namespace Il2CppSLZ.Marrow
{
    public partial class ArtRig : MonoBehaviour
    {
        public HandPoseAnimator LeftAnimatorHand;
        public HandPoseAnimator RightAnimatorHand;
        // The avatar bones with their rest pose, put back each frame as the game's animation does.
        public readonly List<(Transform bone, Vector3 pos, Quaternion rot)> Rest = new();

        // Puts the avatar on the physics rig: root under the pelvis on the ground, bones at rest.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ArtOutputLateUpdate(PhysicsRig inRig)
        {
            var av = inRig != null && inRig.manager != null ? inRig.manager.avatar : null;
            var pelvis = inRig != null && inRig.torso != null ? inRig.torso.rbPelvis : null;
            if (av == null || pelvis == null) return;
            var feet = inRig.rbFeet != null ? inRig.rbFeet.position.y - inRig.footballRadius : pelvis.position.y - 1f;
            av.transform.position = new Vector3(pelvis.position.x, feet, pelvis.position.z);
            av.transform.rotation = pelvis.rotation;
            foreach (var (b, p, r) in Rest)
                if (b != null) { b.localPosition = p; b.localRotation = r; }
        }
    }
    public partial class BaseController : MonoBehaviour
    {
        // Every Vibrate call, "buzz left 0.15s 1.00"; host/ prints and clears it.
        public static readonly List<string> Buzzes = new();
        public bool Left;
        // Input state written by host/'s script.
        public float Trigger, Grip, MiddleCurl, RingCurl, PinkyCurl;
        public bool A, B, TouchPadDown, TouchPadTouched;
        public Vector2 Stick, TouchPad;
        public bool _menuTap;
        /// <summary>
        /// Always reports a Quest controller unless set, whereas the game reports the controller
        /// actually connected.
        /// </summary>
        public XRControllerType Type { get; set; } = XRControllerType.Quest;

        public void Vibrate(float seconds, float amplitude)
            => Buzzes.Add($"buzz {(Left ? "left" : "right")} {seconds:0.00}s {amplitude:0.00}");
        public bool GetAButton() => A;
        public bool GetBButton() => B;
        public float GetGripForce() => Grip;
        public float GetMiddleCurlAxis() => MiddleCurl;
        public float GetPinkyCurlAxis() => PinkyCurl;
        public float GetRingCurlAxis() => RingCurl;
        // The digital trigger closes near the end of the pull.
        public bool GetPrimaryInteractionButton() => Trigger >= 0.8f;
        public float GetPrimaryInteractionButtonAxis() => Trigger;
        public Vector2 GetThumbStickAxis() => Stick;
        public bool GetTouchPad() => TouchPadDown;
        public Vector2 GetTouchPadAxis() => TouchPad;
        public bool GetTouchPadTouch() => TouchPadTouched;
    }
    public partial class ControllerRig : MonoBehaviour
    {
        public bool IsMenuTapDisabled { get; set; }
    }
    public partial class OpenControllerRig : ControllerRig
    {
        public Transform headset;
        public BaseController leftController, rightController;
    }
    public partial class Hand : MonoBehaviour
    {
        public Rigidbody rb;
        public BaseController Controller;
        public GameObject m_CurrentAttachedGO;
        public MonoBehaviour AttachedReceiver { get; set; }
        public MonoBehaviour HoveringReceiver { get; set; }
        public MonoBehaviour farHoveringReciever { get; set; }
        public bool HasAttachedObject() => m_CurrentAttachedGO != null || AttachedReceiver != null;
    }
    public partial class HandPoseAnimator : MonoBehaviour
    {
        // The last finger values set (thumb, index, middle, ring, pinky), for host/ to print.
        public readonly float[] Fingers = new float[5];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFingers(float thumb, float index, float middle, float ring, float pinky)
        {
            Fingers[0] = thumb; Fingers[1] = index; Fingers[2] = middle; Fingers[3] = ring; Fingers[4] = pinky;
        }
    }
    public partial class InventoryAmmoReceiver : MonoBehaviour { }
    public partial class InventorySlotReceiver : MonoBehaviour { }
    public partial class PhysicsRig : MonoBehaviour
    {
        public RigManager manager;
        public PhysTorso torso;
        public Rigidbody rbFeet, rbKnee;
        public Hand leftHand, rightHand;
        public ArtRig artOutput;
        public bool shutdown;
        public bool ballLocoEnabled = true;
        public float footballRadius;
    }
    public partial class PhysTorso : MonoBehaviour
    {
        public Rigidbody rbPelvis, rbSpine, rbChest, rbHead;
    }
    public partial class RigManager : MonoBehaviour
    {
        public PhysicsRig physicsRig;
        public ControllerRig controllerRig;
        public Il2CppSLZ.VRMK.Avatar avatar;
    }
}
