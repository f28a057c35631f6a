using System.Collections.Generic;

/// <summary>
/// Targets of the tiered and counted achievements; the descriptions show them in their {0} slot.
/// </summary>
public static class AchievementCostants
{
    // Total crash damage over all runs.
    public const int Vandal1 = 1000000;
    public const int Vandal2 = 5000000;
    public const int Vandal3 = 10000000;
    public const int Vandal4 = 50000000;
    public const int Vandal5 = 100000000;

    // Crash damage in one run.
    public const int CrashMaster1 = 100000;
    public const int CrashMaster2 = 250000;
    public const int CrashMaster3 = 500000;
    public const int CrashMaster4 = 1000000;
    public const int CrashMaster5 = 2000000;

    // Cars crashed into in one run.
    public const int SmashUp1 = 5;
    public const int SmashUp2 = 10;
    public const int SmashUp3 = 20;
    public const int SmashUp4 = 35;
    public const int SmashUp5 = 50;

    // Ice cream cones collected over all runs.
    public const int IceCones1 = 25;
    public const int IceCones2 = 100;
    public const int IceCones3 = 250;

    // Cars jumped over with the ice truck in one run.
    public const int JollyJumper1 = 3;
    public const int JollyJumper2 = 10;
    public const int JollyJumper3 = 25;

    // Police cars escaped in one run.
    public const int HotPursuit = 5;
    // Damage caused before the player's own crash.
    public const int SecretAgent = 50000;
    // Height a car reaches.
    public const int SkyHigh = 30;

    // Cars destroyed by the tank in one run.
    public const int Military1 = 10;
    public const int Military2 = 25;
    public const int Military3 = 50;

    // Sports cars crashed into in one run.
    public const int SpeedTrap = 3;
    // Wood trucks crashed into over all runs.
    public const int SafeTheForest = 25;
    // Cars drowned over all runs.
    public const int RisingWaterLevels = 50;

    /// <summary>
    /// Hidden achievements by the car that earns them; each section starts at its "Car:" entry,
    /// in the order Coupe, Pickup, IceTruck, Tank.
    /// </summary>
    public static readonly List<string> AchievementsToCars = new List<string>
    {
        "Coupe:", "BoostPro", "Unsmart",
        "Pickup:", "TNT",
        "IceTruck:", "JollyJumper1", "JollyJumper2", "JollyJumper3", "FeedTheFish",
        "Tank:", "Military1", "Military2", "Military3", "TankSmart"
    };
}
