/*
 * For every renderer below this object, inactive ones included, each texture named in layerNames
 * is replaced with Skin's texture for it. Empty slots are left alone, and a null list does
 * nothing.
 */
using UnityEngine;

public class TerrainSkinner : MonoBehaviour
{
	public string[] layerNames;

	public void SkinTerrain()
	{
		if (this.layerNames == null)
		{
			return;
		}
		Renderer[] renderers = base.gameObject.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			Material material = renderers[i].material;
			for (int j = 0; j < this.layerNames.Length; j++)
			{
				Texture texture = material.GetTexture(this.layerNames[j]);
				if (texture != null)
				{
					material.SetTexture(this.layerNames[j], Skin.GetTexture(texture));
				}
			}
		}
	}
}
