using System.Collections.Generic;
using HarmonyLib;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// finger poses for the webbed hand. thwip: index and pinky out, middle and
    /// ring curled, right after a strand is shot. fist: while a strand is
    /// attached or another line is held. weight-ramped, so poses cross-fade
    /// instead of snapping, and applied as a prefix to the one call every
    /// finger pose goes through.
    /// </summary>
    public static class HandPoses
    {
        // thwip holds from the second a strand leaves the palm, then fades back
        // to the ordinary pose.
        private const float ThwipHold = 0.38f;
        /// <summary>
        /// the whole window is 0.6 s. At 0.38 s the weight is 1, at 0.49 s it is 0.5, and at 0.6 s
        /// it is 0.
        /// </summary>
        private const float ThwipFade = 0.22f;

        // bits for the netstate byte: what a remote player's arm-state
        // presentation overlay should show on each of their hands.
        public const byte ThwipL = 1, ThwipR = 2, FistL = 4, FistR = 8;

        public static void Shot(bool left)
        {
            // times use scaled Time.time, unlike the unscaled clock in FusionSync.
            if (left) _shotL = Time.time; else _shotR = Time.time;
        }

        public static byte LocalBits()
        {
            // with the preference off no bits are sent, so remote hands relax to their own pose.
            if (!Prefs.FingerPose.Value) return 0;
            float t = Time.time;
            byte b = 0;
            // the bit stays set through hold and fade alike. The remote side rebuilds the fade by
            // smoothing.
            if (t - _shotL < ThwipHold + ThwipFade) b |= ThwipL;
            if (t - _shotR < ThwipHold + ThwipFade) b |= ThwipR;
            if (Core.Left.State == WebHand.Mode.Attached || Core.Left.HoldingOtherLine) b |= FistL;
            if (Core.Right.State == WebHand.Mode.Attached || Core.Right.HoldingOtherLine) b |= FistR;
            return b;
        }

        private static float ThwipWeight(float since)
            => since < ThwipHold ? 1f : Mathf.Clamp01(1f - (since - ThwipHold) / ThwipFade);

        public static void UpdateLocal(float dt)
        {
            var rig = PlayerBody.Rig;
            var art = rig != null ? rig.artOutput : null;
            if (art == null) return;
            bool on = Prefs.FingerPose.Value;
            float t = Time.time;
            // no smoothing locally, because ThwipWeight already ramps.
            Set(art.LeftAnimatorHand, on ? ThwipWeight(t - _shotL) : 0f,
                on && (Core.Left.State == WebHand.Mode.Attached || Core.Left.HoldingOtherLine), dt, false);
            Set(art.RightAnimatorHand, on ? ThwipWeight(t - _shotR) : 0f,
                on && (Core.Right.State == WebHand.Mode.Attached || Core.Right.HoldingOtherLine), dt, false);
        }

        // a remote player's hands, driven by the bits from their state packet
        // and smoothed toward the new targets.
        public static void UpdateRemote(ArtRig art, byte bits, float dt)
        {
            if (art == null) return;
            // remote thwip arrives as 0 or 1. At 8 per second it takes 0.125 s to fully open or
            // close.
            Set(art.LeftAnimatorHand, (bits & ThwipL) != 0 ? 1f : 0f, (bits & FistL) != 0, dt, true);
            Set(art.RightAnimatorHand, (bits & ThwipR) != 0 ? 1f : 0f, (bits & FistR) != 0, dt, true);
        }

        private sealed class Pose { public float Thwip, Fist; public int Frame; }
        /// <summary>
        /// poses are keyed by the animator's native pointer, one entry per hand animator.
        /// </summary>
        private static readonly Dictionary<nint, Pose> _poses = new Dictionary<nint, Pose>();
        /// <summary>
        /// starting at -10 keeps any thwip from showing at load.
        /// </summary>
        private static float _shotL = -10f, _shotR = -10f;

        // the fist only closes while the thwip weight is below half.
        private static void Set(Il2CppSLZ.Marrow.HandPoseAnimator a, float thwip, bool fist, float dt, bool smooth)
        {
            if (a == null) return;
            if (!_poses.TryGetValue(a.Pointer, out var p)) _poses[a.Pointer] = p = new Pose();
            p.Thwip = smooth ? Mathf.MoveTowards(p.Thwip, thwip, dt * 8f) : thwip;
            // the fist ramps at 6 per second, reaching full in about 0.17 s, and only starts
            // closing once thwip is below half.
            p.Fist = Mathf.MoveTowards(p.Fist, fist && p.Thwip < 0.5f ? 1f : 0f, dt * 6f);
            p.Frame = Time.frameCount;
        }

        // blends the finger values toward the pose; a pose not refreshed for more
        // than two frames is reset and leaves the fingers untouched.
        internal static void Adjust(nint animator, ref float thumb, ref float index, ref float middle, ref float ring, ref float pinky)
        {
            if (!_poses.TryGetValue(animator, out var p)) return;
            // a stale pose is zeroed, so a resumed pose ramps up from nothing instead of jumping.
            if (Time.frameCount - p.Frame > 2) { p.Thwip = p.Fist = 0f; return; }
            if (p.Fist > 0f)
            {
                float f = p.Fist;
                thumb = Mathf.Lerp(thumb, 0.85f, f);
                index = Mathf.Lerp(index, 1f, f);
                middle = Mathf.Lerp(middle, 1f, f);
                ring = Mathf.Lerp(ring, 1f, f);
                pinky = Mathf.Lerp(pinky, 1f, f);
            }
            // thwip is applied after the fist, so while both are nonzero the thwip shape wins.
            if (p.Thwip > 0f)
            {
                // web-shooting sign: index and pinky out, middle and ring curled
                float w = p.Thwip;
                thumb = Mathf.Lerp(thumb, 0.05f, w);
                index = Mathf.Lerp(index, 0f, w);
                middle = Mathf.Lerp(middle, 1f, w);
                ring = Mathf.Lerp(ring, 1f, w);
                pinky = Mathf.Lerp(pinky, 0f, w);
            }
        }

        public static void Clear() => _poses.Clear();
    }

    // adjusts the finger values before every SetFingers call; a throwing adjust
    // leaves that call's values as they were.
    [HarmonyPatch(typeof(Il2CppSLZ.Marrow.HandPoseAnimator), nameof(Il2CppSLZ.Marrow.HandPoseAnimator.SetFingers))]
    static class SetFingersPatch
    {
        static void Prefix(Il2CppSLZ.Marrow.HandPoseAnimator __instance,
            ref float thumb, ref float index, ref float middle, ref float ring, ref float pinky)
        {
            // any exception is swallowed, so the game's own finger values go through unchanged.
            try { HandPoses.Adjust(__instance.Pointer, ref thumb, ref index, ref middle, ref ring, ref pinky); }
            catch { }
        }
    }
}
