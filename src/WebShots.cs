using UnityEngine;
namespace WebSlinger;
// SKELETON — to be written (issue 3)
public static class WebShots
{
    public static void Fire(Vector3 from, Vector3 dir, Vector3 inherit, bool fast, Transform hand, bool visual = false, bool endless = false, int wire = -1) { }
    public static void Update(float dt) { }
    public static void Clear() { }
    public static void Hurt(GameObject go, Collider col, Vector3 at, Vector3 dir, float amount) { }
    public static SpringJoint TetherJoint(Rigidbody body, Vector3 local, Vector3 wall, bool strong) => null;
    public static ushort NearestTether(Vector3 p, float reach, out float dist) { dist = 0; return 0; }
    public static bool RipTether(ushort key) => false;
}
