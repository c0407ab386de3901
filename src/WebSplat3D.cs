using System;
using System.Collections.Generic;
using UnityEngine;
namespace WebSlinger;
// SKELETON — to be written (issue 5)
public class WebSplat3D
{
    public readonly List<Vector3> V = new(), N = new(), SV = new();
    public readonly List<float> U = new(), W = new(), H = new(), SA = new();
    public readonly List<int> T = new(), ST = new();
    public float WadHeight;
    public void Clear() { }
    public void Tube(IList<Vector3> path, int count, Func<float, float> radius, int sides, List<Vector3> up, List<float> h) { }
    public void ShadowStrip(List<Vector3> s, List<Vector3> nn, int count, float width, float alpha) { }
    public void Finish() { }
    public float Occlusion(float h) => 1f;
}
