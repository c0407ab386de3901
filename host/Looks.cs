// How the webs look, for `print`: each line's colours and texture, each splat's mesh. And `light X`, which sets the sun's intensity.
using System.Text;
using UnityEngine;

namespace HostApp;

public static class Looks
{
    /// <summary>
    /// Two decimals per channel; alpha is left out.
    /// </summary>
    static string C(Color c) => $"({c.r:0.00}, {c.g:0.00}, {c.b:0.00})";

    // Texture name and its mean colour, weighted by alpha.
    static string Tex(Material m)
    {
        // Only a Texture2D under _BaseMap counts; a missing material or any other texture type
        // prints "none".
        var t = m != null ? m.GetTexture("_BaseMap") as Texture2D : null;
        if (t == null) return "none";
        double r = 0, g = 0, b = 0, a = 0;
        // Each channel is weighted by alpha: a pixel (255, 0, 0, 255) and a pixel (0, 0, 255, 0)
        // give red 1.00 and blue 0.00, because the transparent pixel adds nothing.
        foreach (var p in t.GetPixels32()) { r += p.r * p.a; g += p.g * p.a; b += p.b * p.a; a += p.a; }
        // Max(a, 1) keeps an empty or fully transparent texture from dividing by zero, and the
        // extra 255 scales the alpha-weighted sums back to 0..1.
        a = System.Math.Max(a, 1) * 255;
        return $"'{t.name}' avg ({r / a:0.00}, {g / a:0.00}, {b / a:0.00})";
    }

    public static void Print(StringBuilder sb)
    {
        foreach (var lr in Object.FindObjectsOfType<LineRenderer>())
            if (lr != null && lr.positionCount > 0)
                sb.AppendLine($"look {lr.gameObject.name} colour {C(lr.startColor)} -> {C(lr.endColor)} width {lr.startWidth:0.0000} -> {lr.endWidth:0.0000} tex {Tex(lr.sharedMaterial)}");
        foreach (var mf in Object.FindObjectsOfType<MeshFilter>())
        {
            // Only objects named exactly "Web Splat" are described; a splat without a mesh is
            // skipped.
            if (mf == null || mf.gameObject.name != "Web Splat" || mf.sharedMesh == null) continue;
            var m = mf.sharedMesh;
            sb.Append($"splat verts {m.vertexCount}");
            for (int i = 0; i < m.subMeshCount; i++)
            {
                var t = m.GetTriangles(i);
                int max = -1;
                // max is the highest vertex index the triangles use, so it can be checked against
                // vertexCount; it stays -1 for an empty submesh.
                foreach (int k in t) max = System.Math.Max(max, k);
                sb.Append($" sub{i} tris {t.Length / 3} max {max}");
            }
            foreach (var mat in mf.GetComponent<MeshRenderer>().sharedMaterials) sb.Append($" tex {Tex(mat)}");
            // Only the first vertex colour is printed, or white when the mesh has no vertex
            // colours.
            sb.AppendLine($" colour {C(m.colors != null && m.colors.Length > 0 ? m.colors[0] : Color.white)}");
        }
    }

    public static void Light(float intensity)
    {
        // Every directional light changes, not only the level's Sun.
        foreach (var l in Object.FindObjectsOfType<Light>())
            if (l.type == LightType.Directional) l.intensity = intensity;
        System.Console.WriteLine($"[host] sun intensity {intensity:0.00}");
    }
}
