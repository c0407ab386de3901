using System;
using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// The swing line as geometry that wraps around colliders. <see cref="Points"/>[0] is the fixed anchor; the last point is the
/// pivot the hand swings from, wherever the line currently wraps a collider.
/// </summary>
public sealed class WebRope
{
    /// <summary>
    /// Wrap points sit this far off the hit along its normal, so the line bends just clear of the
    /// surface.
    /// </summary>
    public const float WrapOffset = 0.05f;

    //Most wraps the rope will hold.
    public const int MaxWraps = 12;
    public const float MinWrapSpacing = 0.25f;

    // Wrap points in order from the anchor. [0] is the fixed end, [last] is what the hand pulls against.
    public readonly List<Vector3> Points = new();
    // Which way to step around each point, fixed when it was added; zero for the fixed anchor.
    readonly List<Vector3> _side = new();
    public float Length;

    public Vector3 Anchor => Points[0];
    public Vector3 Pivot => Points[^1];
    public int Wraps => Points.Count - 1;

    public float WrappedLength
    {
        get
        {
            float l = 0;
            for (int i = 1; i < Points.Count; i++) l += Vector3.Distance(Points[i-1], Points[i]);
            return l;
        }
    }

    //Floored a little above zero so the free part of the line never collapses.
    public float FreeLength => Mathf.Max(Length - WrappedLength, 0.3f);

    public void Reset(Vector3 anchor, float length)
    {
        Points.Clear();
        _side.Clear();
        Points.Add(anchor);
        _side.Add(Vector3.zero);
        Length = length;
    }

    /// <summary>
    /// Copies only the sides. Points must be kept the same length, since the unwrap test reads
    /// _side at the index of the last point.
    /// </summary>
    public void CopySidesFrom(WebRope o)
    {
        _side.Clear();
        _side.AddRange(o._side);
    }

    public void MoveAnchor(Vector3 anchor) => Points[0] = anchor;

    /// <summary>
    /// Unwraps first, then wraps around blockers. `cast` answers "is this segment blocked"; <paramref name="prevHand"/> is this
    /// step's start, used to find where the hand crossed onto a blocker.
    /// </summary>
    public bool UpdateWraps(Vector3 prevHand, Vector3 hand, LineCast cast)
    {
        bool changed = false;

        //Unwrap: drop the last point while the hand has swung back past it on its stored side and the line from the point
        //before it to the hand is clear.
        while (Points.Count > 1)
        {
            int last = Points.Count - 1;
            var a = Points[last - 1]; var v = Points[last];
            // The stored side is the bend direction at the time the point was added. A
            // non-positive dot means the hand has swung back through the line. The anchor is never
            // removed.
            if (Vector3.Dot(Vector3.Cross(v - a, hand - v), _side[last]) > 0
                || cast(a, hand, out _, out _)) break;
            Points.RemoveAt(last);
            _side.RemoveAt(last);
            changed = true;
        }

        //Wrap around blockers between the pivot and the hand, up to three per call.
        for (int g = 0; g < 3 && Points.Count <= MaxWraps; g++)
        {
            Vector3 p = Pivot;
            if (!cast(p, hand, out var hp, out var hn)) break;

            //If the line to the previous hand was clear, bisect the move to find where the line first hits the blocker.
            Vector3 clH = hp, clN = hn;
            Vector3 pv = prevHand, curH = hand;
            if (!cast(p, prevHand, out _, out _))
            {
                // Twelve halvings narrow the crossing down to 1/4096 of the hand's move this step.
                for (int it = 0; it < 12; it++)
                {
                    Vector3 m = (pv + curH) * 0.5f;
                    if (cast(p, m, out var th, out var tn)) { curH = m; clH = th; clN = tn; }
                    else pv = m;
                }
            }
            else pv = prevHand;   //already blocked at the previous hand: no bisection

            //A second surface close to the hit from the other direction means a corner: push the wrap out along both normals.
            var normal = clN;
            if (cast(curH, p, out var ih, out var inn))
            {
                var gap = ih - clH;
                // Both normals are unit length, so at a right-angle corner their sum is about 1.41
                // long and the wrap sits about 0.07 off. Only hits within 1 of each other count as
                // a corner.
                if (gap.sqrMagnitude < 1f && 0.9f > Vector3.Dot(inn, clN)) normal += inn;
            }

            var tuck = clH + normal * WrapOffset;

            //Never wrap on a point too close to the pivot.
            var fromPivot = tuck - p;
            if (fromPivot.sqrMagnitude < MinWrapSpacing * MinWrapSpacing) break;

            //Nor on one too close to the hand.
            var toHand = hand - tuck;
            if (toHand.sqrMagnitude < MinWrapSpacing * MinWrapSpacing) break;

            Vector3 side = Vector3.Cross(tuck - p, hand - pv);
            if (side.sqrMagnitude < 1e-8f) side = Vector3.Cross(tuck - p, hand - tuck);
            if (side.sqrMagnitude < 1e-8f) break;
            // Oriented so the unwrap test holds right after the wrap, which keeps a new point from
            // being dropped on the next call.
            if (Vector3.Dot(Vector3.Cross(tuck - p, hand - tuck), side) < 0) side = -side;

            Points.Add(tuck);
            _side.Add(side.normalized);
            changed = true;
        }
        return changed;
    }

    /// <summary>The wrapped path from the anchor to the hand.</summary>
    public void GetPath(List<Vector3> into, Vector3 hand)
    {
        into.Clear();
        into.AddRange(Points);
        into.Add(hand);
    }
}
