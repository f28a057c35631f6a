using System.IO;
using GooglePlayGames.BasicApi.SavedGame;

public static class GameSession
{
    private static bool? msFirstLaunchOrUpgrade;

    // The cloud saved game, opened once signed in to Google Play; null while not signed in.
    public static ISavedGameMetadata SavedGameMetadata;

    // Low-end devices skip effects and ads; the stand-in device is not one.
    public static bool IsLegacyDevice()
    {
        return false;
    }

    // True on the first launch of this build (the vault does not yet name its version).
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

    // Writes the vault as it is now (e.g. cleared by GameResetScene) and reads it back from the save file.
    public static void ReloadPlayerData()
    {
        PlayerVault.Save(true);
        PlayerVault.LoadBytes(File.ReadAllBytes(PlayerVault.FilePath));
    }
}
