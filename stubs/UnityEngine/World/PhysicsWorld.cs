// Stand-in for Unity's physics scene (PhysX): the fixed step that integrates bodies, finds
// overlapping world boxes, tests their real shapes (oriented boxes, spheres), answers with the
// plainest contact response and sends the trigger/collision messages; also the queries behind
// Physics.* (on the world boxes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly List<Joint> s_Joints = new List<Joint>();
        static Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();
        static Dictionary<long, Contact> s_Next = new Dictionary<long, Contact>();

        class Contact { public Collider a, b; public bool trigger; public Vector3 point, normal, relVel; }
        // World box (broad phase) and real shape: a sphere (radius e.x) or a box with centre,
        // axes and half-sizes.
        struct Shape { public Collider c; public Rigidbody r; public Vector3 min, max, center, ax, ay, az, e; public bool dyn, sphere; }
        static Shape[] s_Shapes = new Shape[64];
        static readonly Vector3[] s_Axes = new Vector3[15];

        static void Hook() { Engine.PhysicsStep = Step; }
        internal static void Add(Collider c) { s_Colliders.Add(c); Hook(); }
        internal static void Add(Rigidbody r) { s_Bodies.Add(r); Hook(); }
        internal static void Add(Joint j) { s_Joints.Add(j); }

        static bool Live(Component c) { return c.gameObject != null && c.gameObject.activeInHierarchy; }

        static void Step(float dt)
        {
            s_Colliders.RemoveAll(x => x == null);
            s_Bodies.RemoveAll(x => x == null);
            s_Joints.RemoveAll(x => x == null);
            foreach (Rigidbody r in s_Bodies.ToArray())
                if (r != null && Live(r)) Integrate(r, dt);
                else if (r != null) r.m_HasLast = false;

            // World boxes of the live colliders; moving ones (with a body) first.
            int n = 0, moving = 0;
            for (int pass = 0; pass < 2; pass++)
                foreach (Collider c in s_Colliders)
                {
                    if (!c.enabled || !Live(c)) continue;
                    Rigidbody r = c.attachedRigidbody;
                    if ((r != null) != (pass == 0)) continue;
                    if (n == s_Shapes.Length) Array.Resize(ref s_Shapes, n * 2);
                    Bounds b = c.bounds;
                    s_Shapes[n] = new Shape { c = c, r = r, min = b.min, max = b.max, dyn = r != null && !r.isKinematic };
                    Orient(ref s_Shapes[n++]);
                    if (pass == 0) moving++;
                }

            for (int i = 0; i < moving; i++)
                for (int j = i + 1; j < n; j++)
                    Test(ref s_Shapes[i], ref s_Shapes[j], dt);

            // Messages: enter/stay for this step's pairs, exit for last step's that ended.
            var old = s_Contacts;
            s_Contacts = s_Next;
            s_Next = old;
            foreach (var kv in s_Contacts)
                Deliver(kv.Value, old.ContainsKey(kv.Key) ? "Stay" : "Enter");
            foreach (var kv in old)
                if (!s_Contacts.ContainsKey(kv.Key)) Deliver(kv.Value, "Exit");
            old.Clear();
        }

        static void Integrate(Rigidbody r, float dt)
        {
            Transform t = r.transform;
            if (r.isKinematic)
            {
                if (r.m_HasMovePos) { t.position = r.m_MovePos; r.m_HasMovePos = false; }
                if (r.m_HasMoveRot) { t.rotation = r.m_MoveRot; r.m_HasMoveRot = false; }
                Vector3 p = t.position;
                r.m_KinematicVelocity = r.m_HasLast ? (p - r.m_LastPos) / dt : Vector3.zero;
                r.m_LastPos = p;
                r.m_HasLast = true;
                return;
            }
            r.m_HasLast = false;
            if (r.m_Sleeping) return;
            Vector3 v = r.m_Velocity, w = r.m_AngularVelocity;
            if (r.useGravity) v += Physics.gravity * dt;
            v *= Mathf.Max(0f, 1f - r.drag * dt);
            w *= Mathf.Max(0f, 1f - r.angularDrag * dt);
            RigidbodyConstraints k = r.constraints;
            if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            if (w.magnitude > 7f) w = w.normalized * 7f;   // Unity's default maxAngularVelocity
            r.m_Velocity = v;
            r.m_AngularVelocity = w;
            if (v != Vector3.zero) t.position += v * dt;
            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 1E-05f) t.rotation = Quaternion.AngleAxis(angle, w.normalized) * t.rotation;
        }

        static bool Connected(Rigidbody a, Rigidbody b)
        {
            foreach (Joint j in s_Joints)
            {
                if (!Live(j)) continue;
                Rigidbody own = j.GetComponent<Rigidbody>(), other = j.connectedBody;
                if ((own == a && other == b) || (own == b && other == a)) return true;
            }
            return false;
        }

        static float Friction(Collider c)
        {
            PhysicMaterial m = c.sharedMaterial;
            return m != null ? m.dynamicFriction : 0.6f;
        }

        static void Test(ref Shape A, ref Shape B, float dt)
        {
            if (A.r == B.r) return;
            bool trigger = A.c.isTrigger || B.c.isTrigger;
            if (!trigger && (!(A.dyn || B.dyn) || A.c is WheelCollider || B.c is WheelCollider)) return;
            if ((A.r == null || A.r.m_Sleeping) && (B.r == null || B.r.m_Sleeping)) return;
            if (A.min.x >= B.max.x || B.min.x >= A.max.x || A.min.y >= B.max.y || B.min.y >= A.max.y
                || A.min.z >= B.max.z || B.min.z >= A.max.z) return;
            if (!trigger && A.r != null && B.r != null && Connected(A.r, B.r)) return;
            Vector3 normal;
            float d, mid;
            if (!Overlap(ref A, ref B, out normal, out d, out mid)) return;

            // The middle of the world boxes' overlap, moved along the normal into the middle of
            // the shapes' overlap.
            Vector3 point = (Vector3.Max(A.min, B.min) + Vector3.Min(A.max, B.max)) * 0.5f;
            point += normal * (mid - Vector3.Dot(point, normal));
            Vector3 va = A.r != null ? A.r.PointVelocity(point) : Vector3.zero;
            Vector3 vb = B.r != null ? B.r.PointVelocity(point) : Vector3.zero;
            s_Next[Key(A.c, B.c)] = new Contact { a = A.c, b = B.c, trigger = trigger, point = point, normal = normal, relVel = vb - va };
            if (trigger) return;

            // Two moving bodies meet with no bounce and no friction here, unlike Unity's
            // material-based response. When they are closing, both take the mass-weighted common
            // normal speed. For example, masses 1 and 3 at normal speeds -2 and 2 are closing (-4
            // < 0), so common = (1·-2 + 3·2)/4 = 1, and both end up at 1.
            if (A.dyn && B.dyn)
            {
                float ma = A.r.mass, mb = B.r.mass, m = ma + mb;
                A.r.transform.position += normal * (d * mb / m);
                B.r.transform.position -= normal * (d * ma / m);
                float na = Vector3.Dot(A.r.m_Velocity, normal), nb = Vector3.Dot(B.r.m_Velocity, normal);
                if (na - nb < 0f)
                {
                    float common = (ma * na + mb * nb) / m;
                    A.r.m_Velocity += normal * (common - na);
                    B.r.m_Velocity += normal * (common - nb);
                }
                Shift(ref A, normal * (d * mb / m));
                Shift(ref B, -normal * (d * ma / m));
            }
            else if (A.dyn) { PushOut(A.r, vb, normal, d, 0.5f * (Friction(A.c) + Friction(B.c)), dt); Shift(ref A, normal * d); }
            else { PushOut(B.r, va, -normal, d, 0.5f * (Friction(A.c) + Friction(B.c)), dt); Shift(ref B, -normal * d); }
        }

        static void Shift(ref Shape s, Vector3 by) { s.min += by; s.max += by; s.center += by; }

        // The collider's local box under its transform's rotation and scale (a sphere: its
        // radius times the largest scale).
        static void Orient(ref Shape s)
        {
            Transform t = s.c.transform;
            Vector3 c, e, k = t.lossyScale;
            s.c.LocalBox(out c, out e);
            Quaternion q = t.rotation;
            s.center = t.TransformPoint(c);
            s.ax = q * Vector3.right;
            s.ay = q * Vector3.up;
            s.az = q * Vector3.forward;
            s.e = new Vector3(Mathf.Abs(e.x * k.x), Mathf.Abs(e.y * k.y), Mathf.Abs(e.z * k.z));
            s.sphere = s.c is SphereCollider;
            if (s.sphere) s.e.x = Mathf.Max(s.e.x, Mathf.Max(s.e.y, s.e.z));
        }

        static Vector3 Axis(ref Shape s, int i) { return i == 0 ? s.ax : i == 1 ? s.ay : s.az; }

        // Half the shape's extent along a unit axis.
        static float Reach(ref Shape s, Vector3 l)
        {
            if (s.sphere) return s.e.x;
            return Mathf.Abs(s.e.x * Vector3.Dot(s.ax, l)) + Mathf.Abs(s.e.y * Vector3.Dot(s.ay, l)) + Mathf.Abs(s.e.z * Vector3.Dot(s.az, l));
        }

        // Separating-axis test: two boxes on their 15 axes; a sphere on the box's axes and the
        // line from the box's nearest point; two spheres on the line between them. When nothing
        // separates them: the axis of least overlap (pointing from B towards A), the overlap and
        // its middle along that axis.
        static bool Overlap(ref Shape A, ref Shape B, out Vector3 normal, out float depth, out float mid)
        {
            normal = Vector3.zero;
            depth = float.MaxValue;
            mid = 0f;
            int n = 0;
            if (A.sphere && B.sphere) s_Axes[n++] = (A.center - B.center).magnitude < 1E-03f ? Vector3.up : A.center - B.center;
            else if (A.sphere || B.sphere)
            {
                Shape box = A.sphere ? B : A;
                Vector3 p = A.sphere ? A.center : B.center, q = box.center;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 u = s_Axes[n++] = Axis(ref box, i);
                    q += u * Mathf.Clamp(Vector3.Dot(p - box.center, u), -box.e[i], box.e[i]);
                }
                s_Axes[n++] = p - q;
            }
            else
            {
                for (int i = 0; i < 3; i++) { s_Axes[n++] = Axis(ref A, i); s_Axes[n++] = Axis(ref B, i); }
                for (int i = 0; i < 9; i++) s_Axes[n++] = Vector3.Cross(Axis(ref A, i / 3), Axis(ref B, i % 3));
            }
            for (int i = 0; i < n; i++)
            {
                Vector3 l = s_Axes[i];
                float len = l.magnitude;
                if (len < 1E-04f) continue;   // parallel edges, or a centre on the box: other axes decide
                l /= len;
                float pa = Vector3.Dot(A.center, l), pb = Vector3.Dot(B.center, l), ra = Reach(ref A, l), rb = Reach(ref B, l);
                float o = ra + rb - Mathf.Abs(pa - pb);
                if (o <= 0f) return false;
                if (o >= depth) continue;
                float sign = pa >= pb ? 1f : -1f;
                depth = o;
                normal = l * sign;
                mid = sign * 0.5f * (Mathf.Max(pa - ra, pb - rb) + Mathf.Min(pa + ra, pb + rb));
            }
            return true;
        }

        // A body against something immovable (static or kinematic, moving at vo): out of it, no
        // speed into it, slowed along it by friction.
        static void PushOut(Rigidbody r, Vector3 vo, Vector3 normal, float depth, float friction, float dt)
        {
            r.transform.position += normal * depth;
            Vector3 v = r.m_Velocity - vo;
            float vn = Vector3.Dot(v, normal);
            Vector3 vt = v - normal * vn;
            float loss = friction * Mathf.Max(0f, -vn);
            vt = vt.magnitude <= loss ? Vector3.zero : vt - vt.normalized * loss;
            r.m_Velocity = vo + vt + normal * Mathf.Max(0f, vn);
            r.m_AngularVelocity *= 1f - Mathf.Clamp01(friction * 5f * dt);
        }

        static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) { int z = x; x = y; y = z; }
            return ((long)x << 32) | (uint)y;
        }

        static void Deliver(Contact ct, string phase)
        {
            if (ct.a == null || ct.b == null) return;
            if (ct.trigger)
            {
                Send(ct.a, "OnTrigger" + phase, ct.b);
                Send(ct.b, "OnTrigger" + phase, ct.a);
                return;
            }
            Send(ct.a, "OnCollision" + phase, MakeCollision(ct.a, ct.b, ct.point, ct.normal, ct.relVel));
            Send(ct.b, "OnCollision" + phase, MakeCollision(ct.b, ct.a, ct.point, -ct.normal, -ct.relVel));
        }

        static Collision MakeCollision(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 relVel)
        {
            var c = new Collision { m_Collider = other, m_RelativeVelocity = relVel };
            // Each collision carries exactly one contact point here, whereas Unity may report
            // several.
            c.m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = normal, m_This = self, m_Other = other } };
            return c;
        }

        // To the collider's object and, when different, its body's object (as Unity does).
        static void Send(Collider c, string message, object arg)
        {
            GameObject go = c.gameObject;
            Rigidbody r = c.attachedRigidbody;
            if (go != null) Engine.SendMessage(go, message, arg);
            if (r != null && r.gameObject != go && r.gameObject != null) Engine.SendMessage(r.gameObject, message, arg);
        }

        static bool InMask(Collider c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

        // Ray (or a box of half-size radius swept along it, spanning extra) against the world boxes.
        internal static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int mask, Vector3 extra = default(Vector3))
        {
            var hits = new List<RaycastHit>();
            Vector3 grow = Vector3.one * radius + new Vector3(Mathf.Abs(extra.x), Mathf.Abs(extra.y), Mathf.Abs(extra.z)) * 0.5f;
            Ray r = new Ray(ray.origin + extra * 0.5f, ray.direction);
            foreach (Collider c in s_Colliders)
            {
                if (c == null || !c.enabled || !Live(c) || !InMask(c, mask)) continue;
                Bounds b = c.bounds;
                b.extents += grow;
                float d;
                if (b.Contains(r.origin)) { if (radius <= 0f) continue; d = 0f; }
                else if (!RayBox(r, b.min, b.max, out d) || d > maxDistance) continue;
                // The hit normal always points back against the ray rather than being the surface
                // normal that Unity reports. The point and distance are where the ray enters the
                // grown world box, or the origin at distance 0 for a sweep that starts inside it.
                hits.Add(new RaycastHit(c, ray.GetPoint(d), d, -ray.direction));
            }
            return hits.ToArray();
        }

        // Slab test: distance along the ray to where it enters the box.
        static bool RayBox(Ray ray, Vector3 min, Vector3 max, out float enter)
        {
            float near = 0f, far = float.PositiveInfinity;
            enter = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], dir = ray.direction[i];
                if (Mathf.Abs(dir) < 1E-08f) { if (o < min[i] || o > max[i]) return false; continue; }
                float t1 = (min[i] - o) / dir, t2 = (max[i] - o) / dir;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                near = Mathf.Max(near, t1);
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            enter = near;
            return true;
        }

        internal static Collider[] Overlap(Vector3 p, float radius, int mask)
        {
            var list = new List<Collider>();
            foreach (Collider c in s_Colliders)
            {
                if (c == null || !c.enabled || !Live(c) || !InMask(c, mask)) continue;
                Bounds b = c.bounds;
                Vector3 q = Vector3.Min(Vector3.Max(p, b.min), b.max);
                if ((q - p).sqrMagnitude <= radius * radius) list.Add(c);
            }
            return list.ToArray();
        }
    }
}
