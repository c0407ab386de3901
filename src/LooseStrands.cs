using System;
using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger;

/// <summary>Short loose strands hanging off a web line, built as one polyline that follows the line and loops out to each strand.</summary>
public static class LooseStrands
{
    public const int PointsOut = 4, MaxStrands = 20;

    /// <summary>
    /// Between 4 and MaxStrands strands, about 2.5 per unit of length. A 2-long line gives round(5)
    /// + 2 = 7, and anything under about 0.8 gives 4.
    /// </summary>
    public static int Count(float lineLength) => Mathf.Clamp(Mathf.RoundToInt(lineLength * 2.5f) + 2, 4, MaxStrands);

    public static void Build(List<Vector3> line, float time, int seed, float size, List<Vector3> into)
    {
        into.Clear();
        if (line.Count < 2) return;
        float total = 0; for (int i = 1; i < line.Count; i++) total += Vector3.Distance(line[i-1], line[i]);
        if (total < 0.05f) return;

        int n = Count(total);
        // A fresh generator from the same seed on every call keeps the strand layout fixed from
        // frame to frame, so only time animates it.
        var rng = new System.Random(seed);
        float prevDist = 0;
        for (int k = 0; k < n; k++)
        {
            //Spread along the line with some jitter, then warped along its length.
            float frac = (k + 0.2f + 0.6f * (float)rng.NextDouble()) / n;
            // Keeps 0 and 1 fixed and stays increasing, so attach points still come in order along
            // the line. 0.5 becomes 0.5875, which pushes strands toward the far end.
            frac = 1f - (1f - frac) * (1f - frac * 0.35f);
            float dist = frac * total;
            var attach = At(line, dist, out var tan);
            // Near-vertical tangents use Vector3.right as the reference so the cross product does
            // not go to zero.
            var side = Vector3.Cross(tan, Mathf.Abs(tan.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            var up = Vector3.Cross(tan, side);
            float rot = (float)rng.NextDouble() * 6.283f;
            float len = size * (0.5f + (float)rng.NextDouble());
            float ph = 1.6f + (float)rng.NextDouble() * 1.8f;
            float heading = rot * 3f + Mathf.Sin(time * ph + rot) * 0.9f + time * 0.4f * (k % 2 == 0 ? 1f : -1f);
            var dirA = side * Mathf.Cos(heading) + up * Mathf.Sin(heading);
            var dirB = Vector3.Cross(tan, dirA);
            var drift = tan * (((float)rng.NextDouble() - 0.5f) * 0.8f);

            //Follow the line from the previous attach point up to this one, then go out along the strand.
            float pointDist = 0; for (int i = 1; i < line.Count - 1; i++) { pointDist += Vector3.Distance(line[i-1], line[i]); if (pointDist > prevDist && pointDist < dist) into.Add(line[i]); }
            prevDist = dist;
            into.Add(attach);
            // Index of the first outward point. The return trip below copies these points back in
            // reverse, leaving out the tip.
            int firstOut = into.Count;
            for (int i = 1; i <= PointsOut; i++)
            {
                float fr = (float)i / PointsOut;
                var pt = attach + (dirA + drift) * (len * fr)
                       + dirB * (Mathf.Sin(time * ph * 2.3f + rot + i * 1.4f) * len * 0.35f * fr)
                       + Vector3.down * (len * 0.45f * fr * fr);
                into.Add(pt);
            }
            //Back along the same strand to the attach point, so the line can carry on.
            for (int i = PointsOut - 1; i >= 1; i--) into.Add(into[firstOut + i - 1]);
            into.Add(attach);
        }
    }

    static Vector3 At(List<Vector3> line, float along, out Vector3 tan)
    {
        for (int i = 1; i < line.Count; i++)
        {
            var p = line[i-1]; var q = line[i];
            float len = Vector3.Distance(p, q);
            if (along <= len || i == line.Count - 1)
            {
                tan = len > 1e-5f ? (q - p) / len : Vector3.forward;
                return len > 1e-5f ? p + (q - p) * Mathf.Clamp01(along / len) : p;
            }
            along -= len;
        }
        tan = Vector3.forward;
        return line[line.Count - 1];
    }
}
