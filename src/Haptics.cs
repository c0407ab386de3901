using Il2CppSLZ.Marrow;
namespace WebSlinger;

// Controller buzz through the game's haptics, while "Controller buzz" is on.
public static class Haptics
{
    public static void Pulse(BaseController c, float seconds, float amplitude)
    {
        if (c == null || !Prefs.HapticsOn) return;
        c.Vibrate(seconds, UnityEngine.Mathf.Clamp01(amplitude));
    }
}
