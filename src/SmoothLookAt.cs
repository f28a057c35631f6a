/*
 * Each LateUpdate eases the object toward targetPos once one has been assigned. It then turns the
 * object to face target, gradually when smooth is set and at once otherwise.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Look At CS")]
public class SmoothLookAt : MonoBehaviour 
{
	public Transform target;
	public float damping = 6.0f;
	public bool smooth = true;
	public float minDistance = 10.0f;
	public string property = string.Empty;

	Vector3 mTargetPos;
	public bool targetPosSet;
	public bool targetSet { get { return targetPosSet; } }
	public Vector3 targetPos
	{
		get { return mTargetPos; }
		set
		{
			mTargetPos = value;
			// Assigning targetPos is what turns on movement; this setter only ever sets the flag.
			targetPosSet = true;
		}
	}

	Color color;
	Transform _myTransform;

	void Awake()
	{
		_myTransform = transform;
	}

	void Start()
	{
	}

	void Update () 
	{
	
	}

	void LateUpdate () 
	{
		if (targetPosSet)
			_myTransform.position = Vector3.Lerp(_myTransform.position, targetPos, Time.deltaTime * damping);

		// With smooth off, the object faces target at once.
		if (target && smooth)
		{
			Quaternion rotation = Quaternion.LookRotation (target.position - _myTransform.position);
			// Rotation uses the same damping fraction, so turning eases in the same way as moving.
			_myTransform.rotation = Quaternion.Slerp (_myTransform.rotation, rotation, Time.deltaTime * damping);
		}
		else if (target)
		{
			_myTransform.LookAt(target);
		}
	}
}
