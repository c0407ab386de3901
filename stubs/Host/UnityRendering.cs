// Stand-in for Unity rendering: line renderers, meshes, materials, shaders, textures, cameras (nothing is drawn).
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
    public partial class Camera : Behaviour
    {
        public void CopyFrom(Camera other) { throw new System.NotImplementedException(); }
        public float fieldOfView { get; set; }
        public static Camera main { get; set; }
        public float nearClipPlane { get; set; }
        public void Render() { throw new System.NotImplementedException(); }
        public StereoTargetEyeMask stereoTargetEye { get; set; }
        public RenderTexture targetTexture { get; set; }
    }
    public partial class ImageConversion
    {
        public static Il2CppStructArray<byte> EncodeToPNG(Texture2D tex) { throw new System.NotImplementedException(); }
    }
    public partial class LineRenderer : Renderer
    {
        public Color endColor { get; set; }
        public float endWidth { get; set; }
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public int positionCount { get; set; }
        public void SetPosition(int index, Vector3 position) { throw new System.NotImplementedException(); }
        public void SetPositions(Il2CppStructArray<Vector3> positions) { throw new System.NotImplementedException(); }
        public Color startColor { get; set; }
        public float startWidth { get; set; }
        public LineTextureMode textureMode { get; set; }
        public bool useWorldSpace { get; set; }
    }
    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1,
    }
    public partial class Material : Object
    {
        public Material(Shader shader) { }
        public Color color { get; set; }
        public void EnableKeyword(string keyword) { throw new System.NotImplementedException(); }
        public bool HasProperty(string name) { throw new System.NotImplementedException(); }
        public int renderQueue { get; set; }
        public void SetColor(string name, Color value) { throw new System.NotImplementedException(); }
        public void SetFloat(string name, float value) { throw new System.NotImplementedException(); }
        public void SetInt(string name, int value) { throw new System.NotImplementedException(); }
        public void SetOverrideTag(string tag, string val) { throw new System.NotImplementedException(); }
        public void SetTexture(string name, Texture value) { throw new System.NotImplementedException(); }
    }
    public partial class Mesh : Object
    {
        public Mesh() { }
        public Bounds bounds { get; set; }
        public void Clear() { throw new System.NotImplementedException(); }
        public Il2CppStructArray<Color> colors { get; set; }
        public IndexFormat indexFormat { get; set; }
        public void RecalculateBounds() { throw new System.NotImplementedException(); }
        public void RecalculateNormals() { throw new System.NotImplementedException(); }
        public void SetTriangles(Il2CppStructArray<int> triangles, int submesh) { throw new System.NotImplementedException(); }
        public int subMeshCount { get; set; }
        public Il2CppStructArray<int> triangles { get; set; }
        public Il2CppStructArray<Vector2> uv { get; set; }
        public Il2CppStructArray<Vector3> vertices { get; set; }
    }
    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
    public partial class MeshRenderer : Renderer
    {
    }
    public partial class Renderer : Component
    {
        public bool enabled { get; set; }
        public bool receiveShadows { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public Material sharedMaterial { get; set; }
        public Il2CppReferenceArray<Material> sharedMaterials { get; set; }
    }
    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; }
        public void Release() { throw new System.NotImplementedException(); }
    }
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }
    public partial class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { throw new System.NotImplementedException(); }
    }
    public partial class Shader : Object
    {
        public static Shader Find(string name) { throw new System.NotImplementedException(); }
    }
    public enum StereoTargetEyeMask
    {
        None = 0,
    }
    public partial class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
    }
    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { throw new System.NotImplementedException(); }
        public void Apply() { throw new System.NotImplementedException(); }
        public void ReadPixels(Rect source, int destX, int destY) { throw new System.NotImplementedException(); }
        public void SetPixels32(Il2CppStructArray<Color32> colors) { throw new System.NotImplementedException(); }
    }
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }
    public enum TextureWrapMode
    {
        Clamp = 1,
    }
}
