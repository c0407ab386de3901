// Stand-in for Unity physics: Rigidbody, Joint, SpringJoint, ConfigurableJoint and the step
// (Physics.Simulate) that host/ runs each fixed frame. Written from the callers in src/ and host/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> All = new();
        internal Vector3 dv, dw, shift;
        Vector3 _to; Quaternion _toRot; bool _hasTo, _hasToRot, _moved;

        public Rigidbody() { All.Add(this); }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Always the body's origin, unlike Unity, which derives the centre of mass from the
        /// attached colliders unless it is set; so impulses, spin and point velocities here all
        /// turn about the transform's position.
        /// </summary>
        public Vector3 worldCenterOfMass => position;
        internal float W => isKinematic || mass <= 0f ? 0f : 1f / mass;
        // Rough inertia: a solid ball of 0.5 m radius.
        internal float IW => W * 10f;

        // Forces wait for the next step, as in Unity.
        public void AddForce(Vector3 force, ForceMode mode) => dv += mode == ForceMode.Impulse ? force * W : force;

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            Vector3 tq = Vector3.Cross(position - worldCenterOfMass, force) * 10f;
            dw += mode == ForceMode.Impulse ? tq * W : tq;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        // Kinematic bodies get there in the next step (their velocity follows); others move at once.
        public void MovePosition(Vector3 position)
        {
            if (isKinematic) { _to = position; _hasTo = true; }
            else this.position = position;
        }
        public void MoveRotation(Quaternion rot)
        {
            if (isKinematic) { _toRot = rot; _hasToRot = true; }
            else rotation = rot;
        }

        internal void Kinematic(float dt)
        {
            if (_hasTo) { velocity = (_to - position) / dt; position = _to; }
            else if (_moved) velocity = Vector3.zero;
            _moved = _hasTo;
            if (_hasToRot) rotation = _toRot;
            _hasTo = _hasToRot = false;
        }

        // Velocity and spin change from an impulse at a world point.
        internal void Impulse(Vector3 j, Vector3 at)
        {
            velocity += j * W;
            angularVelocity += Vector3.Cross(at - worldCenterOfMass, j) * IW;
        }
    }

    public partial class Joint : Component
    {
        internal static readonly List<Joint> All = new();
        internal bool configured;
        public Joint() { All.Add(this); }
        public Vector3 anchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public Vector3 connectedAnchor { get; set; }
        public Rigidbody connectedBody { get; set; }
        public bool enableCollision { get; set; }

        internal Rigidbody Body => gameObject.GetComponent<Rigidbody>();
        internal Vector3 Other(Rigidbody cb) => cb != null ? cb.transform.TransformPoint(connectedAnchor) : connectedAnchor;

        internal void Configure(Rigidbody body)
        {
            if (configured) return;
            configured = true;
            if (!autoConfigureConnectedAnchor) return;
            Vector3 w = body.transform.TransformPoint(anchor);
            var cb = connectedBody;
            connectedAnchor = cb != null ? cb.transform.InverseTransformPoint(w) : w;
        }

        internal virtual void Pull(Rigidbody body, float dt) { }
        internal virtual void Hold(Rigidbody body, float dt) { }
    }

    // Pulls the anchor toward the connected point only outside [minDistance, maxDistance] (+ Tolerance).
    public partial class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        const float Tolerance = 0.025f;

        internal override void Pull(Rigidbody a, float dt)
        {
            var cb = connectedBody;
            Vector3 pa = a.transform.TransformPoint(anchor), pb = Other(cb);
            Vector3 d = pb - pa;
            float len = d.magnitude;
            float ex = len > maxDistance + Tolerance ? len - maxDistance : len < minDistance - Tolerance ? len - minDistance : 0f;
            if (ex == 0f || len < 1e-6f) return;
            Vector3 n = d / len;
            float wb = cb != null ? cb.W : 0f, w = a.W + wb;
            if (w <= 0f) return;
            Vector3 vb = cb != null ? cb.GetPointVelocity(pb) : Vector3.zero;
            float rel = Vector3.Dot(vb - a.GetPointVelocity(pa), n), m = 1f / w;
            // Implicit spring-damper: stays stable however stiff the spring is.
            float j = m * dt * (damper * rel + spring * (ex + dt * rel)) / (m + dt * damper + dt * dt * spring);
            a.Impulse(n * j, pa);
            if (wb > 0f) cb.Impulse(-n * j, pb);
        }
    }

    // Locked linear motions hold the anchor on the connected point; locked angular ones hold the rotation.
    public partial class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        Quaternion _rel; bool _hasRel;

        internal override void Hold(Rigidbody a, float dt)
        {
            var cb = connectedBody;
            float wb = cb != null ? cb.W : 0f, w = a.W + wb;
            if (w <= 0f) return;
            // Angular locks act only when all three axes are locked, and then they pin the
            // rotation relative to the connected body to the one captured on the first Hold; Unity
            // locks each angular axis on its own, so a partial angular lock does nothing here.
            if (angularXMotion == ConfigurableJointMotion.Locked && angularYMotion == ConfigurableJointMotion.Locked
                && angularZMotion == ConfigurableJointMotion.Locked)
            {
                Quaternion rb = cb != null ? cb.rotation : Quaternion.identity;
                if (!_hasRel) { _rel = Quaternion.Inverse(rb) * a.rotation; _hasRel = true; }
                a.rotation = rb * _rel;
                a.angularVelocity = cb != null ? cb.angularVelocity : Vector3.zero;
            }
            Vector3 pa = a.transform.TransformPoint(anchor), pb = Other(cb);
            Vector3 err = Locked(a, pb - pa);
            Vector3 vb = cb != null ? cb.GetPointVelocity(pb) : Vector3.zero;
            Vector3 dvel = Locked(a, vb - a.GetPointVelocity(pa));
            a.position += err * (a.W / w);
            a.velocity += dvel * (a.W / w);
            if (wb > 0f) { cb.position -= err * (wb / w); cb.velocity -= dvel * (wb / w); }
        }

        // The part of v along the joint's locked axes (the body's own x, y, z).
        Vector3 Locked(Rigidbody a, Vector3 v)
        {
            if (xMotion == ConfigurableJointMotion.Locked && yMotion == ConfigurableJointMotion.Locked
                && zMotion == ConfigurableJointMotion.Locked) return v;
            Quaternion q = a.rotation;
            Vector3 o = Vector3.zero;
            if (xMotion == ConfigurableJointMotion.Locked) { var u = q * Vector3.right; o += u * Vector3.Dot(v, u); }
            if (yMotion == ConfigurableJointMotion.Locked) { var u = q * Vector3.up; o += u * Vector3.Dot(v, u); }
            if (zMotion == ConfigurableJointMotion.Locked) { var u = q * Vector3.forward; o += u * Vector3.Dot(v, u); }
            return o;
        }
    }

    public partial class Physics
    {
        /// <summary>
        /// Friction, angular drag and the spin cap are fixed for every body here; 0.05 and 7 match
        /// Unity's per-body defaults, but Unity lets each Rigidbody change them and takes friction
        /// from the colliders' physic materials.
        /// </summary>
        const float Friction = 0.6f, AngularDrag = 0.05f, MaxSpin = 7f;
        static readonly List<Rigidbody> _bodies = new();
        static readonly List<Joint> _joints = new();

        static bool Active(Component c) => c != null && c.gameObject != null && c.gameObject.activeInHierarchy;

        // Drops the destroyed from `all`; `active` gets the rest that are active.
        static void Alive<T>(List<T> all, List<T> active) where T : Component
        {
            all.RemoveAll(c => c == null);
            active.Clear();
            foreach (var c in all) if (Active(c)) active.Add(c);
        }

        // One fixed step: forces, springs, motion, contacts, then locked joints.
        public static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            Alive(Rigidbody.All, _bodies);
            foreach (var rb in _bodies) if (rb.isKinematic) rb.Kinematic(dt);
            _bodies.RemoveAll(rb => rb.isKinematic);
            foreach (var rb in _bodies)
            {
                rb.velocity = rb.velocity + (rb.useGravity ? gravity : Vector3.zero) * dt + rb.dv;
                Vector3 av = (rb.angularVelocity + rb.dw) * Math.Clamp(1f - AngularDrag * dt, 0f, 1f);
                rb.angularVelocity = av.magnitude > MaxSpin ? av.normalized * MaxSpin : av;
                rb.dv = rb.dw = Vector3.zero;
            }

            Alive(Joint.All, _joints);
            foreach (var j in _joints)
            {
                var b = j.Body;
                if (b == null) continue;
                j.Configure(b);
                if (!b.isKinematic) j.Pull(b, dt);
            }

            var live = Live();
            for (int i = 0; i < _bodies.Count; i++)
            {
                var rb = _bodies[i];
                Vector3 from = rb.worldCenterOfMass, step = rb.velocity * dt;
                // Every body sweeps its centre ahead once a step would move it more than 0.1 m,
                // unlike Unity, whose default Discrete collision detection does no sweep at all.
                float go = step.magnitude;
                // A fast body stops at the first solid thing it would pass through.
                if (go > 0.1f && Cast(from, step, go, -1, QueryTriggerInteraction.Ignore, out var hit, rb) && !Apart(rb, hit.collider.body))
                {
                    step = step * ((hit.distance - 0.02f) / go);
                    float vn = Vector3.Dot(rb.velocity, hit.normal);
                    if (vn < 0f) rb.velocity -= hit.normal * vn;
                }
                rb.position += step;
                Vector3 w = rb.angularVelocity;
                float ang = w.magnitude * dt;
                if (ang > 1e-7f)
                {
                    Vector3 c0 = rb.worldCenterOfMass;
                    rb.rotation = Quaternion.AngleAxis(ang * Mathf.Rad2Deg, w) * rb.rotation;
                    rb.position += c0 - rb.worldCenterOfMass;
                }
                rb.shift = Vector3.zero;
            }
            for (int i = 0; i < live.Count; i++) if (live[i].body is not null) live[i].Pose();

            for (int i = 0; i < live.Count; i++)
            {
                var c = live[i];
                var rb = c.body;
                if (rb is null || c.isTrigger || rb.isKinematic || !Active(rb)) continue;
                Contacts(c, rb, live);
            }
            for (int i = 0; i < _bodies.Count; i++)
            {
                var rb = _bodies[i];
                if (rb.shift.sqrMagnitude > 0f) rb.position += rb.shift;
                rb.shift = Vector3.zero;
            }

            for (int i = 0; i < _joints.Count; i++)
            {
                var j = _joints[i];
                if (j == null) continue;
                var b = j.Body;
                if (b != null && !b.isKinematic) j.Hold(b, dt);
            }
            Dirty();
        }

        // True when a joint between the two bodies turns their collisions off.
        static bool Apart(Rigidbody a, Rigidbody b)
        {
            if (b is null) return false;
            for (int i = 0; i < _joints.Count; i++)
            {
                var j = _joints[i];
                if (j == null || j.enableCollision) continue;
                var jb = j.Body; var cb = j.connectedBody;
                if ((jb == a && cb == b) || (jb == b && cb == a)) return true;
            }
            return false;
        }

        // Pushes one collider of a moving body out of every solid collider of something else.
        static void Contacts(Collider c, Rigidbody rb, List<Collider> live)
        {
            int probes = c.kind == 0 ? 9 : 5;
            bool touched = false;
            for (int p = 0; p < probes; p++)
            {
                Vector3 at; float rad;
                if (c.kind == 0)
                {
                    if (p == 8) { at = c.c; rad = Math.Min(c.e.x, Math.Min(c.e.y, c.e.z)); }
                    else { at = c.c + c.q * new Vector3((p & 1) != 0 ? c.e.x : -c.e.x, (p & 2) != 0 ? c.e.y : -c.e.y, (p & 4) != 0 ? c.e.z : -c.e.z); rad = 0f; }
                }
                else { at = Vector3.Lerp(c.a, c.b, p / (float)(probes - 1)); rad = c.r; }
                for (int i = 0; i < live.Count; i++)
                {
                    var o = live[i];
                    var ob = o.body;
                    if (ReferenceEquals(o, c) || ReferenceEquals(ob, rb) || o.isTrigger) continue;
                    Vector3 off = ob is not null ? ob.shift : Vector3.zero;
                    Vector3 pt = at + rb.shift - off;
                    if (!o.Near(pt, rad)) continue;
                    if (!o.Depth(pt, rad, out Vector3 n, out float depth)) continue;
                    if (o == null || (ob is not null && (!Active(ob) || Apart(rb, ob)))) continue;
                    float wa = rb.W, wo = ob is not null ? ob.W : 0f;
                    if (wa + wo <= 0f) continue;
                    float share = wa / (wa + wo);
                    touched = true;
                    rb.shift += n * (depth * share);
                    if (wo > 0f) ob.shift -= n * (depth * (1f - share));
                    Vector3 vo = ob is not null ? ob.GetPointVelocity(pt) : Vector3.zero;
                    Vector3 rel = rb.velocity - vo;
                    float vn = Vector3.Dot(rel, n);
                    if (vn >= 0f) continue;
                    float j = -vn / (wa + wo);
                    rb.velocity += n * (j * wa);
                    if (wo > 0f) ob.velocity -= n * (j * wo);
                    // Friction takes off up to Friction * the stopped speed along the surface.
                    Vector3 vt = rel - n * vn;
                    float slide = vt.magnitude, drop = Friction * -vn;
                    if (slide < 1e-6f) continue;
                    Vector3 cut = vt * (Math.Min(slide, drop) / slide);
                    rb.velocity -= cut * share;
                    if (wo > 0f) ob.velocity += cut * (1f - share);
                }
            }
            // Contacts here change only linear velocity and then damp spin by a tenth; in Unity,
            // contact impulses act at the contact points and so can also turn the body.
            if (touched) rb.angularVelocity *= 0.9f;
        }
    }
}
