/*
 * Emits single smoke particles along a moving skid. The owner starts it with _Start, feeds
 * positions through MoveTo and ends it with StopParticles. DoUpdate emits only when the skid moved
 * far and fast enough, and after stopping, Update hides the object once its last particles die.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class SkidParticles : IPoolable
{
#region Static
	static float ksSmokeParticleDistance = 2.5f;
	static float ksSmokeParticleDistanceSq = ksSmokeParticleDistance * ksSmokeParticleDistance;
	static float ksMinSpeed = 25f;
#endregion

	// our references
	ParticleSystem mParticleSystem;

	bool mEmitting;
	Vector3 mPos;
	Quaternion mRot;
	Vector3 mLastPos;
	Quaternion mLastRot;
	float mLastTime;

	void Awake()
	{
		mParticleSystem = GetComponent<ParticleSystem>();
		// Stopped at wake so the system never emits on its own; only the Emit call in DoUpdate
		// produces smoke.
		mParticleSystem.Stop();
	}

	public void _Start(Vector3 pos, Quaternion rot)
	{
		if (mActive)
			return;

		mActive = true;
		mEmitting = true;
		mLastPos = pos;
		mLastRot = rot;
		mLastTime = Time.time;

		gameObject.SetActive(true);
	}

	public void MoveTo(Vector3 pos, Quaternion rot)
	{
		if (!mEmitting)
			return;

		mPos = pos;
		mRot = rot; 
	}

	public void StopParticles()
	{
		if (!mEmitting)
			return;

		mEmitting = false;
	}

	public override bool DoUpdate()
	{
		if (mActive)
		{
			// After StopParticles, the next DoUpdate clears mActive and returns false.
			if (!mEmitting)
				mActive = false;
			else
			{
				// Needs more than 2.5 units of travel (6.25 squared) since the last emission
				// point.
				if ( (mPos - mLastPos).sqrMagnitude > ksSmokeParticleDistanceSq )
				{
					transform.localPosition = mPos;
					transform.localRotation = mRot;

					// Skips the speed test when no time has passed, so there is no division by
					// zero.
					if (Time.time > mLastTime)
					{
						// Example: 3 units over 0.1 s is 30 units per second, above 25, so one
						// particle is emitted.
						if ( (mPos - mLastPos).magnitude / (Time.time - mLastTime) > ksMinSpeed )
							mParticleSystem.Emit(1);
					}

					mLastPos = mPos;
					mLastRot = mRot;
					mLastTime = Time.time;
				}
			}
		}

		return mActive;
	}

	void Update()
	{
		if ( !mEmitting && !mParticleSystem.IsAlive() )
			gameObject.SetActive(false);
	}
}
