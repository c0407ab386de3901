using System.Collections.Generic;
using UnityEngine;
namespace WebSlinger;
/// <summary>
/// Colours one drawn web from the level's light. A strand is lit like a hair: diffuse by how
/// square the light falls across it, and a glint where the light and the eye's half vector cross
/// it. The probe is kept per web and refreshed every 0.25 s or after a 1 m move.
/// </summary>
public class WebLit
{
    private Color _amb, _key;
    private Vector3 _dir;
    private Vector3 _probedAt;
    private float _probeTime = float.NegativeInfinity;
    public void Apply(LineRenderer main, LineRenderer a, LineRenderer b, List<Vector3> pts, float brightness, float floor)
    {
        if (main == null || pts == null || pts.Count < 2)
        {
            return;
        }
        // Lighting off: the plain white tint, so the skin's texture shows its own colours.
        if (!WebLight.On)
        {
            Color c = Floor(Color.white * brightness, floor);
            Set(main, c, c);
            Set(a, c, c);
            Set(b, c, c);
            return;
        }
        Vector3 mid = pts[pts.Count / 2];
        if (Time.time - _probeTime > 0.25f || Time.time < _probeTime || (mid - _probedAt).sqrMagnitude > 1f)
        {
            _probeTime = Time.time;
            _probedAt = mid;
            try
            {
                WebLight.Probe(mid, out _amb, out _dir, out _key);
            }
            catch
            {
                _amb = new Color(0.5f, 0.5f, 0.52f);
                _key = new Color(0.6f, 0.6f, 0.58f);
                _dir = Vector3.up;
            }
        }
        Vector3 eye = Eye(mid);
        int n = pts.Count;
        Color s0 = Shade(pts[0], pts[1] - pts[0], eye, 1f);
        Color s1 = Shade(pts[n - 1], pts[n - 1] - pts[n - 2], eye, 1f);
        Set(main, Floor(s0 * brightness, floor), Floor(s1 * brightness, floor));
        // The fibres sit a little deeper in the bundle and glint harder.
        Color f0 = Shade(pts[0], pts[1] - pts[0], eye, 1.6f) * 0.92f;
        Color f1 = Shade(pts[n - 1], pts[n - 1] - pts[n - 2], eye, 1.6f) * 0.92f;
        Set(a, Floor(f0 * brightness, floor), Floor(f1 * brightness, floor));
        Set(b, Floor(f0 * (brightness * 0.85f), floor), Floor(f1 * (brightness * 0.85f), floor));
    }
    /// <summary>
    /// Tints a flat splat's mesh colours with the light on its surface; its materials are shared
    /// by every splat of the skin, so they stay untouched.
    /// </summary>
    public static void LightObject(GameObject go, Vector3 point, Vector3 normal, float floor)
    {
        if (go == null)
        {
            return;
        }
        MeshFilter mf = go.GetComponent<MeshFilter>();
        Mesh mesh = (mf != null) ? mf.sharedMesh : null;
        if (mesh == null)
        {
            return;
        }
        Color c = Color.white;
        if (WebLight.On)
        {
            WebLight.Probe(point + normal * 0.1f, out Color amb, out Vector3 dir, out Color key);
            float wrap = Mathf.Clamp01((Vector3.Dot(normal.normalized, dir) + 0.35f) / 1.35f);
            c = Cap(amb * 0.8f + key * (0.25f + 0.85f * wrap));
        }
        c = Floor(c, floor);
        Color[] cols = mesh.colors;
        for (int i = 0; i < cols.Length; i++)
        {
            cols[i] = c;
        }
        mesh.colors = cols;
    }
    private Color Shade(Vector3 at, Vector3 tangent, Vector3 eye, float glint)
    {
        Vector3 t = tangent.sqrMagnitude > 1E-10f ? tangent.normalized : Vector3.up;
        Vector3 v = eye - at;
        v = v.sqrMagnitude > 1E-06f ? v.normalized : -_dir;
        float tl = Vector3.Dot(t, _dir);
        float diffuse = Mathf.Sqrt(Mathf.Max(0f, 1f - tl * tl));
        float th = Vector3.Dot(t, (_dir + v).normalized);
        float spec = Mathf.Pow(Mathf.Sqrt(Mathf.Max(0f, 1f - th * th)), 40f) * 0.45f * glint;
        return Cap(_amb * 0.8f + _key * (0.3f + 0.7f * diffuse) + _key * spec);
    }
    private static Vector3 Eye(Vector3 fallback)
    {
        if (WebLight.EyeOverride.HasValue)
        {
            return WebLight.EyeOverride.Value;
        }
        Camera cam = Camera.main;
        if (cam != null)
        {
            return cam.transform.position;
        }
        Transform head = BoneLib.Player.Head;
        return (head != null) ? head.position : fallback + Vector3.up;
    }
    /// <summary>
    /// Keeps the hue while capping the brightest channel at 1.1, as the 3D splats do.
    /// </summary>
    private static Color Cap(Color c)
    {
        float m = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
        if (m > 1.1f)
        {
            c *= 1.1f / m;
        }
        return c;
    }
    private static Color Floor(Color c, float floor)
    {
        return new Color(Mathf.Max(c.r, floor), Mathf.Max(c.g, floor), Mathf.Max(c.b, floor), 1f);
    }
    private static void Set(LineRenderer lr, Color start, Color end)
    {
        if (lr != null)
        {
            lr.startColor = start;
            lr.endColor = end;
        }
    }
}
