/*
 * Applies a one-shot blast to nearby rigidbodies and cars, then spawns a visual and sound effect
 * for it. Explode runs at most once per life or spawn, calls ExplodeAt at the offset point, and
 * then despawns the object to its pool or destroys it. ExplodeAt finds colliders in a sphere whose
 * radius grows with the cube root of the strength factor and hands each rigidbody once to
 * AffectBody. It also stores the center, radius and factor, so GetExplosionForceAtPoint can later
 * compute a force vector with the same distance falloff.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class Explosion : MonoBehaviour
{
	public bool autoDestroy = true;
	public bool autoExplode;
	public bool ignorePlayer;
	public bool useSpawnPool;
	public string spawnPool;
	public float explosionScale = 1f;
	public float explosionForce = 3000f;
	public float explosionRadius = 5f;
	public float explosionUpforce = 1f;
	public float playerDamageFact = 1f;
	private Vector3 mCurExplosionCenter;
	private float mCurExplosionFact;
	private float mCurExplosionRadius;
	private bool mDidExplode;
	public GameObject explosion;
	public Vector3 explosionOffset;
	/// <summary>
	/// Damage is half the applied force before the distance factor is applied.
	/// </summary>
	private static readonly float msExplosionDamageFact = 0.5f;
	/// <summary>
	/// Bodies at or above this world height take damage but get no push.
	/// </summary>
	private static readonly float msMaxHeight = 25f;
	/// <summary>
	/// Floor for the distance factor, so a body at or past the sphere's edge still takes a tenth of
	/// the full damage.
	/// </summary>
	private static readonly float msMinDistFact = 0.1f;

	private void Start()
	{
		mDidExplode = false;
		mCurExplosionCenter = Vector3.zero;
		mCurExplosionRadius = 0f;
		mCurExplosionFact = 0f;
		if (autoExplode)
		{
			Explode();
		}
	}

	public void Explode(float explosionFact)
	{
		// mDidExplode turns repeated calls into no-ops until OnSpawned clears it.
		if (!mDidExplode)
		{
			ExplodeAt(base.transform.TransformPoint(explosionOffset), explosionFact);
			mDidExplode = true;
			if (autoDestroy)
			{
				if (useSpawnPool)
				{
					// spawnPool must name a pool registered in PoolManager.Pools.
					PoolManager.Pools[spawnPool].Despawn(base.transform);
				}
				else
				{
					Object.Destroy(base.gameObject);
				}
			}
		}
	}

	public void Explode()
	{
		Explode(1f);
	}

	private void OnSpawned()
	{
		mDidExplode = false;
	}

	private void OnDespawned()
	{
		// Keeps a despawned pooled instance from exploding while it is inactive.
		mDidExplode = true;
	}

	private void AffectBody(Rigidbody body, Car car, Vector3 pos, float explosionFact, float expRadiusSq)
	{
		if (body != null
			&& (!ignorePlayer || !body.CompareTag(Tags.Player)))
		{
			if (car == null)
			{
				car = Car.FindCarInParents(body.transform);
			}
			float mass = body.mass;
			// A body's center can lie outside the sphere even when its collider overlaps it, which
			// makes this negative before the clamp. With radius 5, expRadiusSq is 25. A body 3
			// units away gives (25 - 9) / 25 = 0.64, and one at 5 units or more is clamped to 0.1.
			float distFact = (expRadiusSq - (body.position - pos).sqrMagnitude) / expRadiusSq;
			if (distFact > 1f)
			{
				distFact = 1f;
			}
			else if (distFact < msMinDistFact)
			{
				distFact = msMinDistFact;
			}
			// The player's body counts with its mass scaled by playerDamageFact, in force and damage.
			if (body.CompareTag(Tags.Player))
			{
				mass *= playerDamageFact;
			}
			// The distance factor scales only the damage. With force 3000, mass 2, factor 1 and
			// distFact 0.64, force is 6000 and dmg is 6000 * 0.5 * 0.64 = 1920.
			float force = explosionForce * mass * explosionFact;
			float dmg = force * msExplosionDamageFact * distFact;
			// A car that has not crashed and refuses the crash gets neither a push nor damage.
			if (car != null
				&& !car.HasCrashed
				&& !car.CrashByExplosion(dmg))
			{
				return;
			}
			if (body.position.y < msMaxHeight)
			{
				body.AddExplosionForce(force, pos, explosionRadius, explosionUpforce);
			}
			// Damage goes only to cars that report HasCrashed after the check above.
			if (car != null
				&& car.HasCrashed)
			{
				car.ApplyExplosionDamage(dmg, body);
			}
		}
	}

	public void ExplodeAt(Vector3 pos, float explosionFact)
	{
		float depth;
		bool belowSurface = WaterSurface.IsBelowSurface(pos, out depth);
		// Several colliders can share one rigidbody. The set makes sure each body is pushed and
		// damaged only once per blast.
		HashSet<Rigidbody> affectedBodies = new HashSet<Rigidbody>();
		// The radius scales with the cube root of the factor. With factor 8 and explosionRadius 5,
		// the radius is 5 * 2 = 10.
		float radius = explosionRadius * Mathf.Pow(explosionFact, 0.33333334f);
		float expRadiusSq = radius * radius;
		mCurExplosionCenter = pos;
		mCurExplosionRadius = radius;
		mCurExplosionFact = explosionFact;
		foreach (Collider collider in Physics.OverlapSphere(pos, radius))
		{
			// Crates are skipped entirely.
			if (collider != null
				&& collider.GetComponent<Crate>() == null)
			{
				Rigidbody attachedRigidbody = collider.GetComponent<Collider>().attachedRigidbody;
				if (attachedRigidbody != null
					&& affectedBodies.Add(attachedRigidbody))
				{
					AffectBody(attachedRigidbody, null, pos, explosionFact, expRadiusSq);
				}
				else if (attachedRigidbody != null
					|| !collider.CompareTag(Tags.Car))
				{
					if (attachedRigidbody == null
						&& collider.isTrigger)
					{
						// Triggers with no rigidbody get OnExplode with this component as the
						// argument. No receiver is required.
						collider.SendMessage("OnExplode", this, SendMessageOptions.DontRequireReceiver);
					}
					continue;
				}
				else
				{
					// This is a Car-tagged collider with no rigidbody. The car must accept a
					// zero-damage crash first, and then each of its rigidbodies not yet handled is
					// pushed.
					Car car = Car.FindCarInParents(collider.GetComponent<Collider>().transform);
					if (car == null
						|| !car.CrashByExplosion(0f))
					{
						continue;
					}
					for (int j = 0; j < car.Rigidbodies.Length; j++)
					{
						Rigidbody rigidbody = car.Rigidbodies[j];
						if (rigidbody != null
							&& affectedBodies.Add(rigidbody))
						{
							AffectBody(rigidbody, car, pos, explosionFact, expRadiusSq);
						}
					}
				}
			}
		}
		// Above water, the effect comes from the "Shuriken" pool. Underwater, depth below the
		// threshold gives the heavy splash and deeper blasts give the light one. With no active
		// WaterController, nothing is shown underwater.
		if (!belowSurface)
		{
			PoolManager.Pools["Shuriken"].Spawn(explosion.transform, pos, Quaternion.identity);
		}
		else if (WaterController.active != null)
		{
			if (depth < WaterController.ksWaterExplosionThreshold)
			{
				if (WaterController.active.waterExplosionHeavy != null)
				{
					Object.Instantiate(WaterController.active.waterExplosionHeavy, pos, Quaternion.identity);
				}
			}
			else if (WaterController.active.waterExplosionLight != null)
			{
				Object.Instantiate(WaterController.active.waterExplosionLight, pos, Quaternion.identity);
			}
		}
		// Sound plays only for blasts above the water surface.
		if (!belowSurface && GetComponent<SoundEffectSet>() != null)
		{
			GetComponent<SoundEffectSet>().SpawnSoundEffect(pos);
		}
	}

	/// <summary>
	/// Uses the center, radius and factor from the last ExplodeAt call, and ignores mass. With
	/// center at the origin, radius 5, factor 1 and pos (0,0,3), distFact is 0.64 and the result is
	/// (0,0,1920).
	/// </summary>
	public Vector3 GetExplosionForceAtPoint(Vector3 pos)
	{
		Vector3 center = this.mCurExplosionCenter;
		float radius = mCurExplosionRadius;
		float radiusSq = radius * radius;
		Vector3 direction = (pos - center).normalized;
		float distFact = (radiusSq - (pos - center).sqrMagnitude) / radiusSq;
		if (distFact > 1f)
		{
			distFact = 1f;
		}
		else if (distFact < msMinDistFact)
		{
			distFact = msMinDistFact;
		}
		return direction * (explosionForce * mCurExplosionFact * distFact);
	}
}
