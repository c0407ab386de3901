using System.Collections.Generic;
using UnityEngine;
namespace WebSlinger;
// SKELETON — to be written (issue 5)
public class WebLit
{
    public void Apply(LineRenderer main, LineRenderer a, LineRenderer b, List<Vector3> pts, float brightness, float floor) { }
    public static void LightObject(GameObject go, Vector3 point, Vector3 normal, float floor) { }
}
