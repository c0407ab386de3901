/*
 * Draws short fading white streaks around the head while the player moves fast in the air. Update
 * turns speed above StartSpeed into a spawn budget, places new streaks ahead of and beside the
 * head along the velocity, then ages each live streak, fades it and recycles it once its life
 * ends. Take and Give pass line renderers through a stack, so new ones are made only when the pool
 * is empty. Aging runs even when spawning stops, so streaks still fade out after the player slows
 * or lands.
 */
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
namespace WebSlinger;

// Speed streaks for fast airborne movement: a small pool of thin line
// renderers made through WebLook, spawned around the head along the direction
// of travel once speed passes StartSpeed. Allocated once, recycled, nothing
// made per frame.
public static class SpeedLines
{
    sealed class Streak
    {
        public LineRenderer Line;
        public Vector3 A;
        public float Len, Age, Life;
    }

    static readonly List<Streak> _live = new();
    static readonly Stack<LineRenderer> _pool = new();
    /// <summary>
    /// Fractional spawn budget carried across frames; each whole unit becomes one streak.
    /// </summary>
    static float _acc;

    const int Max = 40;
    const float StartSpeed = 16f;

    public static void Update(float dt, Transform head, Vector3 v)
    {
        float speed = v.magnitude;
        if (Prefs.SpeedLinesOn.Value && head != null && speed > StartSpeed && !PlayerBody.Grounded)
        {
            Vector3 dir = v / speed;
            // Rate is (speed - 16) * 2.5 streaks per second, capped at 60; at speed 26 that is
            // 25/s, so a 0.02 s frame adds 0.5.
            _acc += dt * Mathf.Min((speed - StartSpeed) * 2.5f, 60f);
            while (_acc >= 1f && _live.Count < Max)
            {
                _acc -= 1f;
                // Offset sideways from the direction of travel, never closer
                // than 0.9 m, so streaks pass around the view instead of
                // through the head.
                Vector3 o = Random.onUnitSphere;
                // Removes the part along dir, leaving a purely sideways offset.
                o -= dir * Vector3.Dot(o, dir);
                if (o.sqrMagnitude < 0.001f) continue;
                o = o.normalized * Random.Range(0.9f, 3.2f);
                Vector3 a = head.position + dir * Random.Range(2f, 9f) + o;
                var s = new Streak
                {
                    A = a,
                    Len = Mathf.Clamp(speed * 0.05f, 0.6f, 3f),
                    Life = 0.35f,
                    Line = Take(),
                };
                s.Line.positionCount = 2;
                s.Line.SetPosition(0, a);
                s.Line.SetPosition(1, a - dir * s.Len);
                _live.Add(s);
            }
            // Capping stops a backlog built up while at Max from bursting out later.
            if (_acc > 1f) _acc = 1f;
        }

        for (int i = _live.Count - 1; i >= 0; i--)
        {
            var s = _live[i];
            s.Age += dt;
            if (s.Age >= s.Life || s.Line == null)
            {
                Give(s.Line);
                _live.RemoveAt(i);
                continue;
            }
            // Alpha rises from 0 to 0.35 at half life and back to 0; the front point stays
            // transparent, so each streak brightens toward its tail.
            float a = Mathf.Sin(s.Age / s.Life * Mathf.PI) * 0.35f;
            s.Line.startColor = new Color(1, 1, 1, 0);
            s.Line.endColor = new Color(1, 1, 1, a);
        }
    }

    static LineRenderer Take()
    {
        while (_pool.Count > 0)
        {
            // Skips pooled renderers destroyed elsewhere.
            var l = _pool.Pop();
            if (l != null) { l.enabled = true; return l; }
        }
        var n = WebLook.NewLine("Speed Streak", 0.012f);
        n.numCapVertices = 0;
        return n;
    }

    static void Give(LineRenderer lr)
    {
        if (lr == null) return;
        lr.positionCount = 0;
        lr.enabled = false;
        _pool.Push(lr);
    }

    public static void Clear()
    {
        foreach (var s in _live)
            if (s.Line != null) Object.Destroy(s.Line.gameObject);
        _live.Clear();
        while (_pool.Count > 0)
        {
            var l = _pool.Pop();
            if (l != null) Object.Destroy(l.gameObject);
        }
        _acc = 0;
    }
}
