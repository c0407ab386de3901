using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger;

// An enemy or prop tied to a wall with one strand (both hands held together): the strand
// shortens toward its goal and holds the body there until it runs out or is ripped.
public static class WebTies
{
    const int Max = 12;
    // metres per second the tie shortens by
    const float Reel = 1.5f;

    static readonly List<WebShots.Strand> _all = new();

    public static void Make(Rigidbody body, Vector3 local, Vector3 wall, Vector3 normal, GameObject splatA, GameObject splatB, int skin)
    {
        if (body == null) return;
        float life = Mathf.Max(Prefs.TetherLife.Value * 2f, 30f);
        var s = WebShots.NewStrand(body, local, wall, splatA, splatB, skin, life, 1f);
        if (!body.isKinematic)
        {
            s.Joint = Joint(body, local, wall);
            // It starts at the current length and shortens in Update toward the joint's own.
            s.Goal = s.Joint.maxDistance;
            s.Joint.maxDistance = Vector3.Distance(body.transform.TransformPoint(local), wall);
        }
        _all.Add(s);
        Net.Strand(WebEventData.Tie, s.Key, body, local, wall, normal, life, true);
        while (_all.Count > Max) WebShots.Drop(_all, 0);
    }

    // Tighter than a tether: it pulls the point to 15% of the distance.
    public static SpringJoint Joint(Rigidbody body, Vector3 local, Vector3 wall)
    {
        var j = WebShots.TetherJoint(body, local, wall, true);
        float m = Mathf.Clamp(body.mass, 1f, 120f);
        j.spring = m * 120f;
        j.damper = m * 10f;
        j.maxDistance = Mathf.Max(Vector3.Distance(body.transform.TransformPoint(local), wall) * 0.15f, 0.4f);
        return j;
    }

    public static void Update(float dt)
    {
        for (int i = _all.Count - 1; i >= 0; i--)
        {
            var s = _all[i];
            if (!WebShots.Tick(s, dt)) { WebShots.Drop(_all, i); continue; }
            if (s.Joint != null) s.Joint.maxDistance = Mathf.MoveTowards(s.Joint.maxDistance, s.Goal, Reel * dt);
        }
    }

    public static void Clear()
    {
        for (int i = _all.Count - 1; i >= 0; i--) WebShots.Drop(_all, i, false);
    }

    public static ushort Nearest(Vector3 p, float reach, out float dist) => WebShots.NearestIn(_all, p, reach, out dist);

    public static bool Rip(ushort key) => WebShots.RipIn(_all, key);
}
