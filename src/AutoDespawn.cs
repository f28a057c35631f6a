/*
 * Returns a pooled object to its parent SpawnPool despawnTime seconds after it spawns. Each
 * despawn increments mSpawnCounter, so a timer that started before a despawn and a later respawn
 * does nothing.
 */
using UnityEngine;
using System.Collections;

using PathologicalGames;

public class AutoDespawn : MonoBehaviour 
{
    public float despawnTime = 5f;
    private int mSpawnCounter = 0;

    void OnSpawned()
    {
        StartCoroutine(CheckDespawn());
    }

    void OnDespawned()
    {
        mSpawnCounter++;
    }

    IEnumerator CheckDespawn()
    {
        var id = mSpawnCounter;
        yield return new WaitForSeconds(despawnTime);

        if (id == mSpawnCounter && transform.parent != null)
        {
            var pool = transform.parent.GetComponent<SpawnPool>();

            if (pool != null)
            {
                pool.Despawn(transform);
            }
        }
    }
}
