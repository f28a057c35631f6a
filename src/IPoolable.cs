/*
 * Base for pooled behaviours exposing an active flag and their own update step.
 */
using UnityEngine;
using PathologicalGames;

public abstract class IPoolable : MonoBehaviour {
	protected bool mActive = false;
	public bool active { get { return mActive; } }

	public abstract bool DoUpdate();
}
