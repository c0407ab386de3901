// Stand-in for Unity value math (vectors, quaternions, colours, Mathf, Random).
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
    public partial struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { }
    }
    public partial struct Color
    {
        public Color(float r, float g, float b, float a) { }
        public Color(float r, float g, float b) { }
        public float a;
        public float b;
        public static Color black { get; set; }
        public static Color cyan { get; set; }
        public float g;
        public static Color gray { get; set; }
        public static Color green { get; set; }
        public static Color magenta { get; set; }
        public static Color operator +(Color a, Color b) { throw new System.NotImplementedException(); }
        public static Color operator *(Color a, float b) { throw new System.NotImplementedException(); }
        public float r;
        public static Color red { get; set; }
        public static Color white { get; set; }
        public static Color yellow { get; set; }
    }
    public partial struct Color32
    {
        public Color32(byte r, byte g, byte b, byte a) { }
    }
    public partial class Mathf
    {
        public static float Abs(float f) { throw new System.NotImplementedException(); }
        public static int CeilToInt(float f) { throw new System.NotImplementedException(); }
        public static float Clamp(float v, float min, float max) { throw new System.NotImplementedException(); }
        public static int Clamp(int v, int min, int max) { throw new System.NotImplementedException(); }
        public static float Clamp01(float v) { throw new System.NotImplementedException(); }
        public static float Cos(float f) { throw new System.NotImplementedException(); }
        public const float Deg2Rad = 0.017453292f;
        public static float Exp(float f) { throw new System.NotImplementedException(); }
        public static float Floor(float f) { throw new System.NotImplementedException(); }
        public static float InverseLerp(float a, float b, float v) { throw new System.NotImplementedException(); }
        public static float Lerp(float a, float b, float t) { throw new System.NotImplementedException(); }
        public static float Max(float a, float b) { throw new System.NotImplementedException(); }
        public static int Max(int a, int b) { throw new System.NotImplementedException(); }
        public static float Min(float a, float b) { throw new System.NotImplementedException(); }
        public static int Min(int a, int b) { throw new System.NotImplementedException(); }
        public static float MoveTowards(float current, float target, float maxDelta) { throw new System.NotImplementedException(); }
        public static float PerlinNoise(float x, float y) { throw new System.NotImplementedException(); }
        public const float PI = 3.1415927f;
        public static float Pow(float f, float p) { throw new System.NotImplementedException(); }
        public static int RoundToInt(float f) { throw new System.NotImplementedException(); }
        public static float Sin(float f) { throw new System.NotImplementedException(); }
        public static float SmoothStep(float from, float to, float t) { throw new System.NotImplementedException(); }
        public static float Sqrt(float f) { throw new System.NotImplementedException(); }
    }
    public partial struct Quaternion
    {
        public static bool operator !=(Quaternion a, Quaternion b) { throw new System.NotImplementedException(); }
        public static float Angle(Quaternion a, Quaternion b) { throw new System.NotImplementedException(); }
        public static Quaternion AngleAxis(float angle, Vector3 axis) { throw new System.NotImplementedException(); }
        public static Quaternion FromToRotation(Vector3 from, Vector3 to) { throw new System.NotImplementedException(); }
        public static Quaternion identity { get { throw new System.NotImplementedException(); } }
        public static Quaternion Inverse(Quaternion r) { throw new System.NotImplementedException(); }
        public static Quaternion LookRotation(Vector3 forward) { throw new System.NotImplementedException(); }
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) { throw new System.NotImplementedException(); }
        public static bool operator ==(Quaternion a, Quaternion b) { throw new System.NotImplementedException(); }
        public static Quaternion operator *(Quaternion a, Quaternion b) { throw new System.NotImplementedException(); }
        public static Vector3 operator *(Quaternion r, Vector3 p) { throw new System.NotImplementedException(); }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { throw new System.NotImplementedException(); }
    }
    public partial class Random
    {
        public static Vector3 onUnitSphere { get; set; }
        public static int Range(int min, int max) { throw new System.NotImplementedException(); }
        public static float Range(float min, float max) { throw new System.NotImplementedException(); }
        public static float value { get; set; }
    }
    public partial struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }
    public partial struct Vector2
    {
        public Vector2(float x, float y) { }
        public float sqrMagnitude { get { throw new System.NotImplementedException(); } }
        public float x;
        public float y;
        public static Vector2 zero { get { throw new System.NotImplementedException(); } }
    }
    public partial struct Vector3
    {
        public static bool operator !=(Vector3 a, Vector3 b) { throw new System.NotImplementedException(); }
        public Vector3(float x, float y, float z) { }
        public static float Angle(Vector3 from, Vector3 to) { throw new System.NotImplementedException(); }
        public static Vector3 back { get { throw new System.NotImplementedException(); } }
        public static Vector3 ClampMagnitude(Vector3 v, float maxLength) { throw new System.NotImplementedException(); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { throw new System.NotImplementedException(); }
        public static float Distance(Vector3 a, Vector3 b) { throw new System.NotImplementedException(); }
        public static float Dot(Vector3 a, Vector3 b) { throw new System.NotImplementedException(); }
        public static Vector3 down { get { throw new System.NotImplementedException(); } }
        public static Vector3 forward { get { throw new System.NotImplementedException(); } }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { throw new System.NotImplementedException(); }
        public float magnitude { get { throw new System.NotImplementedException(); } }
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) { throw new System.NotImplementedException(); }
        public void Normalize() { throw new System.NotImplementedException(); }
        public Vector3 normalized { get { throw new System.NotImplementedException(); } }
        public static Vector3 one { get { throw new System.NotImplementedException(); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { throw new System.NotImplementedException(); }
        public static Vector3 operator /(Vector3 a, float d) { throw new System.NotImplementedException(); }
        public static bool operator ==(Vector3 a, Vector3 b) { throw new System.NotImplementedException(); }
        public static Vector3 operator *(Vector3 a, float d) { throw new System.NotImplementedException(); }
        public static Vector3 operator *(float d, Vector3 a) { throw new System.NotImplementedException(); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { throw new System.NotImplementedException(); }
        public static Vector3 operator -(Vector3 a) { throw new System.NotImplementedException(); }
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 planeNormal) { throw new System.NotImplementedException(); }
        public static Vector3 right { get { throw new System.NotImplementedException(); } }
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t) { throw new System.NotImplementedException(); }
        public float sqrMagnitude { get { throw new System.NotImplementedException(); } }
        public static Vector3 up { get { throw new System.NotImplementedException(); } }
        public float x;
        public float y;
        public float z;
        public static Vector3 zero { get { throw new System.NotImplementedException(); } }
    }
}
