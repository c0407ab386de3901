using System;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// Verlet point chain with optionally pinned ends and optional collision: a resizable soft line. Segments only resist
/// stretching, never compression.
/// </summary>
public sealed class VerletStrand
{
    public LineCast Collide;

    /// <summary>
    /// At least two points, so Count - 1 is never zero.
    /// </summary>
    public VerletStrand(int count) { Count = Math.Max(2, count); P = new Vector3[Count]; Prev = new Vector3[Count]; }

    public void Init(Vector3 a, Vector3 b, float length)
    {
        // Setting Prev equal to P starts every point at rest.
        for (int i = 0; i < Count; i++) P[i] = Prev[i] = Vector3.Lerp(a, b, (float)i / (Count - 1));
        StartPin = a; EndPin = b;
        SetLength(length);
    }

    /// <summary>
    /// The floor keeps segments from reaching zero length. A length of 1 over 11 points gives 0.1
    /// per segment.
    /// </summary>
    public void SetLength(float total) => SegLen = Mathf.Max(total, 0.01f) / (Count - 1);
    public float Length => SegLen * (Count - 1);

    /// <summary>
    /// Gives the inner points a sideways velocity along <paramref name="dir"/>, strongest mid-strand, jittered per point from the seed.
    /// </summary>
    public void Wobble(Vector3 dir, float amount, int seed)
    {
        uint state = (uint)(seed * unchecked((int)0x9e3779b1) + 1);
        for (int i = 1; i < Count - 1; i++)
        {
            state ^= state << 13; state ^= state >> 17; state ^= state << 5;
            float r = (state & 0xffff) / 65535f * 2f - 1f;   // 0..1 -> -1..1
            float env = Mathf.Sin((float)i / (Count - 1) * Mathf.PI);
            // Velocity is P - Prev, so this sets it to between 0.2 and 1.0 of amount, times a sine
            // that is zero at the ends and 1 mid-strand.
            Prev[i] = P[i] - dir * (amount * env * (0.6f + 0.4f * r));
        }
    }

    public void Step(float dt, Vector3 gravity, float damping, int iterations)
    {
        if (dt <= 0) return;

        // When damping * dt is 1 or more, the carried velocity is dropped entirely.
        float drag = Mathf.Clamp01(1f - damping * dt);
        // The buffer is only allocated once Collide is set.
        if (null != Collide && (_old == null || _old.Length != Count)) _old = new Vector3[Count];
        var old = _old;

        var scaledGravity = gravity * (dt * dt);

        //Verlet integration with damping and gravity.
        if (_start == null || _start.Length != Count) _start = new Vector3[Count];
        var start = _start;
        for (int i = 0; i < Count; i++)
        {
            var p = P[i]; start[i] = p;
            if (null != old) old[i] = p;
            P[i] = p + (p - Prev[i]) * drag + scaledGravity;
            Prev[i] = p;
        }

        //Pull over-long segments back to length; a pinned end does not move.
        for (int it = 0; it < iterations; it++)
        {
            // Pins are restored before every pass so that each pass measures from them.
            if (PinStart) P[0] = StartPin;
            if (PinEnd) P[Count - 1] = EndPin;
            for (int i = 0; i < Count - 1; i++)
            {
                var d = P[i + 1] - P[i]; float l = d.magnitude;
                if (l <= SegLen || l < 1e-6f) continue;
                float k = (l - SegLen) / l;
                bool zf = i == 0 && PinStart, ze = i + 1 == Count - 1 && PinEnd;
                if (zf && ze) continue;
                // With one end pinned, the free point takes the whole correction. With both ends
                // pinned, the segment is left alone.
                if (zf) P[i + 1] -= d * k;
                else if (ze) P[i] += d * k;
                else { P[i] += d * (k * 0.5f); P[i + 1] -= d * (k * 0.5f); }
            }
        }

        // A free point that moved into something goes back to the hit, offset by Rest along the normal, and keeps part of its
        // motion along the surface.
        if (null != Collide)
            for (int i = 0; i < Count; i++)
            {
                if (i == 0 && PinStart) continue;
                if (i == Count - 1 && PinEnd) continue;
                if ((P[i] - old[i]).sqrMagnitude < 1e-8f) continue;
                // Swept from where the point was before integrating to where the passes left it.
                if (!Collide(old[i], P[i], out var hp, out var n)) continue;
                var move = P[i] - old[i];
                var along = move - n * Vector3.Dot(move, n);
                P[i] = hp + n * Rest;
                // The next velocity becomes 0.35 of this step's motion along the surface, and
                // motion into the surface is dropped.
                Prev[i] = P[i] - along * 0.35f;
            }

        //Re-pin the ends with no velocity.
        if (PinStart) { P[0] = StartPin; Prev[0] = StartPin; }
        if (PinEnd) { P[Count - 1] = EndPin; Prev[Count - 1] = EndPin; }

        float max = 0f;
        // Largest movement of any point this step, pinned ends included.
        for (int i = 0; i < Count; i++) { float d = (P[i] - start[i]).sqrMagnitude; if (d > max) max = d; }
        LastMaxMove = Mathf.Sqrt(max);
    }

    public void Simulate(float dt, Vector3 gravity, float damping, int iterations)
    {
        // Pins at 98.5% of the length or more apart skip simulation. A length of 2 straightens
        // once the pins are 1.97 apart.
        if (PinStart && PinEnd && Vector3.Distance(StartPin, EndPin) >= Length * 0.985f) { Straighten(); return; }
        Step(dt, gravity, damping, iterations);
    }

    //Snap to the straight chord between the pins, keeping half of each point's velocity.
    public void Straighten()
    {
        for (int i = 0; i < Count; i++)
        {
            var want = Vector3.Lerp(StartPin, EndPin, (float)i / (Count - 1));
            Prev[i] = want + (Prev[i] - P[i]) * 0.5f;
            P[i] = want;
        }
    }

    /// <summary>
    /// Moving P and Prev together adds no velocity.
    /// </summary>
    public void Shift(Vector3 delta) { for (int i = 0; i < Count; i++) { P[i] += delta; Prev[i] += delta; } }

    public readonly Vector3[] P;
    public readonly Vector3[] Prev;
    public readonly int Count;
    public float SegLen;
    public Vector3 StartPin, EndPin;
    public bool PinStart = true, PinEnd = true;
    public float Rest = 0.012f;          // distance a collided point is kept off the surface
    public float LastMaxMove;
    Vector3[] _old, _start;
}

/// <summary>
/// Simple two-point hang: a parabolic sag straight down from the chord.
/// </summary>
public static class Catenary
{
    /// <summary>Point on the hang: straight chord, straight down, zero at both ends.</summary>
    public static Vector3 At(Vector3 a, Vector3 b, float sag, float t)
        => Vector3.Lerp(a, b, t) + Vector3.down * (4f * sag * t * (1f - t));

    /// <summary>Sag for a span: 2.5% of it, clamped.</summary>
    public static float BridgeSag(float span) => Mathf.Clamp(span * 0.025f, 0.03f, 0.9f);
}
