// Stands in for the BundleVersionBindings native plug-in: FilesDir is the save folder
// (GAME_SAVE_DIR, default ~/.game-save, created), IsDeviceTV is GAME_PLATFORM == "tv".
using System;
using System.IO;

public static class BundleVersionBindings
{
    public static string FilesDir
    {
        get
        {
            string dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-save");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static bool IsDeviceTV
    {
        get { return Environment.GetEnvironmentVariable("GAME_PLATFORM") == "tv"; }
    }
}
