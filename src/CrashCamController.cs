/*
 * Moves a camera transform around a crash. LateUpdate eases the camera toward targetPos once one
 * is set, and while crashStarted it backs away from the followed target when closer than 10 units.
 * It also drifts toward a point above the target while it is within about 55 units of
 * playerPosition. It then turns the camera to look at the target and clamps its height to the
 * GameCamera's lower limit. switchTarget changes the target only after crashStarted, and only once
 * the current target has been held for more than 2 seconds.
 */
using UnityEngine;

public class CrashCamController : MonoBehaviour
{
    /// <summary>
    /// Set by the last Awake; OnDestroy clears it only if it still points to this instance.
    /// </summary>
    private static CrashCamController msInstance = null;
	
	public Transform controlledTransform;
    public Transform target;
    public Car carTarget;
	public Vector3 playerPosition;

    private float damping = 10f;
    private float minCameraDistance = 100f;
    private float mCameraSpeed = 8f;
    private float maxCameraDistanceFromStart = 3000f;
    private Vector3 mTargetPos = new Vector3();
    private bool targetPosSet = false;
    /// <summary>
    /// Starts equal to minTimeForTarget and the test is strictly greater, so the first switchTarget
    /// after crashStarted succeeds as soon as any time has passed.
    /// </summary>
    private float mTimeSameTarget = 2f;
    private float minTimeForTarget = 2f;
	public float mostInterstingVal = 0f;
    public bool crashStarted = false;

    public static CrashCamController Instance {
        get { return msInstance; }
    }

    public bool targetSet {
        get { return targetPosSet; }
    }

    public Vector3 targetPos {
        get { return mTargetPos; }
        set {
            mTargetPos = value;
            targetPosSet = true;
        }
    }

    void Awake ()
	{
        msInstance = this;

        if (controlledTransform == null) {
            controlledTransform = GetComponent<Transform>();
        }
	}

    void OnDestroy()
    {
        if (msInstance == this)
            msInstance = null;
    }

    void Start()
    {

    }

    void Update()
    {
        if (crashStarted) {
            mTimeSameTarget += Time.deltaTime;
        }    
    }
	
	void LateUpdate()
	{
		if(targetPosSet)
		{
			controlledTransform.position = Vector3.Lerp(controlledTransform.position, targetPos, Time.deltaTime * damping);
		}
        if (target) {
            if (target.gameObject.activeInHierarchy) {
                if (crashStarted) {
                    // verschiebe Kamera bis vor auto
                    float sqrDist = (controlledTransform.position - target.position).sqrMagnitude;
                    // Both limits compare squared distances: 100 means 10 units, 3000 about 54.8
                    // units.
                    if (sqrDist < minCameraDistance) {
                        controlledTransform.Translate(Vector3.Normalize(controlledTransform.position - target.position) * Time.deltaTime * mCameraSpeed, Space.World);
                    }

                    if ((playerPosition-controlledTransform.position).sqrMagnitude < maxCameraDistanceFromStart) {
                        // Adding 20 units up aims the drift above the target rather than at it.
                        controlledTransform.Translate(Vector3.Normalize(target.position - controlledTransform.position + Vector3.up*20f) * Time.deltaTime * mCameraSpeed, Space.World);
                    }
                }
                Quaternion goalRot = Quaternion.LookRotation(target.position - controlledTransform.position);
                controlledTransform.rotation = Quaternion.Slerp (controlledTransform.rotation, goalRot, Time.deltaTime * damping);
            } else {
                // A deactivated target is dropped and its interest level goes back to zero.
                target = null;
                mostInterstingVal = 0f;
            }
        }
        // A GameCamera must be on the same object; its lowerCameraLimit is the floor for the
        // camera height.
        GameCamera gc = GetComponent<GameCamera>();
        float lowerLim = gc.lowerCameraLimit;
        if (controlledTransform.position.y < lowerLim) {
            controlledTransform.position = new Vector3(controlledTransform.position.x, lowerLim, controlledTransform.position.z);
        }
	}

    public void switchTarget(Transform newTarget, float interestVal)
    {
        if (crashStarted) {
            if (mTimeSameTarget > minTimeForTarget) {
                target = newTarget;
                mostInterstingVal = interestVal;
                mTimeSameTarget = 0f;
                carTarget = null;
            }
        }
    }

    public void switchTarget(Transform newTarget, float interestVal, Car newCarTarget)
    {
        if (crashStarted) {
            if (mTimeSameTarget > minTimeForTarget) {
                target = newTarget;
                mostInterstingVal = interestVal;
                mTimeSameTarget = 0f;
                carTarget = newCarTarget;
            }
        }
    }
}
