/*
 * Restarts play by reloading the currently loaded scene by its index.
 */
using UnityEngine;

public class TestScene : MonoBehaviour
{
	public void RestartScene()
	{
		Application.LoadLevel(Application.loadedLevel);
	}
}
