using System;
using System.Collections.Generic;
using UnityEngine;
namespace WebSlinger;
/// <summary>
/// Mesh data of a 3D splat in the splat's local frame (surface at z = 0, -z away from it). Tubes
/// go into V/N/U/W/H with triangles T; the shadow strips into SV/SA with triangles ST, which
/// count from the first shadow vertex.
/// </summary>
public class WebSplat3D
{
    public readonly List<Vector3> V = new(), N = new(), SV = new();
    public readonly List<float> U = new(), W = new(), H = new(), SA = new();
    public readonly List<int> T = new(), ST = new();
    public float WadHeight;
    /// <summary>
    /// Height a tube gets when the caller gives none: clear of the surface, so unshaded.
    /// </summary>
    private const float FreeHeight = 0.05f;
    public void Clear()
    {
        V.Clear(); N.Clear(); SV.Clear();
        U.Clear(); W.Clear(); H.Clear(); SA.Clear();
        T.Clear(); ST.Clear();
    }
    /// <summary>
    /// Each ring has sides + 1 vertices, the last repeating the first with W = 1, so the texture
    /// wraps without a seam. U is the distance along the path.
    /// </summary>
    public void Tube(IList<Vector3> path, int count, Func<float, float> radius, int sides, List<Vector3> up, List<float> h)
    {
        count = Math.Min(count, path.Count);
        if (count < 2 || sides < 3)
        {
            return;
        }
        int b0 = V.Count;
        float dist = 0f;
        // Free tubes carry their side axis from ring to ring so they do not twist.
        Vector3 side = Vector3.zero;
        for (int i = 0; i < count; i++)
        {
            if (i > 0)
            {
                dist += Vector3.Distance(path[i - 1], path[i]);
            }
            Vector3 tan = path[Math.Min(i + 1, count - 1)] - path[Math.Max(i - 1, 0)];
            tan = tan.sqrMagnitude > 1E-12f ? tan.normalized : Vector3.forward;
            Vector3 refUp = (up != null && i < up.Count) ? up[i] : (side.sqrMagnitude > 0.5f ? Vector3.Cross(tan, side) : new Vector3(0f, 0f, -1f));
            Vector3 s = Vector3.Cross(refUp, tan);
            if (s.sqrMagnitude < 1E-08f)
            {
                s = Vector3.Cross(Vector3.up, tan);
                if (s.sqrMagnitude < 1E-08f) s = Vector3.Cross(Vector3.right, tan);
            }
            side = s.normalized;
            Vector3 n0 = Vector3.Cross(tan, side);
            float r = radius(i / (float)(count - 1));
            float hi = (h != null && i < h.Count) ? h[i] : FreeHeight;
            for (int k = 0; k <= sides; k++)
            {
                float a = k / (float)sides * (float)Math.PI * 2f;
                Vector3 d = n0 * MathF.Cos(a) + side * MathF.Sin(a);
                V.Add(path[i] + d * r);
                N.Add(d);
                U.Add(dist);
                W.Add(k / (float)sides);
                H.Add(hi);
            }
        }
        int ring = sides + 1;
        for (int i = 0; i < count - 1; i++)
        {
            for (int k = 0; k < sides; k++)
            {
                int a = b0 + i * ring + k, c = a + ring;
                T.Add(a); T.Add(c); T.Add(a + 1);
                T.Add(a + 1); T.Add(c); T.Add(c + 1);
            }
        }
    }
    /// <summary>
    /// Three vertices across the strip: dark in the middle, clear at both edges, fading to half
    /// toward the spoke's tip.
    /// </summary>
    public void ShadowStrip(List<Vector3> s, List<Vector3> nn, int count, float width, float alpha)
    {
        count = Math.Min(count, Math.Min(s.Count, nn.Count));
        if (count < 2)
        {
            return;
        }
        int b0 = SV.Count;
        for (int i = 0; i < count; i++)
        {
            Vector3 tan = s[Math.Min(i + 1, count - 1)] - s[Math.Max(i - 1, 0)];
            Vector3 side = Vector3.Cross(nn[i], tan);
            side = side.sqrMagnitude > 1E-12f ? side.normalized * (width * 0.5f) : Vector3.zero;
            // Lifted 0.5 mm off the surface so the strip does not fight with it.
            Vector3 c = s[i] + nn[i] * 0.0005f;
            float a = alpha * Mathf.Lerp(1f, 0.5f, i / (float)(count - 1));
            SV.Add(c - side); SA.Add(0f);
            SV.Add(c); SA.Add(a);
            SV.Add(c + side); SA.Add(0f);
        }
        for (int i = 0; i < count - 1; i++)
        {
            int a = b0 + i * 3, c = a + 3;
            for (int k = 0; k < 2; k++)
            {
                ST.Add(a + k); ST.Add(c + k); ST.Add(a + k + 1);
                ST.Add(a + k + 1); ST.Add(c + k); ST.Add(c + k + 1);
            }
        }
    }
    /// <summary>
    /// Adds the central wad: a low dome on the origin, WadHeight tall and three times as wide.
    /// </summary>
    public void Finish()
    {
        if (WadHeight <= 0f)
        {
            return;
        }
        const int sides = 8, rings = 3;
        float rw = WadHeight * 3f;
        int b0 = V.Count;
        for (int j = 0; j <= rings; j++)
        {
            // j = 0 is the rim on the surface, j = rings the top.
            float e = j / (float)rings * (float)Math.PI * 0.5f;
            float rr = rw * MathF.Cos(e), z = WadHeight * MathF.Sin(e);
            for (int k = 0; k <= sides; k++)
            {
                float a = k / (float)sides * (float)Math.PI * 2f;
                Vector3 d = new Vector3(MathF.Cos(a), MathF.Sin(a), 0f);
                V.Add(d * rr + new Vector3(0f, 0f, -z));
                N.Add((d * (MathF.Cos(e) / rw) + new Vector3(0f, 0f, -MathF.Sin(e) / WadHeight)).normalized);
                U.Add(rr);
                W.Add(k / (float)sides);
                H.Add(z);
            }
        }
        for (int j = 0; j < rings; j++)
        {
            for (int k = 0; k < sides; k++)
            {
                int a = b0 + j * (sides + 1) + k, c = a + sides + 1;
                T.Add(a); T.Add(c); T.Add(a + 1);
                T.Add(a + 1); T.Add(c); T.Add(c + 1);
            }
        }
    }
    /// <summary>
    /// 0.45 on the surface, rising smoothly to 1 at 1.5 cm above it.
    /// </summary>
    public float Occlusion(float h) => Mathf.Lerp(0.45f, 1f, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(h / 0.015f)));
}
