/*
 * Simulates pitch, roll and knee angles in degrees for two legs, driving every angle toward a
 * per-state goal pose through a damped spring that is also kicked by the body's acceleration. It
 * also eases a blend Weight toward how strongly the pose should apply. Step is called once per
 * frame and keeps its state between calls in the angle arrays, their spring velocities and a
 * wall-run stride phase. LegAngles copies that output into a value snapshot and interpolates two
 * snapshots.
 */
using UnityEngine;

namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // Per-leg spring model — PURE (no game deps, unit-testable). Each leg's
    // pitch, roll and knee angles follow state-dependent goals through damped
    // springs.
    // ---------------------------------------------------------------------------
    public sealed class LegSim
    {
        public enum State : byte { Off, Air, Swing, Fall, WallRun, Climb }
        /// <summary>
        /// Index 0 is the left leg (side −1) and index 1 the right; Step clamps these after every
        /// update.
        /// </summary>
        public readonly float[] Pitch = new float[2],
                                Roll = new float[2],
                                Knee = new float[2];
        private readonly float[] _vp = new float[2],
                                 _vr = new float[2],
                                 _vk = new float[2];
        public float Weight;
        /// <summary>
        /// Stride phase in radians, advanced only during WallRun; Reset leaves it as is.
        /// </summary>
        private float _phase;

        public void Step(State s, Vector3 v, Vector3 a, float dt, float time, float settle = 1f)
        {
            if (dt <= 0f) return;
            settle = Mathf.Clamp01(settle);
            bool inAir = s == State.Air || s == State.Swing || s == State.Fall;

            // Off fades to 0, Air, Swing and Fall to settle, and WallRun and Climb to 1.
            float target = s == State.Off ? 0f : (inAir ? settle : 1f);
            // A full fade-in takes 0.2 s and a fade-out 0.25 s.
            Weight = Mathf.MoveTowards(Weight, target,
                dt / (target < Weight ? 0.25f : 0.2f));

            float horizSpeed = new Vector3(v.x, 0f, v.z).magnitude;
            // Stride rate in rad/s: at 8 m/s it is 8 × 1.3 = 10.4, kept within 6..16.
            if (s == State.WallRun) _phase += dt * Mathf.Clamp(horizSpeed * 1.3f, 6f, 16f);

            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1f : 1f;
                float goalP, goalR, goalK;
                switch (s)
                {
                    case State.WallRun:
                    {
                        // The π offset puts the legs half a stride apart, and the knee bend
                        // (25..80) peaks 1.3 rad ahead of the pitch swing.
                        float ph = _phase + i * Mathf.PI;
                        goalP = Mathf.Sin(ph) * 42f;
                        goalK = 25f + 55f * Mathf.Max(0f, Mathf.Sin(ph + 1.3f));
                        goalR = 4f;
                        break;
                    }
                    case State.Climb:
                        goalP = 6f + i * 5f;
                        goalK = 22f + i * 14f;
                        goalR = 7f;
                        break;
                    default:
                        // For v = (0, −5, 10), pitch is −22 + (−10) = −32 and the left knee is 16
                        // + 0 = 16.
                        goalP = Mathf.Clamp(-v.z * 2.2f, -50f, 30f) + Mathf.Clamp(v.y * 3f, -10f, 35f);
                        goalK = 16f + i * 14f + Mathf.Clamp(v.y * 4.5f, 0f, 50f);
                        goalR = 5f + Mathf.Clamp(v.x * 1.6f * -side, -10f, 22f);
                        // At settle 0 the goals collapse to the rest pose: pitch 0, roll 4, knee
                        // 12 (left) or 18 (right).
                        goalP *= settle;
                        goalR = Mathf.Lerp(4f, goalR, settle);
                        goalK = Mathf.Lerp(12f + i * 6f, goalK, settle);
                        if (s == State.Fall)
                        {
                            // Flailing starts past a 5 m/s descent and tops out at 26 near 16.8
                            // m/s; per-leg frequencies and offsets keep the legs out of step.
                            float flail = Mathf.Clamp((-v.y - 5f) * 2.2f, 0f, 26f);
                            goalP += Mathf.Sin(time * (7.3f + i * 1.9f) + i * 2.1f) * flail;
                            goalK += (1f + Mathf.Sin(time * (5.1f + i * 2.3f) + i)) * flail * 0.6f;
                            goalR += 6f + Mathf.Sin(time * (4.4f + i) + i * 3f) * flail * 0.3f;
                        }
                        break;
                }

                const float w = 2f * Mathf.PI * 1.35f;
                // In the air, settle 0 gives critical damping and settle 1 gives a bouncy 0.3;
                // other states always use 0.3.
                float zeta = inAir ? Mathf.Lerp(1f, 0.3f, settle) : 0.3f;
                // The acceleration kick is scaled 0.3 on walls, by settle in the air, and fully
                // otherwise.
                Spring(ref Pitch[i], ref _vp[i], goalP, w, zeta, -a.z * 70f * (s == State.WallRun ? 0.3f : (inAir ? settle : 1f)), dt);
                Spring(ref Roll[i], ref _vr[i], goalR, w, zeta + 0.05f, a.x * 40f * side * (s == State.WallRun ? 0.3f : (inAir ? settle : 1f)), dt);
                Spring(ref Knee[i], ref _vk[i], goalK, w * 1.2f, zeta + 0.1f, Mathf.Abs(a.y) * 25f * (s == State.WallRun ? 0.3f : (inAir ? settle : 1f)), dt);

                // Only the angle is clamped, so spring velocity can keep pressing against a limit.
                Pitch[i] = Mathf.Clamp(Pitch[i], -60f, 85f);
                Roll[i] = Mathf.Clamp(Roll[i], -12f, 40f);
                Knee[i] = Mathf.Clamp(Knee[i], 0f, 120f);
            }
        }

        private static void Spring(ref float x, ref float vel,
            float goal, float w, float zeta, float push, float dt)
        {
            // Semi-implicit Euler: the velocity updates first and the position uses the new
            // velocity.
            float acc = (goal - x) * w * w - vel * 2f * zeta * w + push;
            vel += acc * dt;
            x += vel * dt;
            if (float.IsNaN(x)) { x = goal; vel = 0f; }
        }

        public void Reset()
        {
            for (int i = 0; i < 2; i++) Pitch[i] = Roll[i] = Knee[i] =
                _vp[i] = _vr[i] = _vk[i] = 0f;
            Weight = 0f;
        }
    }

    public struct LegAngles
    {
        public float LP, LR, LK, RP, RR, RK, W;
        /// <summary>
        /// Array index 0 fills the L fields and index 1 the R fields.
        /// </summary>
        public static LegAngles From(LegSim s) => new LegAngles
        {
            LP = s.Pitch[0], LR = s.Roll[0], LK = s.Knee[0],
            RP = s.Pitch[1], RR = s.Roll[1], RK = s.Knee[1], W = s.Weight
        };
        public static LegAngles Lerp(LegAngles a, LegAngles b, float k) => new LegAngles
        {
            LP = Mathf.Lerp(a.LP, b.LP, k), LR = Mathf.Lerp(a.LR, b.LR, k),
            LK = Mathf.Lerp(a.LK, b.LK, k), RP = Mathf.Lerp(a.RP, b.RP, k),
            RR = Mathf.Lerp(a.RR, b.RR, k), RK = Mathf.Lerp(a.RK, b.RK, k),
            W = Mathf.Lerp(a.W, b.W, k)
        };
    }
}
