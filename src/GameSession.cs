using System.IO;
using GooglePlayGames.BasicApi.SavedGame;

public static class GameSession
{
    private static bool? msFirstLaunchOrUpgrade;

    /// <summary>
    /// The cloud saved game, opened once signed in to Google Play; null while not signed in.
    /// </summary>
    public static ISavedGameMetadata SavedGameMetadata;

    /// <summary>
    /// Low-end devices skip effects and ads; the stand-in device is not one.
    /// </summary>
    public static bool IsLegacyDevice()
    {
        return false;
    }

    /// <summary>
    /// True on the first launch of this build (the vault does not yet name its version).
    /// </summary>
    public static bool FirstLaunchOrUpgrade
    {
        get
        {
            if (msFirstLaunchOrUpgrade == null)
            {
                string version = typeof(GameSession).Assembly.GetName().Version.ToString();
                msFirstLaunchOrUpgrade = PlayerVault.GetString("Version") != version;
                PlayerVault.SetString("Version", version);
            }
            return msFirstLaunchOrUpgrade.Value;
        }
    }

    /// <summary>
    /// Writes the vault as it is now (e.g. cleared by GameResetScene) and reads it back from the
    /// save file.
    /// </summary>
    public static void ReloadPlayerData()
    {
        PlayerVault.Save(true);
        PlayerVault.LoadBytes(File.ReadAllBytes(PlayerVault.FilePath));
    }
}
