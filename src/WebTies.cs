using UnityEngine;
namespace WebSlinger;
// SKELETON — to be written (issue 3)
public static class WebTies
{
    public static void Make(Rigidbody body, Vector3 local, Vector3 wall, Vector3 normal, GameObject splatA, GameObject splatB, int skin) { }
    public static void Update(float dt) { }
    public static void Clear() { }
    public static SpringJoint Joint(Rigidbody body, Vector3 local, Vector3 wall) => null;
    public static ushort Nearest(Vector3 p, float reach, out float dist) { dist = 0; return 0; }
    public static bool Rip(ushort key) => false;
}
