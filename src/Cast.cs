using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
namespace WebSlinger;

// Raycasts that skip the player, plus aim assist.
public static class Cast
{
    static readonly Il2CppStructArray<RaycastHit> _hits = new(64);

    // Nearest real hit along the ray. Physics.Raycast alone can report the
    // player's OWN rigidbodies first; filter to the closest hit that is not
    // the player.
    public static bool Ray(Vector3 from, Vector3 dir, float dist, out RaycastHit best, bool staticOnly = false)
    {
        best = default;
        // If the first ray hits nothing, the multi-hit cast would find nothing either, so the
        // answer is false.
        if (Physics.Raycast(from, dir, out var first, dist, PlayerBody.Mask, QueryTriggerInteraction.Ignore))
        {
            var c1 = first.collider;
            bool ok1 = c1 != null && !PlayerBody.IsSelf(c1);
            if (ok1 && staticOnly)
            {
                // Grip/release mustn't hook onto thrown debris mid-flight:
                // only real world geometry for those.
                var r1 = c1.attachedRigidbody;
                ok1 = r1 == null || r1.isKinematic;
            }
            if (ok1)
            {
                best = first;
                return true;
            }
        }
        else return false;

        float bestD = float.MaxValue;
        // Results are unordered and capped at 64, so keep the nearest acceptable one.
        int n = Physics.RaycastNonAlloc(from, dir, _hits, dist, PlayerBody.Mask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < n; i++)
        {
            var h = _hits[i];
            if (h.distance >= bestD) continue;
            var c = h.collider;
            if (c == null || PlayerBody.IsSelf(c)) continue;
            if (staticOnly)
            {
                var r = c.attachedRigidbody;
                if (r != null && !r.isKinematic) continue;
            }
            best = h;
            bestD = h.distance;
        }
        return bestD < float.MaxValue;
    }

    // First solid hit on the segment a -> b, ignoring triggers; a first hit on
    // the player counts as nothing.
    public static bool Solid(Vector3 a, Vector3 b, out Vector3 point, out Vector3 normal)
    {
        point = normal = Vector3.zero;
        if (!Physics.Linecast(a, b, out var h, PlayerBody.Mask,
                              QueryTriggerInteraction.Ignore)) return false;
        // Only the first hit is checked, so a hit on the player means no hit even if a wall lies
        // behind it.
        if (PlayerBody.IsSelf(h.collider)) return false;
        point = h.point;
        normal = h.normal;
        return true;
    }

    // Static geometry within `dist` along the ray; moving bodies don't count.
    public static bool Any(Vector3 from, Vector3 dir, float dist)
    {
        return Ray(from, dir, dist, out _, true);
    }

    // Static geometry between a and b. Lines of 6 cm or less never report a
    // hit, and the first 4 cm off `a` are skipped so the strand's own anchor
    // surface doesn't count as an obstacle.
    public static bool StaticLine(Vector3 a, Vector3 b, out Vector3 point, out Vector3 normal)
    {
        point = normal = Vector3.zero;
        var seg = b - a;
        float L = seg.magnitude;
        if (L < 0.02f) return false;
        if (L <= 0.06f) return false;
        // The ray starts 4 cm along and is shortened by the same amount, so it still ends at b.
        if (!Ray(a + seg / L * 0.04f, seg / L, L - 0.04f, out var h, true)) return false;
        point = h.point;
        normal = h.normal;
        return true;
    }

    // Direct ray first; otherwise rings of near-misses, each out to `range`.
    public static bool Aim(Vector3 from, Vector3 dir, float range, float assistDegrees,
                           out RaycastHit hit)
    {
        if (Ray(from, dir, range, out hit)) return true;
        if (assistDegrees <= 0f) return false;

        // The tilt axis is perpendicular to dir. When dir is near vertical, cross with right
        // instead.
        var perp = Vector3.Cross(dir, Vector3.up);
        if (perp.sqrMagnitude < 0.0001f) perp = Vector3.Cross(dir, Vector3.right);
        perp.Normalize();

        // Three rings at one, two and three thirds of assistDegrees, with eight rays 45° apart in
        // each. With 6° that gives 2°, 4° and 6°, and at most 25 rays in all.
        for (int ring = 1; ring <= 3; ring++)
        {
            var tilt = Quaternion.AngleAxis(assistDegrees * ring / 3f, perp);
            for (int k = 0; k < 8; k++)
            {
                var rotated = Quaternion.AngleAxis(k * 45f, dir) * (tilt * dir);
                if (Ray(from, rotated, range, out hit)) return true;
            }
        }
        return false;
    }
}
