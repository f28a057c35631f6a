/*
 * Each frame, activates each direct child only while its position plus centerOffset lies within
 * cullingDistance of the main game camera. It checks against the child list taken once in Start.
 */
using UnityEngine;

public class CullChildren : MonoBehaviour
{
	public float cullingDistance = 300.0f;
	public Vector3 centerOffset = Vector3.zero;

	Transform[] mChildren = null;
	
	private Terrain GetNeighbor(string prefix, int x, int y)
	{
		Transform t = transform.Find(string.Format("{0}{1}_{2}", prefix, x, y));
		
		if (t != null)
			return t.GetComponent<Terrain>();

		return null;
	}

	void Start()
	{
		Transform self = transform; 
		// Children added after Start are not in this list and are never culled.
		mChildren = new Transform[self.childCount];
		for (int i = 0; i < mChildren.Length; i++)
		{
			mChildren[i] = self.GetChild(i);
		}
	}

	void Update()
	{
		if (mChildren == null)
			return;

		Vector3 cameraPos = GameCamera.mainCameraTransform.position;
		// Squared distances avoid a square root: with the default 300 the cutoff is 90000.
		float sqCullingDist = cullingDistance * cullingDistance;
		Transform self = transform;
		foreach (Transform t in mChildren)
		{
			if (t == self)
				continue;

			float sqDist = (t.position + centerOffset - cameraPos).sqrMagnitude;
			t.gameObject.SetActive(sqDist < sqCullingDist);
		}
	}
}
