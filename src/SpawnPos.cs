using UnityEngine;

// in this semantic, a car's "spawn pos" is one of lane's four positions, and not the 
// actual position where the car will be initially spawned
public class SpawnPos : MonoBehaviour 
{
	// path to follow at start (only used when player spawns) 
	public SplinePath startPath;
	/// <summary>
	/// This component has no behaviour, so the paths and duration matter only where other code
	/// reads them.
	/// </summary>
	public float startPathDuration;		// fixed duration for start path

	// optional path to follow out of spawn for crates
	public SplinePath startPathCrate;	
}
