// Stands in for the MasterAudio sound manager: PlaySound records each sound asked for in Played.
using System.Collections.Generic;

public static class MasterAudio
{
    public enum SoundType { CashSound, FailedSound }

    public static readonly List<SoundType> Played = new List<SoundType>();

    public static void PlaySound(SoundType sound)
    {
        Played.Add(sound);
    }
}
