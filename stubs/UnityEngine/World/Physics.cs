// Stand-in for Unity's physics (PhysX): Rigidbody, colliders, joints, physics data and queries.
// No full solver: bodies integrate velocity; overlapping shapes (oriented boxes, spheres) give
// trigger/collision events and the plainest contact response (see PhysicsWorld.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public PhysicMaterialCombine frictionCombine;
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public sealed class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] float m_AngularDrag = 0.05f;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] RigidbodyConstraints m_Constraints;
        [SerializeField] RigidbodyInterpolation m_Interpolate;
        [NonSerialized] internal Vector3 m_Velocity, m_AngularVelocity, m_LastPos, m_KinematicVelocity;
        [NonSerialized] internal bool m_Sleeping, m_HasLast, m_HasMovePos, m_HasMoveRot;
        [NonSerialized] internal Vector3 m_MovePos;
        [NonSerialized] internal Quaternion m_MoveRot;

        public Rigidbody() { PhysicsWorld.Add(this); }

        // A deactivated body leaves the physics scene: a pending kinematic move is dropped.
        void OnDisable() { m_HasMovePos = m_HasMoveRot = false; }

        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1E-07f); } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; WakeUp(); } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; m_HasLast = false; WakeUp(); } }
        public RigidbodyConstraints constraints { get { return m_Constraints; } set { m_Constraints = value; } }
        public RigidbodyInterpolation interpolation { get { return m_Interpolate; } set { m_Interpolate = value; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; WakeUp(); } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; WakeUp(); } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public bool IsSleeping() { return m_Sleeping; }
        public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public void WakeUp() { m_Sleeping = false; }

        // Velocity of the body at a world point (a kinematic body reports the speed it was moved at).
        internal Vector3 PointVelocity(Vector3 p)
        {
            Vector3 v = m_IsKinematic ? m_KinematicVelocity : m_Velocity;
            return m_IsKinematic ? v : v + Vector3.Cross(m_AngularVelocity, p - transform.position);
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint) { return PointVelocity(worldPoint); }

        public void MovePosition(Vector3 position)
        {
            // A non-kinematic body jumps to the new position at once here, whereas Unity moves it
            // during the next physics step, as it does for a kinematic one.
            if (m_IsKinematic) { m_MovePos = position; m_HasMovePos = true; }
            else transform.position = position;
        }
        public void MoveRotation(Quaternion rot)
        {
            if (m_IsKinematic) { m_MoveRot = rot; m_HasMoveRot = true; }
            else transform.rotation = rot;
        }

        static float Scale(ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Force: return Time.fixedDeltaTime / mass;
                case ForceMode.Acceleration: return Time.fixedDeltaTime;
                case ForceMode.Impulse: return 1f / mass;
                default: return 1f;
            }
        }
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_IsKinematic) return;
            m_Velocity += force * Scale(mode, m_Mass);
            WakeUp();
        }
        public void AddRelativeForce(Vector3 force) { AddForce(transform.TransformDirection(force), ForceMode.Force); }
        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }
        // The inertia tensor is taken as the mass about every axis.
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (m_IsKinematic) return;
            m_AngularVelocity += torque * Scale(mode, m_Mass);
            WakeUp();
        }
        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        }
        // The force falls off linearly to zero at the radius (radius 0: full force at any distance);
        // the upwards modifier lowers the explosion centre, lifting the push.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 d = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            float dist = (transform.position - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
            AddForce(d.sqrMagnitude > 1E-10f ? d.normalized * f : Vector3.up * f, mode);
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicMaterial m_Material;

        public Collider() { PhysicsWorld.Add(this); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public PhysicMaterial sharedMaterial { get { return m_Material; } set { m_Material = value; } }
        /// <summary>
        /// This is the same object as sharedMaterial here, whereas Unity's material getter hands
        /// out a copy owned by this collider.
        /// </summary>
        public PhysicMaterial material { get { return m_Material; } set { m_Material = value; } }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody r = t.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }
        // World-space box around the collider, from its local box and the transform.
        public Bounds bounds
        {
            get
            {
                Vector3 c, e;
                LocalBox(out c, out e);
                Transform t = transform;
                Vector3 min = t.TransformPoint(c), max = min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                Bounds b = new Bounds();
                b.SetMinMax(min, max);
                return b;
            }
        }
        internal virtual void LocalBox(out Vector3 center, out Vector3 extents) { center = Vector3.zero; extents = Vector3.one * 0.5f; }

    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        internal override void LocalBox(out Vector3 c, out Vector3 e) { c = m_Center; e = m_Size * 0.5f; }
    }

    public sealed class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        internal override void LocalBox(out Vector3 c, out Vector3 e) { c = m_Center; e = Vector3.one * m_Radius; }
    }

    public sealed class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] bool m_Convex;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public bool convex { get { return m_Convex; } set { m_Convex = value; } }
        // Without a mesh the collider is a unit box.
        internal override void LocalBox(out Vector3 c, out Vector3 e)
        {
            if (m_Mesh == null) { base.LocalBox(out c, out e); return; }
            c = m_Mesh.bounds.center;
            e = m_Mesh.bounds.extents;
        }
    }

    public struct JointSpring { public float spring; public float damper; public float targetPosition; }
    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
    }
    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }
    public struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float force { get; set; }
        public float forwardSlip { get; set; }
        public float sidewaysSlip { get; set; }
    }

    // Holds its settings; the ground under the wheel is found by a ray down from its centre.
    // Wheels take part in triggers and queries, not in collision contacts.
    public sealed class WheelCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_SuspensionDistance = 0.3f;
        [SerializeField] JointSpring m_SuspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        [SerializeField] float m_ForceAppPointDistance;
        [SerializeField] float m_Mass = 20f;
        [SerializeField] float m_WheelDampingRate = 0.25f;
        [SerializeField] WheelFrictionCurve m_ForwardFriction;
        [SerializeField] WheelFrictionCurve m_SidewaysFriction;
        [SerializeField] float m_BrakeTorque, m_SteerAngle;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float suspensionDistance { get { return m_SuspensionDistance; } set { m_SuspensionDistance = value; } }
        public JointSpring suspensionSpring { get { return m_SuspensionSpring; } set { m_SuspensionSpring = value; } }
        public float forceAppPointDistance { get { return m_ForceAppPointDistance; } set { m_ForceAppPointDistance = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float wheelDampingRate { get { return m_WheelDampingRate; } set { m_WheelDampingRate = value; } }
        public WheelFrictionCurve forwardFriction { get { return m_ForwardFriction; } set { m_ForwardFriction = value; } }
        public WheelFrictionCurve sidewaysFriction { get { return m_SidewaysFriction; } set { m_SidewaysFriction = value; } }
        public float brakeTorque { get { return m_BrakeTorque; } set { m_BrakeTorque = value; } }
        public float steerAngle { get { return m_SteerAngle; } set { m_SteerAngle = value; } }
        internal override void LocalBox(out Vector3 c, out Vector3 e) { c = m_Center; e = Vector3.one * m_Radius; }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            Transform t = transform;
            Rigidbody own = attachedRigidbody;
            Ray ray = new Ray(t.TransformPoint(m_Center), -t.up);
            RaycastHit best = new RaycastHit();
            float reach = m_SuspensionDistance + m_Radius * t.lossyScale.y, bestD = float.MaxValue;
            foreach (RaycastHit h in Physics.RaycastAll(ray.origin, ray.direction, reach))
            {
                if (h.collider.isTrigger || h.collider is WheelCollider || (own != null && h.collider.attachedRigidbody == own)) continue;
                if (h.distance < bestD) { bestD = h.distance; best = h; }
            }
            if (best.collider == null) return false;
            hit.collider = best.collider;
            hit.point = best.point;
            // The normal is always straight up here, the force is a quarter of the body's weight,
            // and both slips stay at zero; Unity reports the surface's normal, the suspension's
            // force and the tyre's slip.
            hit.normal = Vector3.up;
            hit.force = own != null ? own.mass * -Physics.gravity.y * 0.25f : 0f;
            return true;
        }
    }

    /// <summary>
    /// Only the settings are held: here no joint constrains its bodies or breaks at breakForce or
    /// breakTorque, as Unity's joints do. A live joint only keeps its own body and connectedBody
    /// from colliding, through PhysicsWorld.Connected.
    /// </summary>
    public class Joint : Component
    {
        [SerializeField] Rigidbody m_ConnectedBody;
        [SerializeField] Vector3 m_Axis = Vector3.right;
        [SerializeField] Vector3 m_Anchor;
        [SerializeField] float m_BreakForce = float.PositiveInfinity;
        [SerializeField] float m_BreakTorque = float.PositiveInfinity;

        public Joint() { PhysicsWorld.Add(this); }

        public Rigidbody connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
        public Vector3 axis { get { return m_Axis; } set { m_Axis = value; } }
        public Vector3 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public float breakForce { get { return m_BreakForce; } set { m_BreakForce = value; } }
        public float breakTorque { get { return m_BreakTorque; } set { m_BreakTorque = value; } }
    }

    public sealed class HingeJoint : Joint
    {
        [SerializeField] JointLimits m_Limits;
        [SerializeField] bool m_UseLimits;
        [SerializeField] JointSpring m_Spring;
        /// <summary>
        /// The limits and spring are held here but never applied, unlike Unity's hinge.
        /// </summary>
        public JointLimits limits { get { return m_Limits; } set { m_Limits = value; } }
        public bool useLimits { get { return m_UseLimits; } set { m_UseLimits = value; } }
        public JointSpring spring { get { return m_Spring; } set { m_Spring = value; } }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_This, m_Other;
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider thisCollider { get { return m_This; } }
        public Collider otherCollider { get { return m_Other; } }
    }

    public class Collision
    {
        internal Vector3 m_RelativeVelocity;
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts;

        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { Rigidbody r = rigidbody; return r != null ? r.transform : m_Collider.transform; } }
        public GameObject gameObject { get { Rigidbody r = rigidbody; return r != null ? r.gameObject : m_Collider.gameObject; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public struct RaycastHit
    {
        Collider m_Collider;
        internal RaycastHit(Collider c, Vector3 point, float distance, Vector3 normal)
        {
            m_Collider = c;
            this.point = point;
            this.distance = distance;
            this.normal = normal;
        }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { Rigidbody r = rigidbody; return r != null ? r.transform : m_Collider != null ? m_Collider.transform : null; } }
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool any = false;
            foreach (RaycastHit h in RaycastAll(origin, direction, maxDistance, layerMask))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Rays are tested against each collider's world bounds rather than its shape, so a
            // sphere or a rotated box is hit on the face of its axis-aligned box, unlike in Unity.
            return PhysicsWorld.Cast(new Ray(origin, direction), 0f, maxDistance, layerMask);
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
        }
        // The capsule is swept as the box around it.
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return PhysicsWorld.Cast(new Ray(point1, direction), radius, maxDistance, layerMask, point2 - point1);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            // This also tests only world bounds: a collider counts when the closest point of its
            // box lies within the radius, even if its real shape is farther away.
            return PhysicsWorld.Overlap(position, radius, layerMask);
        }
    }
}
