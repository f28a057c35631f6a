/*
 * Moves a tractor, a trailer and an optional hanger as kinematic bodies that follow the car until
 * a trigger hit turns them into free physics bodies. Before that, UpdateTransform poses the bodies
 * and meshes, and SetVelocity stores velocities to apply later. SpawnPhysics reparents the meshes
 * onto the bodies, enables wheels and colliders, and releases the bodies. OnDespawned undoes all
 * of this for reuse, restoring offsets captured in Awake and rebuilding hinge joints from
 * properties copied in Start.
 */
using UnityEngine;

[RequireComponent(typeof(Car))]
public class Truck : MonoBehaviour {

    /// <summary>
    /// Last velocities given by SetVelocity, applied only when physics spawns; the hanger gets its
    /// own velocity.
    /// </summary>
    Vector3 velocity;
    Vector3 hangerVelocity;
    
    public Rigidbody tractor;
    public Rigidbody trailer;
    public Transform tractorMesh;
    public Transform trailerMesh;
    public GameObject tractorWheels;
    public GameObject trailerWheels;
    public GameObject tractorColliders;
    public GameObject trailerColliders;
    public Transform hangerMesh;
    public Transform hangerConnector;
    public GameObject hangerShadow;
    public GameObject hangerWheels;
    public GameObject hangerColliders;
    public Rigidbody hanger;
    public float hangerLength = 16.0f;

    /// <summary>
    /// Local positions captured in Awake, used to place the bodies relative to the car's pose and
    /// to restore them on despawn.
    /// </summary>
    Vector3 mTractorOffset;
    Vector3 mTrailerOffset;
    Vector3 mHangerOffset;

    float mTractorPeakAltitude = 0.0f;
    float mTrailerPeakAltitude = 0.0f;
    float mHangerPeakAltitude = 0.0f;

    /// <summary>
    /// Joint settings copied in Start so OnDespawned can recreate a missing hinge; trailer settings
    /// are kept only when there is a hanger.
    /// </summary>
    HingeJointProperties mTractorJointProps;
    HingeJointProperties mTrailerJointProps;

	bool mHasSpawnedPhysics;
    Car mCar;

    public bool HasSpawnedPhysics => mHasSpawnedPhysics;

    void Awake() {
        mCar = GetComponent<Car>();

        mTractorOffset = tractor.transform.localPosition;
        mTrailerOffset = trailer.transform.localPosition;
        if (hanger != null) {
            mHangerOffset = hanger.transform.localPosition;
        }
    }

    void SetColliderLayer(int layer) {
        tractor.gameObject.layer = layer;
        trailer.gameObject.layer = layer;
        foreach (var c in tractorColliders.GetComponentsInChildren<Collider>()) {
            var goChild = c.gameObject;
            // Colliders on the wheel platform layer keep that layer; all other colliders take the
            // requested one.
            if(goChild.layer != Car.WheelPlatformLayer) {
                goChild.layer = layer;
            }
        }
        foreach (var c in trailerColliders.GetComponentsInChildren<Collider>()) {
            var goChild = c.gameObject;
            if (goChild.layer != Car.WheelPlatformLayer) {
                goChild.layer = layer;
            }
        }
        if (hanger != null) {
            hanger.gameObject.layer = layer;
            foreach (var c in hangerColliders.GetComponentsInChildren<Collider>()) {
                var goChild = c.gameObject;
                if (goChild.layer != Car.WheelPlatformLayer) {
                    goChild.layer = layer;
                }
            }
        }
    }
    
    void Start() {
        // A car that has already crashed at Start keeps its wheels and layers; any other car
        // starts in the kinematic state.
        if (!mCar.HasCrashed) {
            tractorWheels.SetActive(false);
            trailerWheels.SetActive(false);
            if (hangerWheels != null) {
                hangerWheels.SetActive(false);
            }
            SetColliderLayer(Car.KinematicLayer);
        }

        mTractorJointProps.CopyFromJoint(tractor.GetComponent<HingeJoint>());
        if (hanger != null) {
            mTrailerJointProps.CopyFromJoint(trailer.GetComponent<HingeJoint>());
        }
    }

    void OnSpawned()
    {
        tractorWheels.SetActive(false);
        trailerWheels.SetActive(false);
        if (hangerWheels != null) {
            hangerWheels.SetActive(false);
        }
        if (hangerShadow != null) {
            hangerShadow.SetActive(true);
        }
    }

    void OnDespawned()
    {
        // Returns every part to the pre-spawn state: meshes go back under the car mesh at their
        // offsets, bodies become kinematic on the kinematic layer, joints are restored, and peak
        // altitudes and the spawn flag are cleared so SpawnPhysics can run again.
        mCar.meshTransform.localPosition = Vector3.zero;
        tractorMesh.parent = mCar.meshTransform;
        tractorMesh.localPosition = mTractorOffset;
        tractorMesh.localRotation = Quaternion.identity;
        trailerMesh.parent = mCar.meshTransform;
        trailerMesh.localPosition = mTrailerOffset;
        trailerMesh.localRotation = Quaternion.identity;
        if (hangerMesh != null) {
            hangerMesh.parent = hangerConnector;
            hangerMesh.localPosition = Vector3.zero;
            hangerMesh.localRotation = Quaternion.identity;
        }
        tractor.isKinematic = true;
        trailer.isKinematic = true;
        if (hanger != null) {
            hanger.isKinematic = true;
        }
        SetColliderLayer(Car.KinematicLayer);
        tractor.transform.localPosition = mTractorOffset;
        tractor.transform.localRotation = Quaternion.identity;
        trailer.transform.localPosition = mTrailerOffset;
        trailer.transform.localRotation = Quaternion.identity;
        if (hanger != null) {
            hanger.transform.localPosition = mHangerOffset;
            hanger.transform.localRotation = Quaternion.identity;
        }
        // A hinge that is no longer present is added back with the copied settings and
        // reconnected: tractor to trailer, and trailer to hanger.
        if (tractor.GetComponent<HingeJoint>() == null) {
            HingeJoint j = tractor.gameObject.AddComponent<HingeJoint>();
            mTractorJointProps.SetToJoint(j);
            j.connectedBody = trailer;
        }
        if (hanger != null && trailer.GetComponent<HingeJoint>() == null) {
            HingeJoint j = trailer.gameObject.AddComponent<HingeJoint>();
            mTrailerJointProps.SetToJoint(j);
            j.connectedBody = hanger;
        }
        mTractorPeakAltitude = mTrailerPeakAltitude = mHangerPeakAltitude = 0.0f;
        mHasSpawnedPhysics = false;
    }

    public void UpdateTransform(Vector3 newPos, Quaternion rotation, Quaternion hangerRotation) {
        // Moves parts only while they are kinematic. For example, with newPos (10,0,0), identity
        // rotation and a trailer offset of (0,0,-8), the trailer goes to (10,0,-8).
        if (!mHasSpawnedPhysics) {
            trailer.MovePosition(newPos + rotation * mTrailerOffset);
            trailer.MoveRotation(rotation);
            tractor.MovePosition(newPos + rotation * mTractorOffset);
            tractor.MoveRotation(rotation);
            mCar.meshTransform.position = newPos;
            mCar.meshTransform.rotation = rotation;
            if (hanger != null) {
                // The hanger mesh, still under hangerConnector, takes the hanger rotation, and the
                // hanger body then copies its world pose.
                hangerMesh.rotation = hangerRotation;
                hanger.MovePosition(hangerMesh.position);
                hanger.MoveRotation(hangerMesh.rotation);
            }
        }
    }

    public void SetVelocity(Vector3 vel, Vector3 hangerVel) {
        velocity = vel;
        hangerVelocity = hangerVel;
    }

    public void OnTriggerEnter(Collider other)
    {
        // Decor and collectables do not trigger anything.
        if (other.gameObject.CompareTag(Tags.Decor) || other.gameObject.CompareTag(Tags.Collectable))
        {
            return;
        }

        if (other.attachedRigidbody != null) {
            Car opposingCar = other.attachedRigidbody.GetComponent<Car>();
            // Crashes an unshielded car with the squared magnitude of the velocity difference;
            // physics spawns for any other trigger, whether or not a car was hit.
            if (opposingCar != null && !opposingCar.HasShield) {
                opposingCar.Crash((opposingCar.ActualVelocity - mCar.ActualVelocity).sqrMagnitude);
            }
        }
        SpawnPhysics();
    }

    public void SpawnPhysics() {
        // This guard makes the spawn one-shot until OnDespawned clears the flag.
        if (mHasSpawnedPhysics) {
            return;
        }

        mHasSpawnedPhysics = true;

        // Reparent meshes
        tractorMesh.parent = tractor.transform;
        trailerMesh.parent = trailer.transform;
        tractorMesh.localPosition = Vector3.zero;
        tractorMesh.localRotation = Quaternion.identity;
        trailerMesh.localPosition = Vector3.zero;
        trailerMesh.localRotation = Quaternion.identity;
        if (hanger != null) {
            hangerMesh.parent = hanger.transform;
            hangerMesh.localPosition = Vector3.zero;
            hangerMesh.localRotation = Quaternion.identity;
        }

        // Activate physics
        tractorWheels.SetActive(true);
        trailerWheels.SetActive(true);
        if (hangerWheels != null) {
            hangerWheels.SetActive(true);
        }
        tractor.isKinematic = false;
        trailer.isKinematic = false;
        if (hanger != null) {
            hanger.isKinematic = false;
        }
        SetColliderLayer(Car.DefaultLayer);
        // Parts start moving with the stored velocities instead of from rest.
        tractor.velocity = velocity;
        trailer.velocity = velocity;
        if (hanger != null) {
            hanger.velocity = hangerVelocity;
        }
        if (mCar.wheelFrontLeft != null) {
            // The integer overload of Random.Range excludes the maximum, so steer angles fall
            // between -20 and 19.
            mCar.wheelFrontLeft.steerAngle = Random.Range(-20, 20);
        }
        if (mCar.wheelFrontRight != null) {
            mCar.wheelFrontRight.steerAngle = Random.Range(-20, 20);
        }
        if (hangerShadow != null) {
            hangerShadow.SetActive(false);
        }
    }

    public void UpdatePeakAltitude() {
        if (tractor != null) {
            // Running maxima start at 0, so a part that never rises above y = 0 records 0.
            mTractorPeakAltitude = Mathf.Max(mTractorPeakAltitude, tractor.position.y);
        }
        if (trailer != null) {
            mTrailerPeakAltitude = Mathf.Max(mTrailerPeakAltitude, trailer.position.y);
        }
        if (hanger != null) {
            mHangerPeakAltitude = Mathf.Max(mHangerPeakAltitude, hanger.position.y);
        }
    }
}
