/*
 * Describes a car's visual meshes, body collision mesh and wheel collider settings as an asset,
 * and rebuilds a Car's hierarchy from them. UpdateCarFromMesh wipes the car's children and spawns
 * the main mesh with each wheel mesh under it. It then adds a convex MeshCollider body object and
 * a WheelColliders object holding one collider per side of each wheel pair. SpawnObject spawns
 * only the meshes and adds no colliders. The nested Suspension and Friction structs convert
 * implicitly to JointSpring and WheelFrictionCurve when they are assigned to a WheelCollider.
 */
using System;
using UnityEngine;

public class CarMesh : ScriptableObject
{
    /// <summary>
    /// The root object of the mesh
    /// </summary>
    public MeshDefinition mainMesh;
    /// <summary>
    /// The collision mesh for the hitbox
    /// </summary>
    public Mesh bodyMesh;
    /// <summary>
    /// Wheel meshes
    /// </summary>
    public WheelMeshPair[] wheelMeshes;
    /// <summary>
    /// Wheel colliders
    /// </summary>
    public WheelPair[] wheelColliders;
    
    /// <summary>
    /// Would you kindly set up the collider config to represent this configuration of wheels and collision?
    /// </summary>
    public void UpdateCarFromMesh(Car car)
    {
        car.carMesh = this;

        // Delete and regenerated mesh
        ObjectUtils.DestroyAllChildren(car.transform);
        // meshTransform must point at the new root, because the wheel meshes below are parented to
        // it rather than to the car.
        car.meshTransform = mainMesh.SpawnObject(car.transform);
        
        for(int i = 0; i<this.wheelMeshes.Length; i++)
        {
            this.wheelMeshes[i].left.SpawnObject(car.meshTransform);
            this.wheelMeshes[i].right.SpawnObject(car.meshTransform);
        }
        
        // Delete and regenerate collider geo
        GameObject colliderObject = new GameObject(this.bodyMesh.name);
        // Passing false for worldPositionStays puts the new object at the car's local origin
        // instead of keeping a world placement.
        colliderObject.transform.SetParent(car.transform, false);
        car.body = colliderObject;
        var meshCollider = colliderObject.AddComponent<MeshCollider>();
        // Unity allows only convex mesh colliders to sit on a non-kinematic rigidbody or collide
        // with other mesh colliders.
        meshCollider.convex = true;
        meshCollider.sharedMesh = bodyMesh;
        
        GameObject wheelsRoot = new GameObject("WheelColliders");
        wheelsRoot.transform.SetParent(car.transform, false);
        car.wheels = wheelsRoot;

        for (int i = 0; i < this.wheelColliders.Length; i++)
        {

            WheelPair pair = this.wheelColliders[i];
            GameObject wheelObject;

            // Names join side and index: left wheels get Wheel0 plus the pair index and right
            // wheels get Wheel1, so pair index 2 yields Wheel02 and Wheel12.
            wheelObject = new GameObject("Wheel0" + pair.index);
            wheelObject.transform.SetParent(wheelsRoot.transform, false);
            // The stored center places the wheel object itself, so SetWheelProperties is called
            // with ignoreCenter true and the collider's own center stays zero instead of being
            // offset twice.
            wheelObject.transform.localPosition = pair.left.center;
            pair.left.SetWheelProperties(wheelObject.AddComponent<WheelCollider>(), true);

            wheelObject = new GameObject("Wheel1" + pair.index);
            wheelObject.transform.SetParent(wheelsRoot.transform, false);
            wheelObject.transform.localPosition = pair.right.center;
            pair.right.SetWheelProperties(wheelObject.AddComponent<WheelCollider>(), true);
        }
    }
    
    /// <summary>
    /// Touches no Car and creates no colliders; the main mesh is spawned with a null parent and the
    /// wheel meshes go under it.
    /// </summary>
    public void SpawnObject()
    {
        if (mainMesh == null) return;

        Transform mesh = mainMesh.SpawnObject(null);

        for (int i = 0; i < this.wheelMeshes.Length; i++)
        {
            this.wheelMeshes[i].left.SpawnObject(mesh);
            this.wheelMeshes[i].right.SpawnObject(mesh);
        }
    }
    
    [Serializable]
    public class WheelMeshPair
    {
        public MeshDefinition left;
        public MeshDefinition right;
    }
    
    [Serializable]
    public class WheelProperties
    {
        public float mass;
        public float radius;
        public float wheelDampingRate;
        public float suspensionDistance;
        public float forceAppPointDistance;
        public Vector3 center;
        public Suspension suspensionSpring;
        public Friction forwardFriction;
        public Friction sidewaysFriction;

        /// <summary>
        /// Default settings for a new wheel entry. Forward grip peaks at slip 0.4 and falls to half
        /// by slip 0.8. Sideways grip peaks earlier at 0.2 and still keeps 0.75 at 0.5.
        /// </summary>
        public WheelProperties()
        {
            this.mass = 20f;
            this.radius = 0.5f;
            this.wheelDampingRate = 0.25f;
            this.suspensionDistance = 0.3f;
            this.forceAppPointDistance = 0f;
            this.center = Vector3.zero;

            // Configure suspension
            this.suspensionSpring = new Suspension()
            {
                spring = 35000f,
                damper = 4500f,
                targetPosition = 0.5f
            };

            // Configure forward friction
            this.forwardFriction = new Friction()
            {
                extremumSlip = 0.4f,
                extremumValue = 1.0f,
                asymptoteSlip = 0.8f,
                asymptoteValue = 0.5f,
                stiffness = 1f
            };

            // Configure sideways friction
            this.sidewaysFriction = new Friction()
            {
                extremumSlip = 0.2f,
                extremumValue = 1.0f,
                asymptoteSlip = 0.5f,
                asymptoteValue = 0.75f,
                stiffness = 1f
            };
        }

        /// <summary>
        /// Copies every setting from another wheel except center, which is replaced. The Suspension
        /// and Friction values are structs, so later edits to other do not change this copy.
        /// </summary>
        public WheelProperties(WheelProperties other, Vector3 center)
        {
            this.mass = other.mass;
            this.radius = other.radius;
            this.wheelDampingRate = other.wheelDampingRate;
            this.suspensionDistance = other.suspensionDistance;
            this.forceAppPointDistance = other.forceAppPointDistance;
            this.center = center;
            this.suspensionSpring = other.suspensionSpring;
            this.forwardFriction = other.forwardFriction;
            this.sidewaysFriction = other.sidewaysFriction;
        }

        /// <summary>
        /// With ignoreCenter true the collider center is zero, for callers that have already moved
        /// the wheel object to center.
        /// </summary>
        public void SetWheelProperties(WheelCollider c, bool ignoreCenter)
        {
            c.mass = this.mass;
            c.radius = this.radius;
            c.wheelDampingRate = this.wheelDampingRate;
            c.suspensionDistance = this.suspensionDistance;
            c.forceAppPointDistance = this.forceAppPointDistance;
            if (ignoreCenter)
            {
                c.center = Vector3.zero;
            }
            else
            {
                c.center = this.center;
            }
            c.suspensionSpring = this.suspensionSpring;
            c.forwardFriction = this.forwardFriction;
            c.sidewaysFriction = this.sidewaysFriction;
        }

        // These custom structs exist so we can serialize wheel collider configuration
        [Serializable]
        public struct Suspension
        {
            public float spring;
            public float damper;
            public float targetPosition;

            public Suspension(JointSpring s)
            {
                spring = s.spring;
                damper = s.damper;
                targetPosition = s.targetPosition;
            }

            /// <summary>
            /// Used when SetWheelProperties assigns suspensionSpring, copying spring, damper and
            /// targetPosition into a new JointSpring.
            /// </summary>
            public static implicit operator JointSpring(Suspension s)
            {
                return new JointSpring()
                {
                    spring = s.spring,
                    damper = s.damper,
                    targetPosition = s.targetPosition
                };
            }
        }

        [Serializable]
        public struct Friction
        {
            public float extremumSlip;
            public float extremumValue;
            public float asymptoteSlip;
            public float asymptoteValue;
            public float stiffness;

            public Friction(WheelFrictionCurve f)
            {
                extremumSlip = f.extremumSlip;
                extremumValue = f.extremumValue;
                asymptoteSlip = f.asymptoteSlip;
                asymptoteValue = f.asymptoteValue;
                stiffness = f.stiffness;
            }

            /// <summary>
            /// Same pattern for friction: assigning to forwardFriction or sidewaysFriction builds a
            /// new WheelFrictionCurve with all five values copied.
            /// </summary>
            public static implicit operator WheelFrictionCurve(Friction f)
            {
                return new WheelFrictionCurve()
                {
                    extremumSlip = f.extremumSlip,
                    extremumValue = f.extremumValue,
                    asymptoteSlip = f.asymptoteSlip,
                    asymptoteValue = f.asymptoteValue,
                    stiffness = f.stiffness
                };
            }
        }
    }
    
    [Serializable]
    public class WheelPair
    {
        /// <summary>
        /// The index becomes part of the wheel collider object names that UpdateCarFromMesh builds.
        /// </summary>
        public int index;
        public WheelProperties left;
        public WheelProperties right;
    }
}
