/*
 * Holds settings only: object root, 512-by-512 output size, path prefix, GUI flag.
 */
using UnityEngine;

public class TextureRendererEditor : MonoBehaviour
{
	public GameObject objects;

	public int width = 512;

	public int height = 512;

	public string pathPrefix = "/Atlases/Source/Renderings/";

	protected bool enableGUI = true;
}
