using Il2CppSLZ.Marrow;
using UnityEngine;
namespace WebSlinger;

// Where a hand aims: forward out of its controller pose, pitched by the aim-angle setting.
public static class Aim
{
    public static Vector3 Direction(BaseController c, bool left)
    {
        Transform t = c != null ? c.transform : null;
        if (t == null)
        {
            var h = left ? BoneLib.Player.LeftHand : BoneLib.Player.RightHand;
            if (h == null) return Vector3.forward;
            t = h.transform;
        }
        // negative angles lower the aim
        return (Quaternion.AngleAxis(-Prefs.AimPitch, t.right) * t.forward).normalized;
    }
}
