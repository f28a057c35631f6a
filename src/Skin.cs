using UnityEngine;
using System.Collections.Generic;

// Manager for a skin. A skin instance is simply a collection of textures and materials which can then
// quickly be swapped out for their respective prefab counterparts.
public class Skin : MonoBehaviour
{
	static Skin msActive = null;
	Dictionary<Texture, Texture> mTextureReplacementDict;
	Dictionary<Material, Material> mMaterialReplacementDict;

	public Texture[] textureReplacementList;
	public Material[] materialReplacementList;

	public float globalAO;

	void Init()
	{
		// convert to dict[] for faster lookup
		// first item in array pair is the object we are looking for, the
		// latter is the object to return
		if (mMaterialReplacementDict == null)
		{
			mMaterialReplacementDict = new Dictionary<Material, Material>();

			// The arrays hold pairs: an even index is the original and the next odd index is its
			// replacement. A trailing odd item is ignored, and a repeated original keeps its last
			// pair.
			for (int i = 1; i < materialReplacementList.Length; i += 2)
					mMaterialReplacementDict[materialReplacementList[i - 1]] = materialReplacementList[i];
		}

		if (mTextureReplacementDict == null)
		{
			mTextureReplacementDict = new Dictionary<Texture, Texture>();

			for (int i = 1; i < textureReplacementList.Length; i += 2)
					mTextureReplacementDict[textureReplacementList[i - 1]] = textureReplacementList[i];
		}
	}

	public void Activate()
	{
		Init();

		msActive = this;
		// globalAO is pushed to every shader reading _GlobalAO.
		Shader.SetGlobalFloat("_GlobalAO", globalAO);
	}

	public static Skin Active
	{
		get 
		{ 
			// Throws rather than returning null when no skin has been activated.
			if (msActive == null)
				throw new System.NullReferenceException("No active skin reference set");

			return msActive; 
		}
	}
			
	public static Texture GetTexture(Texture texture)
	{
		// With no active skin or no mapping, the input comes back unchanged.
		if ( msActive == null || texture == null )
			return texture;

		// try to get replacement texture
		var skinReplacementDict = msActive.mTextureReplacementDict;
		Texture skinTexture = null;

		if (skinReplacementDict.TryGetValue(texture, out skinTexture))
			return skinTexture;

		return texture;
	}

	// Try to replace the renderer's first material with its replacement in the current skin
	// Return true on success, false otherwise
	public static bool ReplaceFirstMaterial(Renderer renderer)
	{
		if ( msActive == null || renderer == null )
			return false;

		Material skinMaterial = null;

		// try to get replacement material
		if (msActive.mMaterialReplacementDict.TryGetValue(renderer.sharedMaterial, out skinMaterial))
		{
			// Assigning sharedMaterial swaps the slot without creating a per-renderer material
			// copy.
			renderer.sharedMaterial = skinMaterial;
			return true;
		}

		return false;
	}
}
