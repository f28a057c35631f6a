using System.Collections;
using UnityEngine;

/// <summary>
/// Loose pooled cargo that returns itself to the CarLoad pool once its road piece is removed and it
/// is off-screen.
/// </summary>
public class CarLoadInstance : MonoBehaviour
{
	private static readonly float mDespawnCheckInterval = 0.5f;
	
	private Autobahn mAutobahn;
	private AutobahnPart mAutobahnPart;

	private Car mSpawnedBy;
	private float mBahnPos;
	
	public Car SpawnedBy { get { return mSpawnedBy; } }

	public void Init(Autobahn autobahn, float bahnPos, Car spawnedBy)
	{
		mAutobahn = autobahn;
		mAutobahnPart = autobahn.GetPart(bahnPos);
		mBahnPos = bahnPos;
		mSpawnedBy = spawnedBy;
		
		// Init starts a new loop each spawn; the loop ends once the load despawns.
		StartCoroutine(CheckRoutine());
	}

	private IEnumerator CheckRoutine()
	{
		while(true)
        {
			yield return new WaitForSeconds(mDespawnCheckInterval);
			
			CheckDespawn();
			
			// Break if we've despawned
			if(mAutobahn == null)
				break;
        }
	}
    
	// Checks if we should despawn ourselves
	private void CheckDespawn()
	{
		// Only check if we are still active
		if(mAutobahn != null)
		{
			// Update our position if we still have an autobahn part
			if(mAutobahnPart != null)
				mBahnPos = mAutobahnPart.GetBahnPosition(transform.position);

			// Make sure we don't need to switch autobahn parts
			mAutobahnPart = mAutobahn.GetPart(mBahnPos, mAutobahnPart);
			
			// Check if we are removed
            if (mAutobahnPart == null || mAutobahnPart.Removed)
            {
                // Check if this car load is still being viewed
                Renderer r = GetComponent<Renderer>();

                // Visible cargo stays even on a removed piece; it is checked again in 0.5 seconds.
                if (r != null && r.isVisible)
                    return;

                // Return ourselves to the pool
                PathologicalGames.SpawnPool pool = PathologicalGames.PoolManager.Pools["CarLoad"];
                pool.Despawn(transform);

                // Clean up our internal references
                mAutobahn = null;
                mAutobahnPart = null;
                mSpawnedBy = null;
                mBahnPos = 0;
            }
		}
	}

	/// <summary>
	/// Clears references when the pool despawns it by any path.
	/// </summary>
	private void OnDespawned()
	{
		// Wipe out our internal references
		mAutobahn = null;
		mAutobahnPart = null;
		mSpawnedBy = null;
		mBahnPos = 0;
	}
}
