// Stand-in for Unity physics: colliders, rigidbodies, joints, queries and the step host/ runs.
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

namespace UnityEngine
{
    public partial class BoxCollider : Collider
    {
        public Vector3 size { get; set; }
    }
    public partial class Collider : Component
    {
        public Rigidbody attachedRigidbody { get; set; }
        public bool isTrigger { get; set; }
    }
    public partial class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion angularXMotion { get; set; }
        public ConfigurableJointMotion angularYMotion { get; set; }
        public ConfigurableJointMotion angularZMotion { get; set; }
        public ConfigurableJointMotion xMotion { get; set; }
        public ConfigurableJointMotion yMotion { get; set; }
        public ConfigurableJointMotion zMotion { get; set; }
    }
    public enum ConfigurableJointMotion
    {
        Locked = 0,
    }
    public enum ForceMode
    {
        Impulse = 1,
        VelocityChange = 2,
    }
    public partial class Joint : Component
    {
        public Vector3 anchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public Rigidbody connectedBody { get; set; }
        public bool enableCollision { get; set; }
    }
    public partial class Physics
    {
        public static Vector3 gravity { get; set; }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q) { throw new System.NotImplementedException(); }
        public static Il2CppReferenceArray<Collider> OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) { throw new System.NotImplementedException(); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) { throw new System.NotImplementedException(); }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, Il2CppStructArray<RaycastHit> results, float maxDistance, int layerMask, QueryTriggerInteraction q) { throw new System.NotImplementedException(); }
    }
    public enum QueryTriggerInteraction
    {
        Ignore = 1,
    }
    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 point { get; set; }
    }
    public partial class Rigidbody : Component
    {
        public void AddForce(Vector3 force, ForceMode mode) { throw new System.NotImplementedException(); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { throw new System.NotImplementedException(); }
        public Vector3 GetPointVelocity(Vector3 worldPoint) { throw new System.NotImplementedException(); }
        public bool isKinematic { get; set; }
        public float mass { get; set; }
        public void MovePosition(Vector3 position) { throw new System.NotImplementedException(); }
        public void MoveRotation(Quaternion rot) { throw new System.NotImplementedException(); }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public bool useGravity { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 worldCenterOfMass { get; set; }
    }
    public partial class SpringJoint : Joint
    {
    }
}
