/// <summary>
/// The run's mode. The menu names the modes Endless and Crash, the player car CrashRun and
/// InfinityRush; each pair is one mode, so the names share a value. Endless is the default.
/// </summary>
public enum GameMode
{
    Endless,
    Crash,
    InfinityRush = Endless,
    CrashRun = Crash,
}
