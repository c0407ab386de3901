using UnityEngine;
namespace WebSlinger;
/// <summary>
/// Samples the level's lighting for the webs: the ambient colour and the strongest directional
/// light. Point lights in range add to the ambient.
/// </summary>
public static class WebLight
{
    public static bool On => Prefs.RealLight.Value;
    /// <summary>
    /// Replaces the viewer position for glints while Showcase renders; null means the real eye.
    /// </summary>
    public static Vector3? EyeOverride;
    /// <summary>
    /// lightDir points from `at` toward the light. With no directional light the key is black and
    /// the light comes from straight up.
    /// </summary>
    public static void Probe(Vector3 at, out Color ambient, out Vector3 lightDir, out Color key)
    {
        ambient = RenderSettings.ambientLight;
        lightDir = Vector3.up;
        key = Color.black;
        float best = -1f;
        foreach (Light l in Object.FindObjectsOfType<Light>())
        {
            if (l == null || !l.enabled)
            {
                continue;
            }
            if (l.type == LightType.Directional)
            {
                if (l.intensity > best)
                {
                    best = l.intensity;
                    lightDir = -l.transform.forward;
                    key = l.color * l.intensity;
                }
            }
            else
            {
                // Falls off to nothing at the light's range.
                float d = Vector3.Distance(l.transform.position, at);
                if (d < l.range)
                {
                    float f = 1f - d / l.range;
                    ambient += l.color * (l.intensity * f * f * 0.5f);
                }
            }
        }
        ambient.a = 1f;
        key.a = 1f;
    }
}
