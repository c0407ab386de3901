using UnityEngine;
namespace WebSlinger;
// SKELETON — to be written (issue 5)
public static class WebLight
{
    public static bool On => Prefs.RealLight.Value;
    public static Vector3? EyeOverride;
    public static void Probe(Vector3 at, out Color ambient, out Vector3 lightDir, out Color key) { ambient = Color.white; lightDir = Vector3.down; key = Color.white; }
}
