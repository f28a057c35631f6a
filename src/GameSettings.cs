using UnityEngine;

/// <summary>
/// The player's sound settings, kept in PlayerPrefs: Muted silences the game (MaxVolume is the
/// listener volume to use), IceMuted only the ice truck's music.
/// </summary>
public static class GameSettings
{
    public static bool Muted
    {
        get { return PlayerPrefs.GetInt("Muted", 0) != 0; }
        set { PlayerPrefs.SetInt("Muted", value ? 1 : 0); }
    }

    public static bool IceMuted
    {
        get { return PlayerPrefs.GetInt("IceMuted", 0) != 0; }
        set { PlayerPrefs.SetInt("IceMuted", value ? 1 : 0); }
    }

    public static float MaxVolume
    {
        get { return Muted ? 0f : 1f; }
    }
}
