/*
 * When the pool spawns it, spawns its decor prefab into the autobahn's decor pool at its own
 * position and rotation. When it is despawned, it marks that instance as allowed to despawn and
 * leaves the actual removal to Decor.
 */
using UnityEngine;

public class DecorSpawner : MonoBehaviour
{
    public Decor decorPrefab;

    private Decor mInstance;

	void OnSpawned()
	{
        if (decorPrefab == null)
            return;
		
        // Needs Autobahn.Instance to exist at spawn time.
        Transform tf = Autobahn.Instance.DecorPool.Spawn(decorPrefab.transform, transform.position, transform.rotation);
        mInstance = tf.GetComponent<Decor>();
	}

    void OnDespawned()
    {
        if (mInstance != null)
            mInstance.CanDespawn = true;
    }
}
