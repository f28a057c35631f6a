/*
 * Pooled decor object that returns itself to a pool once CanDespawn is true, set for example by
 * DecorSpawner when its spawner is despawned. From then on it is checked right when the flag is
 * set and every 0.5 seconds by a coroutine. It despawns if it has no Rigidbody, if its Rigidbody
 * sleeps, or if it has a renderer that is off-screen. OnSpawned clears the flag and stops leftover
 * motion.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;

public class Decor : MonoBehaviour
{
    private bool mCanDespawn = false;
    private float mDespawnCheckInterval = 0.5f;

	private void OnSpawned()
	{
        mCanDespawn = false;
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            // Zeroing velocities and sleeping the body keeps a reused object from carrying motion
            // over from its previous use.
            GetComponent<Rigidbody>().Sleep();
        }
    }

    private void CheckDespawn()
    {
        if (mCanDespawn)
        {
            // Groups as no body, or sleeping body, or (renderer present and not visible); an awake
            // body without a renderer keeps the object alive.
            if (GetComponent<Rigidbody>() == null ||
                GetComponent<Rigidbody>().IsSleeping() ||
                GetComponent<Renderer>() != null && !GetComponent<Renderer>().isVisible)
            {
                SpawnPool pool;

                // Uses the autobahn's decor pool when one exists, otherwise the pool registered as
                // Decor.
                if (Autobahn.Instance != null)
                    pool = Autobahn.Instance.DecorPool;
                else
                    pool = PoolManager.Pools["Decor"];

                pool.Despawn(transform);
            }
        }
    }

    /// <summary>
    /// Polls every half second while the object is active; each enable, a respawn too, starts it
    /// again, since deactivation stops it.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(PollDespawn());
    }

    private IEnumerator PollDespawn()
    {
        while (true)
        {
            CheckDespawn();
            yield return new WaitForSeconds(mDespawnCheckInterval);
        }

    }

    public bool CanDespawn
    {
        get { return mCanDespawn; }
        set 
        { 
            mCanDespawn = value;
            CheckDespawn();
        }
    }
}
