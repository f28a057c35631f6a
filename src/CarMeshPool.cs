using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools car mesh instances by prefab; pooled ones sit inactive under this object.
/// </summary>
public class CarMeshPool : MonoBehaviour
{
	public class MeshInstance
	{
		private Car mPrefab;
		private Transform mMesh;

		public MeshInstance(Car prefab, Transform mesh)
		{
			mPrefab = prefab;
			mMesh = mesh;
		}

		public Car prefab { get { return mPrefab; } }
		public Transform mesh { get { return mMesh; } }
	}
	
	// Match these up to make a mesh preloadable
	[System.Serializable]
	public struct PreloadMesh
	{
		public Car prefab;
		public int preloadAmount;
	}
	
	/// <summary>
	/// Each entry makes preloadAmount inactive copies at Start.
	/// </summary>
	public List<PreloadMesh> preloadOptions = new List<PreloadMesh>();
	
	private Transform mTransform;
	
	private List<MeshInstance> mMeshes = new List<MeshInstance>();
	
	private static CarMeshPool msInstance = null;
	public static CarMeshPool Instance { get { return msInstance; } }
	
	// Here we configure our static instance
	private void Awake()
	{
		// Make sure we're the only one playing this role
		if(msInstance != null)
		{
			Debug.Log("Warning: Second car mesh pool created!");
			return;
		}

		// Save off our parent transform
		mTransform = GetComponent<Transform>();

		// Intialize our static reference to ourself
		msInstance = this;
	}
	
	private void Start()
	{
		// Go through the preload instances
		foreach(var preload in preloadOptions)
		{
			// Skip if the prefab is invalid
			if(preload.prefab == null || preload.prefab.meshTransform == null) continue;
			
			// Preload our instances
			for(int i = 0; i < preload.preloadAmount; i++)
			{
				// Create a new instance...
				var inst = CreateMeshInstance(preload.prefab, Vector3.zero, Quaternion.identity);
				
				// Park the instance as deactive, parented to us
				inst.mesh.parent = mTransform;
				inst.mesh.gameObject.SetActive(false);
				
				// Add them to our instance list
				mMeshes.Add(inst);
			}
		}
	}
	
	private void OnDestroy()
	{
		if(msInstance == this)
			msInstance = null;
	}
	
	private void DeleteInactiveChildren(Transform t)
	{
		// Skip empty transforms
		if(t == null) return;
		
		// Delete all of the inactive children in the hierarchy
		for(int i = t.childCount-1; i >= 0; i--)
		{
			var child = t.GetChild(i);

			if(child.gameObject.activeSelf)
			{
				DeleteInactiveChildren(child);
			}
			else
			{
				// Inactive branches are destroyed whole; active ones are searched deeper.
				Destroy(child.gameObject);
			}
		}
	}
	
	private MeshInstance CreateMeshInstance(Car prefab, Vector3 position, Quaternion rotation)
	{
		// A little sanity checking
		if(prefab == null || prefab.meshTransform == null)
			return null;
		
		// Create a new mesh instance
		var inst = (Transform)Instantiate(prefab.meshTransform, position, rotation);
		inst.gameObject.name = prefab.name;
		
		// Clean it up...
		DeleteInactiveChildren(inst);
		
		// Return the new instance
		return new MeshInstance(prefab, inst);
	}
	
	public MeshInstance Spawn(Car prefab, Vector3 position, Quaternion rotation)
	{
		MeshInstance meshInstance = null;
		
		// Find a suitable mesh instance
		for(int i = 0; i < mMeshes.Count; i++)
		{
			if(mMeshes[i].prefab == prefab)
			{
				meshInstance = mMeshes[i];
				mMeshes.RemoveAt(i);
				break;
			}
		}
		
		// Generate a new car instance if we don't have an old one ready
		if(meshInstance == null)
		{
			// A new instance already has its position and is active, so only reused ones need the
			// else branch.
			meshInstance = CreateMeshInstance(prefab, position, rotation);
		}
		else
		{
			// Set the position and rotation
			meshInstance.mesh.parent = null;
			meshInstance.mesh.position = position;
			meshInstance.mesh.rotation = rotation;
			meshInstance.mesh.gameObject.SetActive(true);
		}
		
		// Give it back so the caller can track state
		return meshInstance;
	}
	
	/// <summary>
	/// Null is ignored; despawning the same instance twice adds it twice, so it could be handed out
	/// twice.
	/// </summary>
	public void Despawn(MeshInstance meshInstance)
	{
		if(meshInstance == null)
			return;
		
		// Set it back to its default state
		meshInstance.mesh.parent = mTransform;
		meshInstance.mesh.gameObject.SetActive(false);
		
		// Add it back to the list
		mMeshes.Add(meshInstance);
	}
}
