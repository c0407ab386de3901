// Stand-in for Unity objects: Object, GameObject, Component, Transform hierarchy, Time, Animator.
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
    public partial class Animator : Behaviour
    {
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { throw new System.NotImplementedException(); }
        public bool isHuman { get; set; }
    }
    public partial class Behaviour : Component
    {
        public bool enabled { get; set; }
        public bool isActiveAndEnabled { get; set; }
    }
    public partial class Component : Object
    {
        public GameObject gameObject { get; set; }
        public T GetComponent<T>() { throw new System.NotImplementedException(); }
        public T GetComponentInChildren<T>() { throw new System.NotImplementedException(); }
        public T GetComponentInParent<T>() { throw new System.NotImplementedException(); }
        public T[] GetComponentsInChildren<T>() { throw new System.NotImplementedException(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { throw new System.NotImplementedException(); }
        public Transform transform { get; set; }
    }
    public partial class GameObject : Object
    {
        public GameObject(string name) { }
        public bool activeInHierarchy { get; set; }
        public T AddComponent<T>() { throw new System.NotImplementedException(); }
        public T GetComponent<T>() { throw new System.NotImplementedException(); }
        public T GetComponentInParent<T>() { throw new System.NotImplementedException(); }
        public int layer { get; set; }
        public void SetActive(bool value) { throw new System.NotImplementedException(); }
        public Transform transform { get; set; }
    }
    public enum HideFlags
    {
        DontUnloadUnusedAsset = 32,
    }
    public enum HumanBodyBones
    {
        Chest = 8,
        Hips = 0,
        LeftLowerLeg = 3,
        LeftUpperLeg = 1,
        RightLowerLeg = 4,
        RightUpperLeg = 2,
        Spine = 7,
        UpperChest = 54,
    }
    public partial class MonoBehaviour : Behaviour
    {
    }
    public partial class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public static void Destroy(Object obj) { throw new System.NotImplementedException(); }
        public static T[] FindObjectsOfType<T>() { throw new System.NotImplementedException(); }
        public int GetInstanceID() { throw new System.NotImplementedException(); }
        public HideFlags hideFlags { get; set; }
        public string name { get; set; }
        public static bool operator ==(Object x, Object y) { throw new System.NotImplementedException(); }
        public static implicit operator bool(Object exists) { throw new System.NotImplementedException(); }
        public static bool operator !=(Object x, Object y) { throw new System.NotImplementedException(); }
    }
    public partial class Resources
    {
        public static Il2CppReferenceArray<T> FindObjectsOfTypeAll<T>() { throw new System.NotImplementedException(); }
    }
    public partial class Time
    {
        public static float deltaTime { get; set; }
        public static float fixedDeltaTime { get; set; }
        public static float fixedTime { get; set; }
        public static int frameCount { get; set; }
        public static bool inFixedTimeStep { get; set; }
        public static float realtimeSinceStartup { get; set; }
        public static float time { get; set; }
        public static float unscaledDeltaTime { get; set; }
        public static float unscaledTime { get; set; }
    }
    public partial class Transform : Component
    {
        public int childCount { get; set; }
        public Vector3 forward { get; set; }
        public Transform GetChild(int index) { throw new System.NotImplementedException(); }
        public Vector3 InverseTransformDirection(Vector3 d) { throw new System.NotImplementedException(); }
        public Vector3 InverseTransformPoint(Vector3 p) { throw new System.NotImplementedException(); }
        public bool IsChildOf(Transform parent) { throw new System.NotImplementedException(); }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; }
        public Vector3 localScale { get; set; }
        public Transform parent { get; set; }
        public Vector3 position { get; set; }
        public Vector3 right { get; set; }
        public Transform root { get; set; }
        public Quaternion rotation { get; set; }
        public void SetParent(Transform p, bool worldPositionStays) { throw new System.NotImplementedException(); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { throw new System.NotImplementedException(); }
        public Vector3 TransformPoint(Vector3 p) { throw new System.NotImplementedException(); }
        public Vector3 up { get; set; }
    }
}
