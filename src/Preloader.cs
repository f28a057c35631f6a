using UnityEngine;

public static class Preloader
{
    /// <summary>
    /// The game's scene (MainMenu and Autobahn): the first scene, index 0, that GameResetScene
    /// returns to.
    /// </summary>
    public static int LoadedScene = 0;

    /// <summary>
    /// The start: the vault is loaded once, before any scene reads it, then the scene named (as
    /// the editor plays the scene that is open) or else the game's scene.
    /// </summary>
    public static void Load(string sceneName)
    {
        PlayerVault.Load();
        if (string.IsNullOrEmpty(sceneName))
        {
            Application.LoadLevel(LoadedScene);
        }
        else
        {
            Application.LoadLevel(sceneName);
        }
    }
}
