// Stand-in for Unity objects: Object, GameObject, Component, Transform hierarchy, Time, Animator.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        // host/ fills this with the avatar's bones.
        public Dictionary<HumanBodyBones, Transform> Bones = new();
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => Bones.TryGetValue(humanBoneId, out var t) ? t : null;
        /// <summary>
        /// True as soon as any bone has been mapped, unlike Unity, where it depends on whether the
        /// assigned avatar is humanoid.
        /// </summary>
        public bool isHuman => Bones.Count > 0;
    }
    public partial class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }
    public partial class Component : Object
    {
        public GameObject gameObject { get; set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name; set { if (gameObject != null) gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }
    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new();
        bool _active = true;
        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }
        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag: no OnEnable or OnDisable runs on the components, unlike Unity's
        /// SetActive.
        /// </summary>
        public void SetActive(bool value) => _active = value;
        public T AddComponent<T>()
        {
            // Creates the component with its parameterless constructor and runs no Awake or
            // OnEnable, unlike Unity, which calls them when a component is added to an active
            // object.
            var c = (Component)Activator.CreateInstance(typeof(T));
            c.gameObject = this;
            components.Add(c);
            return (T)(object)c;
        }
        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.components.OfType<T>());
            foreach (var ch in t.children.ToArray()) Collect(ch, inactive, list);
        }
        internal void DestroyTree()
        {
            foreach (var ch in transform.children.ToArray()) Destroy(ch.gameObject);
            foreach (var c in components.ToArray()) c.MarkDestroyed();
            components.Clear();
            transform.DetachFromParent();
        }
    }
    public enum HideFlags
    {
        DontUnloadUnusedAsset = 32,
    }
    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        Spine = 7,
        Chest = 8,
        UpperChest = 54,
    }
    public partial class MonoBehaviour : Behaviour
    {
    }
    public partial class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        // Every live object, in creation order.
        static readonly List<Object> _live = new();
        static int _nextId;
        readonly int _id = System.Threading.Interlocked.Increment(ref _nextId);
        string _name = "";
        internal bool destroyed;
        public Object() { lock (_live) _live.Add(this); }
        public static IReadOnlyList<Object> LiveObjects { get { lock (_live) return _live.ToArray(); } }
        /// <summary>
        /// Takes effect at once, unlike Unity, which destroys at the end of the current frame; a
        /// Transform is silently ignored here, where Unity refuses it with an error.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) { go.MarkDestroyed(); go.DestroyTree(); }
            else if (obj is Transform) return; // a Transform goes with its GameObject only
            else { obj.MarkDestroyed(); if (obj is Component c && c.gameObject != null) c.gameObject.components.Remove(c); }
        }
        internal void MarkDestroyed() { destroyed = true; lock (_live) _live.Remove(this); }
        public static T[] FindObjectsOfType<T>() =>
            LiveObjects.Where(o => o is T && (o is not Component c || (c.gameObject != null && c.gameObject.activeInHierarchy))).Cast<T>().ToArray();
        public int GetInstanceID() => _id;
        public HideFlags hideFlags { get; set; }
        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => name;
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object x, Object y) => IsNull(x) || IsNull(y) ? IsNull(x) && IsNull(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);
    }
    public partial class Resources
    {
        public static Il2CppReferenceArray<T> FindObjectsOfTypeAll<T>() => Object.LiveObjects.OfType<T>().ToArray();
    }
    public partial class Time
    {
        /// <summary>
        /// These values never advance on their own and all of them can be set, unlike Unity, where
        /// the engine advances them each frame and only fixedDeltaTime among them is settable;
        /// Unity's fixedDeltaTime also defaults to 0.02 s rather than 1/90 s.
        /// </summary>
        public static float deltaTime { get; set; } = 1f / 90f;
        public static float fixedDeltaTime { get; set; } = 1f / 90f;
        public static float fixedTime { get; set; }
        public static int frameCount { get; set; }
        public static bool inFixedTimeStep { get; set; }
        public static float realtimeSinceStartup { get; set; }
        public static float time { get; set; }
        public static float unscaledDeltaTime { get; set; } = 1f / 90f;
        public static float unscaledTime { get; set; }
    }
    public partial class Transform : Component
    {
        internal readonly List<Transform> children = new();
        Transform _parent;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent) if (t == parent) return true;
            return false;
        }
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 TransformPoint(Vector3 p)
        {
            var q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? q : _parent.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            var q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            for (var t = p; t != null; t = t._parent) if (t == this) return; // no cycles
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            DetachFromParent();
            _parent = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos; rotation = rot;
            var ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        internal void DetachFromParent() { _parent?.children.Remove(this); _parent = null; }
    }
}
