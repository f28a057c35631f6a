/*
 * Swaps a car's cargo for a pooled physics copy when the car crashes, and hides the original.
 * OnSpawned clears the one-shot crash guard and shows the renderer again. A copy spawns only on an
 * Autobahn. If the crash is faster than the threshold, only a master load spawns a copy, and that
 * copy is told to explode two frames later; otherwise the copy does not explode.
 */
using UnityEngine;

public class CarLoad : MonoBehaviour
{
	public CarLoadInstance loadPrefab;
	public bool master;
	public float prefabScale = 1f;
	public float explodeVelThreshold = Mathf.Infinity;
	public float masterExplosionFact = 1f;

	private bool mHasCrashed;
    
    void OnSpawned()
    {
        // Reset crash state when we repop
        mHasCrashed = false;

        // Make sure we're visible
        this.GetComponent<Renderer>().enabled = true;
    }
    
    void OnCrashed(Car car)
    {
		if(mHasCrashed)
			return;

		Transform spawnedLoad = null;
		// The default threshold is infinity, so no crash detonates unless the field is set lower.
		var detonate = car.InitialCrashVel > explodeVelThreshold;

        if(car.Autobahn != null)
        {
			if(!detonate || master)
			{
				spawnedLoad = PathologicalGames.PoolManager.Pools["CarLoad"].Spawn(loadPrefab.transform, transform.position, transform.rotation);

				if(car.tag == "Player")
				{
					spawnedLoad.tag = "Decor";
					StartCoroutine(Hackervan.WaitAndSetTag(1f, spawnedLoad.gameObject, "Untagged"));
				}

				spawnedLoad.localScale = loadPrefab.transform.localScale * prefabScale;
				
				if(spawnedLoad.GetComponent<Rigidbody>() != null)
					spawnedLoad.GetComponent<Rigidbody>().velocity = car.Velocity;
				
				spawnedLoad.GetComponent<CarLoadInstance>().Init(car.Autobahn, car.BahnPosition, car);
			}
        }

		GetComponent<Renderer>().enabled = false;
		mHasCrashed = true;

		if(spawnedLoad != null && detonate)
			StartCoroutine(DetonateObject(spawnedLoad));
    }

	System.Collections.IEnumerator DetonateObject(Transform load)
	{
		// Explode is sent after two frames, and the null check skips a load that is already gone.
		yield return null;
		yield return null;

		if(load != null)
			load.SendMessage("Explode", masterExplosionFact, SendMessageOptions.DontRequireReceiver);
	}
}
