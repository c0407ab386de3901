// Stand-in for Unity physics: colliders (box, capsule), the queries and the settings.
// The step, rigidbodies and joints are in UnityPhysicsStep.cs. Written from the callers in src/ and host/.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum ForceMode { Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { Ignore = 1 }
    public enum ConfigurableJointMotion { Locked = 0, Free = 2 }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 point { get; set; }
    }

    // World shape of a collider, refreshed by Pose(): box (c, q, e = half extents),
    // capsule (segment a-b, r). lo/hi is the world box around it.
    public partial class Collider : Component
    {
        internal static readonly List<Collider> All = new();
        internal int kind;
        internal Vector3 c, e, a, b, lo, hi;
        internal Quaternion q, iq;
        internal float r;
        internal Rigidbody body;

        public Collider() { All.Add(this); Physics.Dirty(); }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t is not null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual void Shape(Transform t, Vector3 s) { }

        internal void Pose()
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            q = t.rotation; iq = Quaternion.Inverse(q);
            Shape(t, s);
            Vector3 h;
            if (kind == 0)
            {
                Vector3 x = q * new Vector3(e.x, 0, 0), y = q * new Vector3(0, e.y, 0), z = q * new Vector3(0, 0, e.z);
                h = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y),
                    Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                lo = c - h; hi = c + h;
            }
            else
            {
                h = new Vector3(r, r, r);
                lo = new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)) - h;
                hi = new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)) + h;
            }
            body = attachedRigidbody;
        }

        internal bool Near(Vector3 p, float pad) =>
            p.x >= lo.x - pad && p.y >= lo.y - pad && p.z >= lo.z - pad && p.x <= hi.x + pad && p.y <= hi.y + pad && p.z <= hi.z + pad;

        static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 Axis(int i, float s) => new Vector3(i == 0 ? s : 0, i == 1 ? s : 0, i == 2 ? s : 0);

        internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float d = Vector3.Dot(ab, ab);
            return d < 1e-12f ? a : a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / d, 0f, 1f);
        }

        // How deep a ball (p, rad) is inside this shape, and the way out (n).
        internal bool Depth(Vector3 p, float rad, out Vector3 n, out float depth)
        {
            if (kind == 0)
            {
                Vector3 l = iq * (p - c);
                Vector3 k = new Vector3(Math.Clamp(l.x, -e.x, e.x), Math.Clamp(l.y, -e.y, e.y), Math.Clamp(l.z, -e.z, e.z));
                Vector3 d = l - k;
                float m = d.magnitude;
                if (m > 1e-6f) { n = q * (d / m); depth = rad - m; return depth > 0f; }
                int best = 0; float gap = float.MaxValue;
                for (int i = 0; i < 3; i++) { float g = At(e, i) - Math.Abs(At(l, i)); if (g < gap) { gap = g; best = i; } }
                n = q * Axis(best, At(l, best) < 0 ? -1f : 1f);
                depth = rad + gap;
                return depth > 0f;
            }
            Vector3 o = OnSegment(p, a, b);
            Vector3 v = p - o;
            float dist = v.magnitude;
            n = dist > 1e-6f ? v / dist : Vector3.up;
            depth = r + rad - dist;
            return depth > 0f;
        }

        // Ray (unit direction) against the shape; a ray starting inside does not hit it.
        internal bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.zero;
            if (kind == 0)
            {
                Vector3 lo3 = iq * (o - c), ld = iq * d;
                if (Math.Abs(lo3.x) < e.x && Math.Abs(lo3.y) < e.y && Math.Abs(lo3.z) < e.z) return false;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int ax = -1; float sg = 0;
                for (int i = 0; i < 3; i++)
                {
                    float oi = At(lo3, i), di = At(ld, i), ei = At(e, i);
                    if (Math.Abs(di) < 1e-9f) { if (Math.Abs(oi) > ei) return false; continue; }
                    float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; ax = i; sg = di > 0 ? -1f : 1f; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (ax < 0 || tmin < 0) return false;
                t = tmin; n = q * Axis(ax, sg);
                return true;
            }
            if ((o - OnSegment(o, a, b)).sqrMagnitude < r * r) return false;
            bool hit = false; t = float.MaxValue;
            if (Ball(o, d, a, r, out float ta, out Vector3 na)) { hit = true; t = ta; n = na; }
            if (Ball(o, d, b, r, out float tb, out Vector3 nb) && tb < t) { hit = true; t = tb; n = nb; }
            Vector3 ab = b - a; float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = ab / len, oc = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), op = oc - u * Vector3.Dot(oc, u);
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(op, dp), qc = Vector3.Dot(op, op) - r * r;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0)
                {
                    float tc = (-qb - MathF.Sqrt(disc)) / qa;
                    float s = Vector3.Dot(oc + d * tc, u);
                    if (tc >= 0 && tc < t && s >= 0 && s <= len) { hit = true; t = tc; n = (op + dp * tc) / r; }
                }
            }
            return hit;
        }

        static bool Ball(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            if (cc < 0 || b > 0) return false;
            float disc = b * b - cc;
            if (disc < 0) return false;
            t = -b - MathF.Sqrt(disc);
            n = (m + d * t) / r;
            return true;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        internal override void Shape(Transform t, Vector3 s)
        {
            // The box is always centred on the transform's origin: this stub has no center
            // property, unlike Unity's BoxCollider, whose centre can be offset.
            kind = 0; c = t.position;
            e = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override void Shape(Transform t, Vector3 s)
        {
            kind = 2; c = t.TransformPoint(center);
            float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            r = radius * (direction == 0 ? Math.Max(s.y, s.z) : direction == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z));
            float half = Math.Max(0f, height * along * 0.5f - r);
            Vector3 u = q * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
            a = c + u * half; b = c - u * half;
        }
    }

    public partial class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        static readonly List<Collider> _live = new();
        static int _stamp = 1, _built, _frame = int.MinValue;

        // Queries see collider poses as of the last step or frame, as Unity's do.
        internal static void Dirty() => _stamp++;

        internal static List<Collider> Live()
        {
            if (Time.frameCount != _frame) { _frame = Time.frameCount; _stamp++; }
            if (_built == _stamp) return _live;
            _built = _stamp;
            Alive(Collider.All, _live);
            foreach (var c in _live) c.Pose();
            return _live;
        }

        static bool Counts(Collider c, int mask, QueryTriggerInteraction qt) =>
            c != null && (mask & (1 << c.gameObject.layer)) != 0 &&
            (!c.isTrigger || qt != QueryTriggerInteraction.Ignore);

        // Nearest hit, skipping the colliders of `skip`.
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction qt,
            out RaycastHit hit, Rigidbody skip = null)
        {
            hit = default;
            float len = direction.magnitude;
            if (len < 1e-9f) return false;
            Vector3 d = direction / len;
            float best = maxDistance;
            bool any = false;
            var live = Live();
            for (int i = 0; i < live.Count; i++)
            {
                var c = live[i];
                if (!Counts(c, mask, qt)) continue;
                if (skip is not null && ReferenceEquals(c.body, skip)) continue;
                if (!c.Ray(origin, d, out float t, out Vector3 n) || t > best) continue;
                best = t; any = true;
                hit = new RaycastHit { collider = c, distance = t, normal = n, point = origin + d * t };
            }
            return any;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Cast(origin, direction, maxDistance, layerMask, q, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q)
            => Cast(start, end - start, (end - start).magnitude, layerMask, q, out hitInfo);

        // Every hit along the ray, unsorted, up to the array's length.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, Il2CppStructArray<RaycastHit> results, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            float len = direction.magnitude;
            if (len < 1e-9f) return 0;
            Vector3 d = direction / len;
            int n = 0, cap = results.Length;
            var live = Live();
            for (int i = 0; i < live.Count && n < cap; i++)
            {
                var c = live[i];
                if (!Counts(c, layerMask, q) || !c.Ray(origin, d, out float t, out Vector3 nm) || t > maxDistance) continue;
                results[n++] = new RaycastHit { collider = c, distance = t, normal = nm, point = origin + d * t };
            }
            return n;
        }

        public static Il2CppReferenceArray<Collider> OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            var live = Live();
            for (int i = 0; i < live.Count; i++)
            {
                var c = live[i];
                if (Counts(c, layerMask, q) && c.Near(position, radius) && (c.Depth(position, radius, out _, out float dp) || dp >= 0f))
                    found.Add(c);
            }
            return found.ToArray();
        }
    }
}
