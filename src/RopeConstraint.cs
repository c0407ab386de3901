using UnityEngine;

namespace WebSlinger;

/// <summary>
/// The swing line's pull on the body: a stretch-only velocity correction along the line, plus a pumping swing assist and a
/// small boost on release.
/// </summary>
public static class RopeConstraint
{
    /// <summary>
    /// The correction for one segment: `attach` is its far end (the hand), `pivot` its near end. Returns false when the line is
    /// slack; otherwise dvBody is added to the body and dvAnchor to the anchor velocity, split by inverse mass. The correction
    /// pulls inward at min(stretch * stiffness, maxCorrection), and outward speed along the line is reduced by `bounce`.
    /// </summary>
    public static bool Solve(Vector3 attach, Vector3 pivot, float freeLen,
                             Vector3 vBody, Vector3 vAnchor, float invMassBody, float invMassAnchor,
                             float stiffness, float maxCorrection, float bounce,
                             out Vector3 dvBody, out Vector3 dvAnchor)
    {
        dvBody = dvAnchor = Vector3.zero;
        var off = attach - pivot;
        float len = off.magnitude;
        if (len <= freeLen || len < 1e-4f) return false;   //slack, or too short to have a direction

        var dir = off / len;
        // Positive means the body and the anchor are separating along the line.
        float vErr = Vector3.Dot(vBody - vAnchor, dir);
        //Soft correction: min(stretch*stiffness, max), plus the bounce share of any outward speed.
        float correctionVel = -UnityEngine.Mathf.Min((len - freeLen) * stiffness, maxCorrection);
        if (vErr > 0) correctionVel -= vErr * bounce;
        float dv = correctionVel - vErr;
        // Already closing at least as fast as wanted. Nothing changes, but the line still counts
        // as taut.
        if (dv >= 0) return true;

        float inv = invMassBody + invMassAnchor;
        // Both ends are immovable, so there is nothing to apply.
        if (inv <= 0) return true;
        // E.g. stretch 0.1, stiffness 10, max 5, vErr 2 and bounce 0.5 give correctionVel -2 and
        // dv -4. With inverse masses 1 and 0, the body alone loses 4 along the line.
        float imp = dv / inv;
        dvBody = dir * (imp * invMassBody);
        dvAnchor = -dir * (imp * invMassAnchor);
        return true;
    }

    /// <summary>
    /// Pendulum pump: a push along the tangential velocity, only while below the pivot, scaled by the square of how far down
    /// the line points, 6m/s^2 at full strength, fading out between 60 and 75m/s.
    /// </summary>
    public static Vector3 SwingAssist(Vector3 body, Vector3 pivot, Vector3 v, float strength, float dt)
    {
        if (strength <= 0) return Vector3.zero;
        var radial = (body - pivot).normalized;
        float vertical = Vector3.Dot(radial, Vector3.down);
        // Also catches a body sitting at the pivot, where normalized gives zero.
        if (vertical <= 0) return Vector3.zero;
        var tangential = v - radial * Vector3.Dot(v, radial);
        float speed = tangential.magnitude;
        if (speed < 1.5f) return Vector3.zero;
        float g = 6f * strength * vertical * vertical;
        // Half strength at 67.5, none from 75 up.
        if (speed > 60f) g *= UnityEngine.Mathf.Clamp01((75f - speed) / 15f);
        return tangential / speed * (g * dt);
    }

    /// <summary>
    /// Extra velocity on release while moving upward: 0.35 of vy capped at 4, plus a fixed push along the horizontal
    /// direction of travel, both scaled by strength.
    /// </summary>
    public static Vector3 ReleaseBoost(Vector3 v, float strength)
    {
        if (strength <= 0 || v.y < 1.5f) return Vector3.zero;
        var horizontal = new Vector3(v.x, 0, v.z);
        float boost = UnityEngine.Mathf.Min(v.y * 0.35f, 4f) * strength;
        // Horizontal speed under 0.1 gets no sideways push.
        var sideways = horizontal.sqrMagnitude > 0.01f ? horizontal.normalized * (2.5f * strength) : Vector3.zero;
        return Vector3.up * boost + sideways;
    }
}
