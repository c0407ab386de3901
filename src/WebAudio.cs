using UnityEngine;
namespace WebSlinger;
// SKELETON — to be written (issue 4)
public static class WebAudio
{
    public static float Volume = 1f;
    public static void Reload() { }
    public static void Thwip(Vector3 pos, float vol) { }
    public static void Splat(Vector3 pos, float vol) { }
    public static void Snap(Vector3 pos) { }
    public static void Zip(Vector3 pos) { }
    public static void Bridge(Vector3 pos) { }
    public static void Swing(Vector3 pos, float speed) { }
    public static void UpdateWind(Transform head, float speed, float dt) { }
    public static void Creak(Vector3 pos, float t) { }
    public static void Sling(Vector3 pos) { }
    public static void Slam(Vector3 pos, float strength) { }
    public static void WallRun(Vector3 pos) { }
}
