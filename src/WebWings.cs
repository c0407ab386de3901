using BoneLib;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// Gliding with the arms spread as wings while no web is out. Holding the pose for a moment
/// starts the glide, which then steers the fall toward where the head is pointed.
/// </summary>
public static class WebWings
{
    /// <summary>How long the wing pose has been held, capped.</summary>
    static float _held;

    public static bool Gliding { get; private set; }

    public static void FixedUpdate(bool anyWeb, float dt)
    {
        // Cleared first so every early return below leaves the glide off for this step.
        Gliding = false;

        if (!Prefs.Wings.Value || anyWeb || PlayerBody.Ragdolled)
        {
            _held = 0f;
            return;
        }

        var leftHand = Player.LeftHand;
        var rightHand = Player.RightHand;
        var head = Player.Head;
        if (leftHand == null || rightHand == null || head == null) return;

        var velocity = PlayerBody.Velocity;
        bool posed = Glide.Pose(
            leftHand.transform.position, rightHand.transform.position,
            PlayerBody.Chest, PlayerBody.ArmSpan, -velocity.y);

        // The hold builds at real time up to 0.3 s and drains twice as fast. 0.12 s of pose starts
        // the glide, and a full hold survives 0.09 s of letting go: (0.3 − 0.12) / 2.
        _held = posed ? Mathf.Min(_held + dt, 0.3f)
                      : Mathf.Max(_held - dt * 2f, 0f);
        if (_held < 0.12f || PlayerBody.Grounded) return;

        Gliding = true;

        // Only nudged toward where the head is pointed — the gliding you already do is kept intact.
        var aim = head.forward;
        // Adds the difference, so the velocity ends up exactly what Glide.Step returned.
        PlayerBody.AddVelocity(Glide.Step(velocity, aim, dt, 3.5f, 0.6f, 30f) - velocity);
        if (Time.frameCount % 45 == 0) Stats.Glides++;
    }
}
