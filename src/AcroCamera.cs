using System.Collections.Generic;
using System.Text;
using BoneLib;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// Turning the view with the body.
///
/// The rig part holding the headset is reattached under a pivot beneath the headset's parent,
/// and that pivot is turned about the eye by part of the body's lean. It's put back the way it
/// was when the lean fades out, this is cleared, or the rig changes.
/// </summary>
public static class AcroCamera
{
    static Transform _root;
    static Transform _pivot;
    static readonly List<Transform> _moved = new();
    static Quaternion _cur = Quaternion.identity;
    static bool _failed;

    /// <summary>The largest lean, in degrees, the view is turned by.</summary>
    const float MaxView = 28f;

    public static void LateUpdate(float dt)
    {
        if (_failed) return;

        float follow = Prefs.BodyRotation.Value ? Mathf.Clamp01(Prefs.CameraFollow.Value) : 0f;
        var raw = BodyTilt.LocalRotation;

        float total = Quaternion.Angle(Quaternion.identity, raw);
        // A larger lean is scaled down to 28° along the same axis. For example, 56° becomes half
        // of itself.
        if (total > MaxView) raw = Quaternion.Slerp(Quaternion.identity, raw, MaxView / total);

        // Only the part of the lean the view is set to follow.
        var target = Quaternion.Slerp(Quaternion.identity, raw, follow);

        // Eased in and out with a 0.25 s time constant, independent of frame rate.
        _cur = Quaternion.Slerp(_cur, target, 1f - Mathf.Exp(-dt * 4f));

        // Once the view has nearly settled back, the pivot is taken out, leaving the rig as it
        // was.
        if (Quaternion.Angle(Quaternion.identity, _cur) <= 0.3f)
        {
            _cur = Quaternion.identity;
            if (_pivot != null) Restore();
            return;
        }

        if (!Ensure()) return;

        // Rotated about wherever you're actually looking from, not about the rig's own origin.
        var rot = _root.rotation;
        // The world-space turn written in the root's own frame, since the pivot is set locally
        // under it.
        var local = Quaternion.Inverse(rot) * _cur * rot;

        var headset = Headset();
        var eye = headset != null ? _pivot.InverseTransformPoint(headset.position) : Vector3.zero;

        // Set every frame rather than once.
        _pivot.localRotation = local;
        // Offsets the pivot so the eye point lands back on itself after turning. Without a
        // headset, the turn is about the pivot's origin.
        _pivot.localPosition = eye - local * eye;
    }

    static Transform Headset()
    {
        var rm = Player.RigManager;
        var rig = rm != null && rm.controllerRig != null ? rm.controllerRig.TryCast<OpenControllerRig>() : null;
        return rig != null ? rig.headset : null;
    }

    static bool Ensure()
    {
        var rm = Player.RigManager;
        var rig = rm != null && rm.controllerRig != null ? rm.controllerRig.TryCast<OpenControllerRig>() : null;
        var headset = rig != null ? rig.headset : null;
        var root = headset != null ? headset.parent : null;
        if (root == null) return false;

        // The same root keeps the pivot already in place; once moved, the headset's parent is the pivot itself.
        if (_pivot != null && (_root == root || root == _pivot)) return true;
        if (_pivot != null) Restore();   // a different rig, e.g. a new character

        _root = root;

        _pivot = new GameObject("WebSlinger Acrobatics View").transform;
        _pivot.SetParent(root, false);
        _pivot.localPosition = Vector3.zero;
        _pivot.localRotation = Quaternion.identity;
        _pivot.localScale = Vector3.one;

        _moved.Clear();
        var log = new StringBuilder();

        // The ancestor of the headset that sits directly under the root.
        var top = rig.headset;
        while (top != null && top.parent != null && top.parent != root) top = top.parent;

        if (top != null && top.parent == root)
        {
            _moved.Add(top);
            log.Append(top.name);
        }

        // Local poses are kept. The pivot starts at identity under the root, so nothing moves on
        // reparenting.
        foreach (var t in _moved) t.SetParent(_pivot, false);

        // Worth knowing from the log whether the camera ended up under the pivot at all.
        bool headUnder = headset != null && headset.IsChildOf(_pivot);
        var cam = Camera.main;
        bool camUnder = cam != null && cam.transform.IsChildOf(_pivot);
        Core.Log.Msg($"Acrobatics view: turning {_moved.Count} rig parts ({log}); " +
                     $"headset under it: {headUnder}, camera under it: {camUnder}");

        // From here on nothing is tried again until Clear resets _failed.
        if (!headUnder && !camUnder)
        {
            Core.Log.Warning("Acrobatics view: the camera isn't under the VR root here, so only the body turns.");
            Restore();
            _failed = true;
            return false;
        }

        return true;
    }

    static void Restore()
    {
        if (_pivot != null)
        {
            _pivot.localRotation = Quaternion.identity;
            _pivot.localPosition = Vector3.zero;

            // If the rig was swapped out from under us, the recorded parent is gone.
            if (_root != null)
            {
                foreach (var t in _moved)
                    if (t != null && t.parent == _pivot) t.SetParent(_root, false);
            }
            Object.Destroy(_pivot.gameObject);
        }

        _pivot = null;
        _root = null;
        _moved.Clear();
    }

    public static void Clear()
    {
        try { Restore(); }
        catch { _pivot = null; _root = null; _moved.Clear(); }
        _cur = Quaternion.identity;
        _failed = false;
    }
}
