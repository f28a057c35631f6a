/*
 * Each physics step spins both propellers and sets the rigidbody constraints from game and crash
 * state. It also thrusts the craft from the engine point and blows away bodies in a cone in front
 * of the engine. Until the game starts everything is frozen and no force is applied.
 * mBodiesInRange is filled by HovercraftSensor, which keeps entries of the same rigidbody next to
 * each other so this loop handles each body once per step. Non-kinematic bodies are pushed;
 * kinematic cars or car-body delegates are crashed instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class Hovercraft : MonoBehaviour {
	public Transform engine;
	public SphereCollider sensor;
	public float blowRange;
	public float blowForce;
	/// <summary>
	/// Half-angle in degrees inside which the push is at full strength.
	/// </summary>
	public float blowAngle;
	/// <summary>
	/// Half-angle in degrees beyond which nothing is pushed; between blowAngle and this the
	/// strength falls linearly to zero.
	/// </summary>
	public float blowAngleMax;

	private PlayerCar mPlayerCar;
	public Rigidbody mRigidbody;

	public GameObject propellorLeft;
	public GameObject propellorRight;

	public GameObject flowDirectionLeft;
	public GameObject flowDirectionRight;

	public float flowDirection = 0f;

	public float force = 1000.0f;
	public float propellorRotationSpeed = 1f;
	
	public struct ColliderBodyPair {
		public Collider collider;
		public Rigidbody body;
	};
	public List<ColliderBodyPair> mBodiesInRange = new List<ColliderBodyPair>();
	
	void Awake () {
		mPlayerCar = GetComponent<PlayerCar>();
		mRigidbody = GetComponent<Rigidbody>();
		// Keeps the trigger sphere the same size as the range check in FixedUpdate.
		sensor.radius = blowRange;

		if(MainMenu.hasTestDrive)
			mPlayerCar.car.meshTransform.gameObject.SetActive(false);
	}

	void rotatePropellor(){

	}

	void FixedUpdate () {
		propellorLeft.transform.Rotate(0f, 0f, propellorRotationSpeed);
		propellorRight.transform.Rotate(0f, 0f, propellorRotationSpeed);

		if(MainMenu.CrateAnimStarted){
			mPlayerCar.car.meshTransform.gameObject.SetActive(true);
		}

		if (!MainMenu.Instance.GameStarted) {
			// Freezes all position and rotation before the game starts; returning here skips
			// thrust and blowing.
			mRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
			return;
		}

		if(!mPlayerCar.car.HasCrashed ) {
			// While driving, only tilt is locked so the craft can still yaw; after a crash the
			// body is left fully free.
			mRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		}
		else {
			
			mRigidbody.constraints = RigidbodyConstraints.None;
		}

		Vector3 position = engine.position;
		Vector3 direction = engine.TransformDirection(Vector3.forward);


		if(!mPlayerCar.car.HasCrashed){
			// Thrust points opposite the engine's forward axis and is applied at the engine
			// position, so an off-centre engine also adds torque.
			Vector3 enginethrust = engine.TransformVector(Vector3.back*force);
			GetComponent<Rigidbody>().AddForceAtPosition(enginethrust, position);
		}
		
		
		float cos1 = Mathf.Cos(blowAngle*Mathf.Deg2Rad);
		float cos2 = Mathf.Cos(blowAngleMax*Mathf.Deg2Rad);
		float sqrRange = blowRange*blowRange;

		int n = mBodiesInRange.Count;
		Rigidbody lastBody = null;


		for(int i=0; i<n; ++i) {
			// Skips consecutive entries of the same rigidbody, so a body with several colliders is
			// pushed once.
			if(mBodiesInRange[i].body != lastBody) {
				lastBody = mBodiesInRange[i].body;

				Debug.DrawLine(lastBody.position, position);    // DEBUG

				Vector3 delta = lastBody.position - position;
				float sqrDelta = delta.sqrMagnitude;
				if(sqrDelta < sqrRange) {
					Vector3 localDelta = delta;
					// Flattening to the ground plane makes the push and the angle test horizontal.
					localDelta.y = 0.0f;
					localDelta.Normalize();

					float dirDot = Vector3.Dot(localDelta, direction);
					float revDot = Vector3.Dot(localDelta, -direction);

					// NOTE: only push backwards objects
					if(dirDot >= cos2 && revDot < 0.0f) {
						if(!lastBody.isKinematic) {
							// Strength falls linearly with distance, e.g. range 10 and distance 4
							// gives 0.6.
							float normDist = Mathf.Sqrt(sqrDelta);
							float normForce = 1.0f - normDist/blowRange;
							
							// With blowAngle 30 and blowAngleMax 60, cos1≈0.866 and cos2=0.5; a
							// dot of 0.683 scales by about 0.5, so 0.6 becomes 0.3.
							if(dirDot < cos1)
								normForce *= (dirDot-cos2)/(cos1-cos2);
	
							Vector3 blowAt = lastBody.position;
							blowAt.y = 0.0f;
							
							// Adds a random upward lift of 0.1 to 0.3 to the horizontal push
							// direction.
							lastBody.AddForceAtPosition(
								(localDelta+new Vector3(0.0f, 0.1f+0.2f*Random.value, 0.0f))*normForce*blowForce, blowAt);
						}
						else if(lastBody.GetComponent<Car>() != null) {
							Car car = lastBody.GetComponent<Car>();
							car.Crash(0.0f, false);
							// Steers away from the player's lane: higher lanes get +1, others -1.
							// Damage is a random int from 3000 to 5999.
							car.SteerTo(car.Lane > mPlayerCar.car.Lane ? 1 : -1);
							car.ApplyDamageForBody(Random.Range(3000, 6000), lastBody);
						}
						else if(lastBody.GetComponent<CarBodyDelegate>() != null) {
							CarBodyDelegate c = lastBody.GetComponent<CarBodyDelegate>();
							c.Delegate.Crash(0.0f, false);
						}
					}
				}
			}
		}
	}
}
