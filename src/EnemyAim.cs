using System.Collections.Generic;
using Il2CppSLZ.Marrow.AI;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// Someone to shoot at. Walks the rigs the game has: AI agents and, on a Fusion server, the
/// people in it. Anything that would ignore the hit is never offered as a target, so an
/// aimed shot does what a fired one does.
/// </summary>
public static class EnemyAim
{
    static int _errors;

    static readonly List<Enemy> _enemies = new();
    /// <summary>
    /// Starts ten seconds back so the first Find after Clear rescans immediately instead of waiting
    /// up to a second.
    /// </summary>
    static float _refreshed = -10f;

    public static void Clear() { _enemies.Clear(); _refreshed = -10f; }

    public static bool Find(Vector3 from, Vector3 dir, out RaycastHit hit)
    {
        hit = default;
        if (!Prefs.EnemySnap.Value) return false;
        try
        {
            Refresh();
            Rigidbody best = null; Enemy who = null; float score = float.MaxValue;
            foreach (Enemy e in _enemies)
            {
                if (!e.Root || !e.Root.gameObject.activeInHierarchy) continue;
                foreach (Rigidbody p in e.Parts)
                {
                    if (p == null) continue;
                    float s = EnemyAimMath.Score(from, dir, p.worldCenterOfMass);
                    // Only non-negative scores are candidates, and the lowest wins across every
                    // part of every enemy.
                    if (s >= 0 && s < score) { score = s; best = p; who = e; }
                }
            }
            if (best == null) return false;

            // Ray locked onto the body.
            Vector3 d = best.worldCenterOfMass - from;
            float len = d.magnitude;
            // The cast runs half a metre past the centre of mass so it can still reach the body's
            // own collider.
            if (!Cast.Ray(from, d / len, len + 0.5f, out hit, false)) return false;

            // The way in is clear. The way in has to be the way out: if the first thing in the
            // line is not this body, it is somebody standing in the way, and they eat the hit.
            Rigidbody hitBody = hit.collider != null ? hit.collider.attachedRigidbody : null;
            if (hitBody == null) return false;
            if (hitBody == best) return true;
            // A hit on another rigidbody under the same root counts as this enemy.
            if (who.Root != null && hitBody.transform.IsChildOf(who.Root)) return true;
            // Or the same enemy by parts the walk did not tag.
            var owner = Moves.EnemyRoot(hitBody);
            return owner != null && owner == Moves.EnemyRoot(best);
        }
        catch (System.Exception e) { if (_errors++ < 3) Core.Log.Warning("Enemy aim: " + e.Message); return false; }
    }

    static readonly List<KeyValuePair<Transform, List<Rigidbody>>> _players = new();

    static void Refresh()
    {
        // The scene scan runs at most once a second. Between scans the cached list is reused, so
        // Find filters out roots that have since died or been disabled.
        if (Time.time - _refreshed < 1f) return;
        _refreshed = Time.time;
        _enemies.Clear();

        foreach (AIBrain b in UnityEngine.Object.FindObjectsOfType<AIBrain>())
        {
            if (b == null || !b.gameObject.activeInHierarchy) continue;
            var e = new Enemy { Root = b.transform };
            Transform at = b.transform;
            // Tries the brain, then its parent, then its grandparent, stopping at the first level
            // that yields any usable part. Enemies are capped at 24 parts each and 40 in total.
            for (int up = 0; up < 3 && at != null && e.Parts.Count == 0; up++, at = at.parent)
                foreach (Rigidbody rb in at.GetComponentsInChildren<Rigidbody>())
                    if (rb != null && !rb.isKinematic && !PlayerBody.IsSelf(rb) && e.Parts.Count < 24)
                        e.Parts.Add(rb);
            if (e.Parts.Count > 0) _enemies.Add(e);
            if (_enemies.Count >= 40) break;
        }

        // Someone on Fusion is not under an AIBrain. Worth a shot, worth a pull.
        if (Net.On)
        {
            _players.Clear();
            Net.PlayerTargets(_players);
            foreach (var kv in _players)
            {
                var e = new Enemy { Root = kv.Key };
                e.Parts.AddRange(kv.Value);
                if (e.Parts.Count > 0) _enemies.Add(e);
            }
        }
    }

    sealed class Enemy
    {
        public Transform Root;
        public readonly List<Rigidbody> Parts = new();
    }
}
