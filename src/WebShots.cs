using System.Collections.Generic;
using Il2CppSLZ.Marrow.AI;
using UnityEngine;

namespace WebSlinger;

// Web balls on B / Y: a wad flies under gravity, splats where it lands, pushes what it hits and
// glues a loose body to the surface behind it with a tether strand for a while.
public static class WebShots
{
    const int MaxBalls = 12, MaxTethers = 16, MaxSplats = 24;
    const float BallLife = 4f;
    // how far from a hit body the glue looks for a surface
    const float GlueReach = 8f;

    sealed class Ball
    {
        public Vector3 Pos, Vel;
        public bool Fast, Visual, Endless;
        public int Skin;
        public float Age;
        public readonly WebBallSim Sim = new();
        public LineRenderer Wad, Tails;
    }

    // A strand from a body's point to a wall point, held by a joint. Ties use it too.
    internal sealed class Strand
    {
        public ushort Key;
        public Rigidbody Body;
        public Vector3 Local, Wall;
        public SpringJoint Joint;
        public WebLineView View;
        public GameObject SplatBody, SplatWall;
        public float Age, Life, Goal;
    }

    static readonly List<Ball> _balls = new();
    static readonly List<Strand> _tethers = new();
    // splats of balls that glued nothing, with the time they go
    static readonly List<(GameObject, float)> _splats = new();
    static readonly List<Vector3> _pts = new(96);

    public static void Fire(Vector3 from, Vector3 dir, Vector3 inherit, bool fast, Transform hand, bool visual = false, bool endless = false, int wire = -1)
    {
        if (dir.sqrMagnitude < 1e-6f) return;
        dir = dir.normalized;
        // The same velocity Core sends to the other players.
        var vel = dir * (Prefs.ShotSpeed * (fast ? 0.85f : 1f)) + inherit * 0.6f;
        int skin = wire < 0 ? WebLook.LocalSkin : wire;
        // It leaves just ahead of the palm, where the other players' copy starts too.
        var b = new Ball
        {
            Pos = from + dir * 0.12f, Vel = vel, Fast = fast, Visual = visual, Endless = endless, Skin = skin,
            Wad = WebLook.NewLine("Web Ball", Prefs.LineWidth * 0.5f, true, skin),
            Tails = WebLook.NewLine("Web Ball Tails", Prefs.LineWidth * 0.25f, true, skin),
        };
        b.Sim.Init(Random.Range(1, 1 << 30), b.Pos, vel, fast ? 0.1f : 0.065f);
        _balls.Add(b);
        while (_balls.Count > MaxBalls) RemoveBall(0);
        WebAudio.Thwip(from, visual ? 0.6f : 0.9f);
        if (!visual) Stats.Balls++;
    }

    public static void Update(float dt)
    {
        var g = Physics.gravity;
        for (int i = _balls.Count - 1; i >= 0; i--)
        {
            var b = _balls[i];
            b.Age += dt;
            if ((!b.Endless && b.Age > BallLife) || b.Wad == null) { RemoveBall(i); continue; }
            b.Vel += g * dt;
            var step = b.Vel * dt;
            float len = step.magnitude;
            if (len > 1e-5f && Cast.Ray(b.Pos, step / len, len, out var hit))
            {
                Hit(b, hit);
                RemoveBall(i);
                continue;
            }
            b.Pos += step;
            b.Sim.Step(dt, b.Pos, b.Vel, g);
            b.Sim.WadPoints(_pts); LineBuf.Set(b.Wad, _pts);
            b.Sim.TailPolyline(_pts); LineBuf.Set(b.Tails, _pts);
        }

        for (int i = _tethers.Count - 1; i >= 0; i--)
            if (!Tick(_tethers[i], dt)) Drop(_tethers, i);

        float now = Time.time;
        for (int i = _splats.Count - 1; i >= 0; i--)
            if (_splats[i].Item1 == null || now > _splats[i].Item2) DropSplat(i);
    }

    static void Hit(Ball b, RaycastHit hit)
    {
        var rb = hit.collider.attachedRigidbody;
        bool loose = rb != null && !rb.isKinematic;
        var splat = WebLook.PlaceSplat(hit.point, hit.normal, loose ? rb.transform : hit.collider.transform,
            b.Fast ? 0.3f : 0.2f, b.Skin);
        WebAudio.Splat(hit.point, 0.4f);
        var d = b.Vel.normalized;
        float push = Prefs.ShotPower.Value * (b.Fast ? 2.5f : 1f);
        float life = Prefs.TetherLife.Value;
        // Another player's ball only shows; its owner does the rest. Players' bodies are driven over the
        // network, kinematic or not, so they are asked for before the loose check.
        byte bone = 0; Vector3 boneLocal = default;
        byte player = b.Visual ? Net.NoBody : Net.PlayerAt(rb, hit.point, out bone, out boneLocal);
        if (b.Visual || (!loose && player == Net.NoBody))
        {
            if (!b.Visual) WebBridges.Hit(hit.collider, hit.point, b.Vel * (0.3f * push));
            KeepSplat(splat, life);
            return;
        }

        if (player == Net.SelfBody) { KeepSplat(splat, 2f); return; }
        bool found = Glue(hit.point, d, out var wall, out var normal);
        if (player != Net.NoBody)
        {
            // Players are pushed and pinned on their own machine.
            Net.HitPlayer((byte)(player - 1), d * (4f * push), hit.point);
            if (found) Net.TrapPlayer((byte)(player - 1), bone, boneLocal, wall, normal, life, (byte)(b.Fast ? 1 : 0));
            KeepSplat(splat, 2f);
            return;
        }

        Net.Own(rb);
        rb.AddForceAtPosition(d * (Mathf.Min(rb.mass, 80f) * 3f * push), hit.point, ForceMode.Impulse);
        if (!found || life <= 0f) { KeepSplat(splat, life); return; }

        var local = rb.transform.InverseTransformPoint(hit.point);
        var s = NewStrand(rb, local, wall, splat, null, b.Skin, life, b.Fast ? 1f : 0.8f);
        s.SplatWall = WebLook.PlaceSplat(wall, normal, null, b.Fast ? 0.3f : 0.16f, b.Skin);
        s.Joint = TetherJoint(rb, local, wall, b.Fast);
        _tethers.Add(s);
        Net.Strand(WebEventData.Tether, s.Key, rb, local, wall, normal, life, b.Fast);
        while (_tethers.Count > MaxTethers) Drop(_tethers, 0);
    }

    // Walls behind the body first, then whatever the ball was heading for, then the floor.
    static bool Glue(Vector3 at, Vector3 d, out Vector3 wall, out Vector3 normal)
    {
        var flat = new Vector3(d.x, 0f, d.z);
        foreach (var dir in new[] { flat.normalized, d, Vector3.down })
        {
            if (dir.sqrMagnitude < 0.5f) continue;
            if (Cast.Ray(at, dir, GlueReach, out var h, true))
            { wall = h.point; normal = h.normal; return true; }
        }
        wall = normal = Vector3.zero;
        return false;
    }

    internal static Strand NewStrand(Rigidbody body, Vector3 local, Vector3 wall,
                                     GameObject splatBody, GameObject splatWall, int skin, float life, float width)
    {
        var s = new Strand
        {
            Key = Net.NewKey(), Body = body, Local = local, Wall = wall, Life = life,
            SplatBody = splatBody, SplatWall = splatWall,
            View = new WebLineView(Prefs.LineWidth * width, skin),
        };
        var hp = body.transform.TransformPoint(local);
        s.View.Strand.Init(wall, hp, Vector3.Distance(hp, wall) * 1.02f);
        return s;
    }

    // Ages and draws a strand; false once it is due to go or its body is gone.
    internal static bool Tick(Strand s, float dt)
    {
        s.Age += dt;
        if (s.Age > s.Life || s.Body == null || !s.Body.gameObject.activeInHierarchy || !s.View.Alive) return false;
        Drape(s.View, s.Wall, s.Body.transform.TransformPoint(s.Local), s.Age, s.Life, dt);
        return true;
    }

    // Hangs a strand from wall to the body point hp and draws it; remote strands use it too.
    internal static void Drape(WebLineView view, Vector3 wall, Vector3 hp, float age, float life, float dt)
    {
        var vs = view.Strand;
        vs.StartPin = wall; vs.EndPin = hp;
        // The 2% slack is recomputed each frame, so the strand follows a moving target.
        vs.SetLength(Vector3.Distance(hp, wall) * 1.02f);
        vs.Simulate(dt, Physics.gravity, 2.0f, 6);
        // Fade out over the last second and a half instead of an instant pop.
        view.Fade = Mathf.Clamp01((life - age) / 1.5f);
        view.Draw(null);
    }

    internal static void Drop(List<Strand> list, int i, bool tell = true)
    {
        var s = list[i];
        if (s.Joint != null) Object.Destroy(s.Joint);
        s.View?.Destroy();
        if (s.SplatBody != null) Object.Destroy(s.SplatBody);
        if (s.SplatWall != null) Object.Destroy(s.SplatWall);
        list.RemoveAt(i);
        if (tell) Net.StrandGone(s.Key);
    }

    // The strand of the list passing nearest to p within reach, or 0.
    internal static ushort NearestIn(List<Strand> list, Vector3 p, float reach, out float dist)
    {
        ushort key = 0;
        dist = reach;
        foreach (var s in list)
        {
            var P = s.View.Strand.P;
            for (int k = 0; k + 1 < P.Length; k++)
            {
                float d = Vector3.Distance(StrandRip.Closest(P[k], P[k + 1], p), p);
                if (d <= dist) { dist = d; key = s.Key; }
            }
        }
        return key;
    }

    internal static bool RipIn(List<Strand> list, ushort key)
    {
        for (int i = 0; i < list.Count; i++)
            if (list[i].Key == key) { Drop(list, i); return true; }
        return false;
    }

    static void KeepSplat(GameObject splat, float life)
    {
        if (splat == null) return;
        _splats.Add((splat, Time.time + Mathf.Max(life, 2f)));
        while (_splats.Count > MaxSplats) DropSplat(0);
    }

    static void DropSplat(int i)
    {
        if (_splats[i].Item1 != null) Object.Destroy(_splats[i].Item1);
        _splats.RemoveAt(i);
    }

    static void RemoveBall(int i)
    {
        var b = _balls[i];
        if (b.Wad != null) Object.Destroy(b.Wad.gameObject);
        if (b.Tails != null) Object.Destroy(b.Tails.gameObject);
        _balls.RemoveAt(i);
    }

    public static void Clear()
    {
        for (int i = _balls.Count - 1; i >= 0; i--) RemoveBall(i);
        for (int i = _tethers.Count - 1; i >= 0; i--) Drop(_tethers, i, false);
        for (int i = _splats.Count - 1; i >= 0; i--) DropSplat(i);
    }

    // The struck side of a web strike: the game's damage on an enemy, and a knock into the body.
    public static void Hurt(GameObject go, Collider col, Vector3 at, Vector3 dir, float amount)
    {
        if (go == null) return;
        var brain = go.GetComponentInParent<AIBrain>();
        if (brain != null) brain.TakeDamage(amount);
        var rb = col != null ? col.attachedRigidbody : go.GetComponent<Rigidbody>();
        // dir faces back out of the struck side, toward whoever struck it.
        if (rb != null && !rb.isKinematic)
            rb.AddForceAtPosition(-dir * (amount * 20f), at, ForceMode.Impulse);
    }

    // Holds body's point local toward the world point wall; a strong one is stiffer and shorter.
    public static SpringJoint TetherJoint(Rigidbody body, Vector3 local, Vector3 wall, bool strong)
    {
        var j = body.gameObject.AddComponent<SpringJoint>();
        j.autoConfigureConnectedAnchor = false;
        j.connectedBody = null;
        j.anchor = local;
        j.connectedAnchor = wall;
        float d = Vector3.Distance(body.transform.TransformPoint(local), wall);
        float m = Mathf.Clamp(body.mass, 1f, 120f);
        j.spring = m * (strong ? 60f : 25f);
        j.damper = m * (strong ? 6f : 3f);
        j.minDistance = 0f;
        j.maxDistance = Mathf.Max(d * (strong ? 0.3f : 0.55f), 0.5f);
        j.enableCollision = true;
        return j;
    }

    public static ushort NearestTether(Vector3 p, float reach, out float dist) => NearestIn(_tethers, p, reach, out dist);

    public static bool RipTether(ushort key) => RipIn(_tethers, key);
}
