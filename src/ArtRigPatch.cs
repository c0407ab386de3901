using System;
using HarmonyLib;
using Il2CppSLZ.Marrow;

namespace WebSlinger;

/// <summary>
/// Runs after ArtRig has copied the simulated body onto the visible avatar, so the body's
/// rotation is put on what gets drawn.
/// </summary>
[HarmonyPatch(typeof(ArtRig), nameof(ArtRig.ArtOutputLateUpdate))]
static class ArtRigPatch
{
    /// <summary>
    /// Last among this method's postfixes, so the lean goes on top of whatever the others did to
    /// the avatar.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    static void Postfix(PhysicsRig inRig)
    {
        // Errors are reported here rather than thrown into the game's frame.
        try { Core.AfterArtRig(inRig); }
        catch (Exception e) { Core.ReportError("Body rotation", e); }
    }
}
