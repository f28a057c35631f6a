/*
 * Drives per-wheel ground effects on each physics step. It sets brake torque from the ground
 * material, starts, moves and stops skid trails and smoke, and despawns the car when the surface
 * it last touched is deactivated. OnSpawned and OnDespawned gate the work through mEnabled.
 */
using UnityEngine;

[RequireComponent(typeof(WheelCollider))]
public class WheelController : MonoBehaviour
{
	private static readonly float ksSlipLimit = 0.3f;
	private static readonly float ksSkidTrailOffset = 0.25f;
	private static readonly float ksMaxSkidHeight = 0.1f;

	private WheelCollider mWheelCollider;
	private Rigidbody mAttachedBody;

	private bool mSkidding;
	private SkidTrail mSkidTrail;
	private SkidParticles mSkidParticles;
	private Collider mLastHit;

    public Transform wheelMesh;

	private void Awake()
	{
		mWheelCollider = GetComponent<WheelCollider>();

		// Legacy devices get no wheel effects at all.
		if(GameSession.IsLegacyDevice())
			enabled = false;
	}

	private void OnEnable()
	{
		// The rigidbody is cached on each enable; FixedUpdate does nothing while it is missing or
		// kinematic.
		if(mWheelCollider != null)
			mAttachedBody = mWheelCollider.attachedRigidbody;
	}

	private bool mEnabled = true;

	private void FixedUpdate()
	{
		if(!mEnabled) return;
		
		if(mWheelCollider == null || mAttachedBody == null || mAttachedBody.isKinematic)
			return;
		
		if (Autobahn.Instance == null)
			return;

		// Ground from the previous step that is no longer active in the hierarchy ends the car;
		// OnSpawned clears mLastHit.
		if (mLastHit != null && !mLastHit.gameObject.activeInHierarchy)
		{
				SendMessageUpwards("DespawnCar", SendMessageOptions.DontRequireReceiver); // remove the car
			return;
		}
	
		WheelHit groundHit = new WheelHit();
		mWheelCollider.GetGroundHit(out groundHit);

		mLastHit = groundHit.collider;
		
		// Materials using the Maximum friction combine hold the wheel: brake torque is body mass
		// times static friction, so 1200 and 0.8 give 960.
		if (groundHit.collider != null && 
		    groundHit.collider.sharedMaterial != null && 
		    groundHit.collider.sharedMaterial.frictionCombine == PhysicMaterialCombine.Maximum)
		{
			mWheelCollider.brakeTorque = (mAttachedBody.mass * groundHit.collider.sharedMaterial.staticFriction);
		} 
		else 
		{
			mWheelCollider.brakeTorque = 0;
		}

		// A skid needs an asphalt hit below the height limit and a slip of at least 0.3 on either
		// axis; anything else ends the current skid.
		if (groundHit.point.y <= ksMaxSkidHeight && 
		    groundHit.collider != null && 
		    groundHit.collider.sharedMaterial == Autobahn.Instance.asphaltMaterial &&
			(Mathf.Abs(groundHit.forwardSlip) >= ksSlipLimit || Mathf.Abs(groundHit.sidewaysSlip) >= ksSlipLimit))
		{
			UpdateSkidTrail(groundHit.point);
		}
		else
		{
			EndSkidTrail();
		}
	}

	private void OnSpawned(){
		mEnabled = true;
		mLastHit = null;
	}

	private void OnDespawned(){
		mEnabled = false;
		EndSkidTrail();
	}

	/// <summary>
	/// The first call starts a trail and smoke through the effects manager; later calls only move
	/// them while mSkidding stays set.
	/// </summary>
	private void UpdateSkidTrail(Vector3 pos)
	{
		Vector3 relPos = transform.TransformPoint(Vector3.up * mWheelCollider.radius); // changed from ksSkidTrailOffset to wheel radius, so that trail reaches the ground
		
		if (mSkidding)
		{
			if (mSkidTrail != null)
				mSkidTrail.MoveTo(pos);
			
			if (mSkidParticles != null)
				mSkidParticles.MoveTo(relPos, mAttachedBody.rotation);
			
			return;
		}
		
		mSkidding = true;
		mSkidTrail = CarEffectsManager.StartTrail(pos);
		mSkidParticles = CarEffectsManager.StartSmoke(relPos, mAttachedBody.rotation);
	}

	private void EndSkidTrail()
	{
		// Does nothing unless a skid is running; it stops both effects and drops the references so
		// the next skid starts fresh.
		if (!mSkidding)
			return;

		if (mSkidTrail != null)
		{
			mSkidTrail.StopTrail();
			mSkidTrail = null;
		}

		if (mSkidParticles != null)
		{
			mSkidParticles.StopParticles();
			mSkidParticles = null;
		}

		mSkidding = false;
	}
}
