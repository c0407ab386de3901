// `print`: what the player and the level look like now, and the sounds, buzzes and messages since the last print.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Il2CppSLZ.Marrow;
using UnityEngine;
using WebSlinger;

namespace HostApp;

public static class Report
{
    /// <summary>
    /// Objects that existed at Baseline; Print leaves them out of the counts.
    /// </summary>
    static readonly HashSet<GameObject> _base = new();

    // The level's and rig's own objects are left out of the object counts.
    public static void Baseline()
    {
        foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>()) _base.Add(go);
    }

    public static string V(Vector3 v) => $"({v.x:0.00}, {v.y:0.00}, {v.z:0.00})";

    public static void Print()
    {
        var r = Program.Player;
        var sb = new StringBuilder();
        sb.AppendLine($"-- t={Time.time:0.00}");
        // The ray starts 0.25 m above the feet and reaches 0.45 m, so ground within 0.2 m below
        // the feet counts; the mask skips the rig's own layer 8 and triggers, the same test
        // Rig.Walk uses.
        bool grounded = Physics.Raycast(r.Feet + Vector3.up * 0.25f, Vector3.down, out _, 0.45f, ~(1 << Rig.Layer), QueryTriggerInteraction.Ignore);
        sb.AppendLine($"player pos {V(r.Feet)} vel {V(r.Pelvis.velocity)} grounded {grounded}");
        foreach (var (n, w, h) in new[] { ("left", Core.Left, r.LeftH), ("right", Core.Right, r.RightH) })
        {
            sb.Append($"hand {n} {w.State} at {V(h.transform.position)}");
            if (w.State == WebHand.Mode.Attached)
                sb.Append($" anchor {V(w.Rope.Anchor)} length {w.Rope.Length:0.00} wraps {w.Rope.Wraps}{(w.HeldByGrip ? " by-grip" : "")}");
            if (w.State == WebHand.Mode.Flying) sb.Append($" tip {V(w.Tip)}");
            sb.AppendLine();
            // Only attached ropes with wraps get this line, listing the rope's points after the
            // first.
            if (w.State == WebHand.Mode.Attached && w.Rope.Wraps > 0) sb.AppendLine($"wrap {n} {string.Join(" ", w.Rope.Points.Skip(1).Select(V))}");
        }
        // Ordinal sorting keeps the name order the same on every run, so outputs can be compared.
        var counts = new SortedDictionary<string, int>(StringComparer.Ordinal);
        foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>())
            if (go != null && !_base.Contains(go)) counts[go.name] = counts.GetValueOrDefault(go.name) + 1;
        sb.AppendLine("objects " + string.Join(", ", counts.Select(kv => $"{kv.Key} x{kv.Value}")));
        foreach (var lr in UnityEngine.Object.FindObjectsOfType<LineRenderer>())
            if (lr != null && lr.positionCount > 0)
                sb.AppendLine($"line {lr.gameObject.name} {lr.positionCount} {V(lr.GetPosition(0))} -> {V(lr.GetPosition(lr.positionCount - 1))}");
        Looks.Print(sb);
        // Render queue 4000 and above is Unity's Overlay range.
        foreach (var mr in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())   // shown over the view
            if (mr != null && mr.sharedMaterial != null && mr.sharedMaterial.renderQueue >= 4000)
                sb.AppendLine($"overlay {mr.gameObject.name} alpha {mr.sharedMaterial.color.a:0.00}");
        foreach (var j in UnityEngine.Object.FindObjectsOfType<Joint>())
        {
            if (j == null) continue;
            // Without a connected body, connectedAnchor is already a world point; with one, it is
            // local to that body.
            var to = j.connectedBody != null ? j.connectedBody.transform.TransformPoint(j.connectedAnchor) : j.connectedAnchor;
            sb.AppendLine($"joint {j.GetType().Name} on {j.gameObject.name} at {V(j.transform.TransformPoint(j.anchor))} to {V(to)}{(j.connectedBody != null ? " of " + j.connectedBody.gameObject.name : "")}");
        }
        sb.AppendLine($"prop pos {V(Level.Prop.position)} vel {V(Level.Prop.velocity)}");
        sb.AppendLine($"enemy pos {V(Level.Enemy.position)} vel {V(Level.Enemy.velocity)} health {Level.Brain.health:0.0}");
        var anim = r.Avatar.animator;
        var hips = anim.GetBoneTransform(HumanBodyBones.Hips);
        // Bend is the angle between the hips and the given bone; it is 0 while the bones are at
        // rest.
        float Bend(HumanBodyBones b) => Quaternion.Angle(hips.rotation, anim.GetBoneTransform(b).rotation);
        // view is the angle between the head's world and local rotations, so it is the controller
        // rig's own turn; eye is the headset's world position.
        sb.AppendLine($"body lean {Quaternion.Angle(r.Avatar.transform.rotation, hips.rotation):0.0} legs {Bend(HumanBodyBones.LeftUpperLeg):0.0} {Bend(HumanBodyBones.RightUpperLeg):0.0} view {Quaternion.Angle(r.Head.rotation, r.Head.localRotation):0.0} eye {V(r.Head.position)}");
        sb.AppendLine($"fingers left {Fingers(r.Art.LeftAnimatorHand)} right {Fingers(r.Art.RightAnimatorHand)}");
        if (Level.Menu.popUpMenu.m_IsActivated) sb.AppendLine("game menu open");
        // Sounds played and buzzes are cleared once printed, so each print shows only what
        // happened since the previous one; looping sounds are listed on every print.
        foreach (var s in AudioSource.Played) sb.AppendLine(s);
        foreach (var s in AudioSource.Loops()) sb.AppendLine(s);
        AudioSource.Played.Clear();
        foreach (var s in BaseController.Buzzes) sb.AppendLine(s);
        BaseController.Buzzes.Clear();
        if (Program.Fusion) FusionLink.Print(sb);
        Console.Write(sb.ToString());
    }

    static string Fingers(HandPoseAnimator a) => string.Join(" ", a.Fingers.Select(f => f.ToString("0.00")));
}
