using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>Someone's finished web — still on their avatar, or on a wall they left behind.
    /// Their position comes over the wire; we drape a strand between it and where they were.</summary>
    public static class RemoteStrands
    {
        /// <summary>
        /// Add appends, so removing index 0 drops the oldest strand first.
        /// </summary>
        const int Max = 40;
        static readonly List<Strand> _all = new();
        internal static List<Strand> All => _all;

        internal sealed class Strand
        {
            public byte Owner;
            public ushort Key;
            public bool Tie, Strong;          // layer: tie / heavy / light
            public ushort Entity;
            public byte Index;
            public byte Player;               // target player id + 1 (bone-tracked); 0 = world body / static
            public Transform BoneT;           // cached once the avatar exists
            public float Len, Goal;
            public Vector3 A, Wall;
            public Vector3 Normal;            // the surface normal at Wall
            public Rigidbody Body;
            public bool Resolved;
            public SpringJoint Joint;         // holds the body toward the wall
            public WebLineView View;
            public GameObject SplatBody, SplatWall;
            public float Age;                 // seconds since it appeared here
            public float Life;                // lifetime sent by the owner, clamped
            public int Skin;
        }

        public static void Add(byte owner, WebEventData e)
        {
            bool fired = e.Kind == WebEventData.TrapPlayer;
            // Fired strands track a player bone, never an entity, so Entity is forced to 0.
            bool tie = e.Kind == WebEventData.Tie || (fired && e.Layer == WebEventData.LayerTie);
            var s = new Strand
            {
                Owner = owner,
                Key = e.Key,
                Tie = tie,
                Strong = e.Layer != WebEventData.LayerLight,
                Entity = fired ? (ushort)0 : e.Entity,
                Index = e.Index,
                A = e.A,
                Wall = e.B,
                Normal = e.C.sqrMagnitude > 0.5f ? e.C.normalized : Vector3.up,
                Player = fired ? (byte)(e.Target + 1) : (byte)0,
                Life = Mathf.Clamp(e.Life, 1f, 600f),
                Skin = e.Skin,
                // Ties at full width, other strands a touch thinner.
                View = new WebLineView(Prefs.LineWidth * (tie ? 1f : 0.8f), e.Skin),
            };
            // No raycast for them — the wall end is literal.
            s.SplatWall = WebLook.PlaceSplat(s.Wall, s.Normal, null,
                tie ? 0.3f : s.Strong ? 0.3f : 0.16f, e.Skin);
            // Until the bone or body resolves, Point returns Wall, so the strand starts collapsed
            // at the wall.
            var hp = Point(s);
            // A little slack so it hangs.
            s.View.Strand.Init(s.Wall, hp, Vector3.Distance(hp, s.Wall) * 1.02f);
            if (tie) WebAudio.Bridge(s.Wall);

            _all.Add(s);
            while (_all.Count > Max) Remove(0);
        }

        /// <summary>How many of this player's strands we're rendering — for the pull budget.</summary>
        public static int CountOn(byte player)
        {
            int n = 0;
            foreach (var s in _all) if (s.Player == player + 1) n++;
            return n;
        }

        static Vector3 Point(Strand s)
        {
            if (s.Player != 0)
                return s.BoneT != null ? s.BoneT.TransformPoint(s.A) : s.Wall;
            if (s.Entity == 0) return s.A;                  // static anchor in world space
            return s.Body != null ? s.Body.transform.TransformPoint(s.A) : s.Wall;
        }

        internal static Vector3 PointOf(Strand s) => Point(s);

        public static void Update(float dt)
        {
            // The loop runs backwards because Remove deletes at i.
            for (int i = _all.Count - 1; i >= 0; i--)
            {
                var s = _all[i];
                s.Age += dt;
                // Backstop: the owner normally removes these itself.
                if (s.Age > s.Life) { Remove(i, true); continue; }
                if (s.Player != 0)
                {
                    if (s.BoneT == null)
                    {
                        // Unresolved strands are skipped from drawing, and are removed if the
                        // target hasn't appeared within 3 s.
                        s.BoneT = FusionPvP.Bone((byte)(s.Player - 1), s.Index);
                        if (s.BoneT != null) Wrap(s);
                        else { if (s.Age > 3f) Remove(i); continue; }
                    }
                }
                else if (s.Entity != 0)
                {
                    if (!s.Resolved)
                    {
                        s.Body = FusionSync.FindBody(s.Entity, s.Index);
                        if (s.Body != null) Glue(s);
                        else { if (s.Age > 3f) Remove(i); continue; }
                    }
                    // Once resolved, a body that is destroyed or deactivated ends the strand.
                    if (s.Body == null || !s.Body.gameObject.activeInHierarchy) { Remove(i); continue; }
                }

                WebShots.Drape(s.View, s.Wall, Point(s), s.Age, s.Life, dt);
            }
        }

        static void Wrap(Strand s)
        {
            var bp = s.BoneT.TransformPoint(s.A);
            float d = Vector3.Distance(bp, s.Wall);
            s.Len = d * 1.02f;
            // Tighter target length to shorten toward.
            s.Goal = s.Tie ? Mathf.Max(d * 0.15f, 0.4f) : Mathf.Max(d * (s.Strong ? 0.3f : 0.55f), 0.5f);
            s.SplatBody = WebLook.PlaceSplat(bp, d > 0.001f ? (bp - s.Wall) / d : Vector3.up,
                s.BoneT, s.Tie ? 0.25f : 0.18f, s.Skin);
        }

        static void Glue(Strand s)
        {
            // Resolved is set first, so FindBody is not retried even for a kinematic body or a
            // failed joint.
            s.Resolved = true;
            var bp = s.Body.transform.TransformPoint(s.A);
            var nrm = (s.Wall - bp).sqrMagnitude > 0.0001f ? (bp - s.Wall).normalized : Vector3.up;
            s.SplatBody = WebLook.PlaceSplat(bp, nrm, s.Body.transform, s.Tie ? 0.3f : 0.2f, s.Skin);
            // Kinematic bodies get only the splat and no joint.
            if (s.Body.isKinematic) return;
            try
            {
                s.Joint = s.Tie
                    ? WebTies.Joint(s.Body, s.A, s.Wall)
                    : WebShots.TetherJoint(s.Body, s.A, s.Wall, s.Strong);
            }
            catch { s.Joint = null; }
        }

        /// <summary>They cleared it, or the backstop fired — stop drawing it.
        /// With <paramref name="fall"/>, a strand on a player is handed over to hang loose
        /// from its wall splat instead of vanishing.</summary>
        public static void Remove(byte owner, ushort key, bool fall = false)
        {
            for (int i = _all.Count - 1; i >= 0; i--)
                if (_all[i].Owner == owner && _all[i].Key == key) Remove(i, fall);
        }

        public static void RemoveOwner(byte owner)
        {
            for (int i = _all.Count - 1; i >= 0; i--)
                if (_all[i].Owner == owner) Remove(i);
        }

        static void Remove(int i, bool fall = false)
        {
            var s = _all[i];
            // The joint is destroyed even when the view is handed over, so the body is no longer
            // held.
            if (s.Joint != null) UnityEngine.Object.Destroy(s.Joint);
            // On fall, the view and wall splat go to DanglingWebs. SplatWall is nulled so the
            // cleanup below doesn't destroy it.
            if (fall && s.View != null && s.View.Alive && s.Player != 0)
            { DanglingWebs.Add(s.View, new List<Vector3> { s.Wall }, null, Vector3.zero, s.SplatWall); s.SplatWall = null; }
            else s.View?.Destroy();
            if (s.SplatBody != null) UnityEngine.Object.Destroy(s.SplatBody);
            if (s.SplatWall != null) UnityEngine.Object.Destroy(s.SplatWall);
            _all.RemoveAt(i);
        }

        public static void Clear()
        {
            for (int i = _all.Count - 1; i >= 0; i--) Remove(i);
        }
    }
}
