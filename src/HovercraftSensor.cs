/*
 * Trigger callbacks keep Hovercraft.mBodiesInRange in step with colliders inside the sensor
 * sphere. They skip Player-tagged colliders, colliders without a rigidbody and the hovercraft's
 * own body.
 */
using UnityEngine;

public class HovercraftSensor : MonoBehaviour {
	public Hovercraft mHovercraft;

	// Use this for initialization
	void Start () {
		// The hovercraft is expected on the parent object.
		mHovercraft = transform.parent.GetComponent<Hovercraft>();
	}
	
	void OnTriggerEnter(Collider other) {
		if(other.tag == "Player")
			return;

		if(other == null || other.attachedRigidbody == null || other.attachedRigidbody == mHovercraft.mRigidbody)
			return;
		
		int idx = 0, n = mHovercraft.mBodiesInRange.Count;
		Rigidbody body = other.attachedRigidbody, lastBody = null;
		for(idx=0; idx<n; ++idx) {
			if(mHovercraft.mBodiesInRange[idx].collider == other) {
				return;
			}
			
			// Finds the end of the run for this rigidbody: when the run changes after one for this
			// body, idx is where the new collider goes.
			if(mHovercraft.mBodiesInRange[idx].body != lastBody) {
				if(lastBody == body)
					break;
				
				// New body encountered, update last
				lastBody = mHovercraft.mBodiesInRange[idx].body;
			}
		}
		
		// If no run for this body is found, idx equals the count and the pair is appended.
		mHovercraft.mBodiesInRange.Insert(idx, new Hovercraft.ColliderBodyPair(){collider = other, body = body});
	}
	
	void OnTriggerExit(Collider other) {
		if(other.tag == "Player")
			return;

		int n = mHovercraft.mBodiesInRange.Count;
		for(int i=0; i<n; ++i) {
			// Removes only the first pair for this collider.
			if(mHovercraft.mBodiesInRange[i].collider == other) {
				mHovercraft.mBodiesInRange.RemoveAt(i);
				break;
			}
		}
	}
}
