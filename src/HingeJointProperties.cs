using UnityEngine;

/// <summary>
/// Plain copy of HingeJoint settings so they can be saved and put back on a joint later.
/// </summary>
public struct HingeJointProperties
{
	// The point in the wheel's local space that is the center of the axis around which it should rotate.
	public Vector3 anchor;
	// Direction of the axis around which the body is constrained.
	public Vector3	axis;
	// Enables the joint's limits.
	public bool useLimits;
	//JointLimits struct is used to store low and high angular limits.
	public JointLimits limits;
	// The force that needs to be applied for this joint to break.
	public float breakForce;
	// The torque that needs to be applied for this joint to break.
	public float breakTorque;
	
	public void CopyFromJoint(HingeJoint joint)
	{
		anchor = joint.anchor;
		axis = joint.axis;
		useLimits = joint.useLimits;
		limits = joint.limits;
		breakForce = joint.breakForce;
		breakTorque = joint.breakTorque;
	}
	
	public void SetToJoint(HingeJoint joint)
	{
		joint.anchor = anchor;
		joint.axis = axis;
		joint.useLimits = useLimits;
		joint.limits = limits;
		joint.breakForce = breakForce;
		joint.breakTorque = breakTorque;
	}
}
