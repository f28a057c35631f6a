/*
 * On start, clears the player vault, reloads session player data, then loads the scene named by
 * Preloader.LoadedScene.
 */
using UnityEngine;

public class GameResetScene : MonoBehaviour
{
	public static readonly string kSceneName = "GameReset";
	
	private void Start()
	{
		PlayerVault.Clear();
		GameSession.ReloadPlayerData();
		Application.LoadLevel(Preloader.LoadedScene);
	}
}
