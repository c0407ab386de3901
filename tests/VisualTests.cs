// How the webs look: skins, both looks, lighting, performance mode, and the splat mesh.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static WebSlinger.Tests.HostRun;

namespace WebSlinger.Tests;

public class VisualTests
{
    /// <summary>
    /// The three groups capture the red, green and blue of the Web Line colour, so Nums returns
    /// them at indices 0 to 2.
    /// </summary>
    const string MainColour = @"look Web Line colour \(([\d.]+), ([\d.]+), ([\d.]+)\)";

    [Fact]
    public void J07_WebMaterialWarmUp()
    {
        var p = Prints("looks-warm.txt");
        // Counting the regex matches makes a repeated shader line fail, which Contains would let
        // through.
        Assert.Single(Regex.Matches(p[0], "Web shader: Universal Render Pipeline/Unlit"));
        Assert.Contains("Web textures ready", p[0]);
        Assert.Contains("look Web Aim Marker colour (1.00, 1.00, 1.00) -> (1.00, 1.00, 1.00) width 0.2618 -> 0.2618 tex 'Web AimIcon'", p[1]);
        Assert.Contains("Web textures ready", p[1]);   // the Old look's splat textures
    }

    [Fact]
    public void J49_WebSkins()
    {
        // Skip(1) drops the first print so that p[i] lines up with WebSkins.All[i].
        var p = Prints("looks-skins.txt").Skip(1).ToArray();
        // The group starts at the texture name and runs through the text after "avg", so each
        // entry holds both the name and that tail.
        var tex = p.Select(s => Regex.Match(s, @"look Web Line colour .* tex ('[^']+' avg .*)").Groups[1].Value).ToArray();
        Assert.Equal(8, p.Length);
        for (int i = 0; i < 8; i++) Assert.StartsWith($"'Web Cable {WebSkins.All[i].Name}'", tex[i]);
        // All eight tails after "avg" must differ, so no two skins may print the same values
        // there.
        Assert.Equal(8, tex.Select(t => t.Split("avg")[1]).Distinct().Count());
        // The skin's width: Symbiote's line is 1.35 times Classic's.
        Assert.Equal(0.0162f * 1.35f, Nums(p[2], @"look Web Line colour .* -> ([\d.]+) tex")[0], 3);
    }

    [Fact]
    public void J50_WebLookNewAndOld()
    {
        var p = Prints("looks-old-new.txt");
        Assert.Contains("tex 'Web Cable Classic'", p[1]);
        // n[0] is verts; n[1] and n[2] are sub0's tris and max; n[3] and n[4] are sub1's tris and
        // max.
        var n = Nums(p[1], @"splat verts (\d+) sub0 tris (\d+) max (\d+) sub1 tris (\d+) max (\d+) tex none tex 'Web Fibre Classic'");
        // Both submeshes must have triangles, and each max must stay below the vertex count.
        Assert.True(n[1] > 0 && n[3] > 0 && n[2] < n[0] && n[4] < n[0], p[1]);
        Assert.Contains("tex 'Web Strand Classic'", p[2]);
        // In the Old look sub0 is fixed at 6 tris with max 11; o[0] is verts, o[1] is sub1 tris
        // and o[2] is sub1 max.
        var o = Nums(p[2], @"splat verts (\d+) sub0 tris 6 max 11 sub1 tris (\d+) max (\d+) tex 'Web Splat Classic'");
        Assert.Contains(o[0], new[] { 30f, 48f });
        // sub1's max must be exactly the last vertex, for example 29 when there are 30 verts.
        Assert.Equal(o[0] - 1, o[2]);
    }

    [Fact]
    public void J51_RealisticWebLighting()
    {
        var p = Prints("looks-light.txt");
        // p[1], p[2] and p[3] each give an r, g, b triple in the order lit, dimmed and off.
        float[] lit = Nums(p[1], MainColour), dim = Nums(p[2], MainColour), off = Nums(p[3], MainColour);
        Assert.True(lit[2] > lit[0], "the ambient's blue shows");
        for (int i = 0; i < 3; i++)
        {
            // Each dimmed channel must be below 70% of the lit one, for example below 0.56 when
            // the lit value is 0.8; with the effect off, every channel is exactly 1.
            Assert.True(dim[i] < lit[i] * 0.7f, $"dimmed sun: {dim[i]} vs {lit[i]}");
            Assert.Equal(1f, off[i]);
        }
    }

    [Fact]
    public void J52_PerformanceModeAndThickness()
    {
        var p = Prints("looks-perf.txt");
        // The width after "->" must be 0.036 when compared to four decimals.
        Assert.Equal(0.036f, Nums(p[1], @"look Web Line colour .* -> ([\d.]+) tex")[0], 4);
        Assert.Contains("look Web Line Thread", p[1]);
        Assert.Contains("look Web Line colour", p[2]);
        // p[2] still draws the main line but has no Thread or Loose Strands entries, which p[1]
        // has.
        Assert.DoesNotContain("look Web Line Thread", p[2]);
        Assert.DoesNotContain("look Web Line Loose Strands", p[2]);
    }

    [Fact]
    public void SplatMeshTrianglesStayInsideTheirVertices()
    {
        // A wall that ends at x = 0.1: the spokes that run off it hang down.
        LineCast wall = (Vector3 a, Vector3 b, out Vector3 p, out Vector3 n) => SplatSim.FlatWall(a, b, out p, out n) && p.x < 0.1f;
        var sim = new SplatSim(0.3f, 1234, wall, new Vector3(0, -1, 0));
        // The callback is ignored; hanging must be above zero so that the edge case is actually
        // exercised.
        sim.Inspect((_, _) => { }, out int hanging);
        Assert.True(hanging > 0);
        var g = new WebSplat3D();
        sim.Write(g);
        Assert.True(g.T.Count > 0 && g.ST.Count > 0);
        // Both index lists must have a length that is a multiple of three.
        Assert.True(g.T.Count % 3 == 0 && g.ST.Count % 3 == 0);
        // N, U, W and H must each have one entry for every entry of V.
        Assert.All(new[] { g.N.Count, g.U.Count, g.W.Count, g.H.Count }, c => Assert.Equal(g.V.Count, c));
        Assert.Equal(g.SV.Count, g.SA.Count);
        // Every entry of T must index into V, and every entry of ST into SV.
        Assert.All(g.T, i => Assert.InRange(i, 0, g.V.Count - 1));
        Assert.All(g.ST, i => Assert.InRange(i, 0, g.SV.Count - 1));
        // Occlusion must give a value from 0 to 1 for each entry of H.
        Assert.All(g.H, h => Assert.InRange(g.Occlusion(h), 0f, 1f));
    }
}
