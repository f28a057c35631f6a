using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Earned achievements are kept in PlayerVault ("Achievements" set); progress is stored at once as
/// a percent under "AchProgress." + name. Unlocks of a round are paid out by processCoins.
/// </summary>
public static class AchievementManager
{
    /// <summary>
    /// Every achievement in list order with its coin reward; hidden ones are listed last.
    /// </summary>
    private static readonly Dictionary<string, object> msCoins = Utils.CreateDictionary(
        "SmashUp1", 50, "SmashUp2", 100, "SmashUp3", 250, "SmashUp4", 500, "SmashUp5", 1000,
        "CrashMaster1", 50, "CrashMaster2", 100, "CrashMaster3", 250, "CrashMaster4", 500, "CrashMaster5", 1000,
        "Vandal1", 100, "Vandal2", 250, "Vandal3", 500, "Vandal4", 1000, "Vandal5", 2500,
        "IceCream1", 100, "IceCream2", 250, "IceCream3", 500,
        "HotPursuit", 250, "SecretAgent", 250, "SkyHigh", 250, "SpeedTrap", 100,
        "SafeTheForest", 250, "RisingWaterLevels", 250,
        "NatureBoy", 250, "Zero", 100, "LetsGoDiving", 250,
        "BoostPro", 100, "Unsmart", 250, "TNT", 250,
        "JollyJumper1", 100, "JollyJumper2", 250, "JollyJumper3", 500, "FeedTheFish", 250,
        "Military1", 100, "Military2", 250, "Military3", 500, "TankSmart", 250
    );

    private static readonly string[] msHiddenGeneric = { "NatureBoy", "Zero", "LetsGoDiving" };
    private static readonly string ksVaultKey = "Achievements";

    private static List<string> msEarned;
    // Unlocks of this round already paid by processCoins.
    private static List<string> msAchList = new List<string>();
    public static List<string> unLocksThisRound = new List<string>();

    private static List<string> Earned
    {
        get
        {
            if (msEarned == null)
            {
                LoadFromVault();
            }
            return msEarned;
        }
    }

    static bool IsHidden(string name)
    {
        return AchievementCostants.AchievementsToCars.Contains(name) || System.Array.IndexOf(msHiddenGeneric, name) >= 0;
    }

    /// <summary>
    /// Tiers share a key without their number, e.g. "SmashUp2" gives key "SmashUp" and the title
    /// "Smash Up 2"; other names are their own key.
    /// </summary>
    public static void getTitle(string name, out string key, out string title)
    {
        key = name.TrimEnd("0123456789".ToCharArray());
        title = (key + "_Title").l("Achievements");
        if (key != name)
        {
            title += " " + name.Substring(key.Length);
        }
    }

    public static int giveCoins(string name)
    {
        object coins;
        return msCoins.TryGetValue(name, out coins) ? (int)coins : 0;
    }

    /// <summary>
    /// A copy in unlock order, oldest first; the cars' own achievements (their model names, kept
    /// for SynchUp) are not listed.
    /// </summary>
    public static List<string> getEarned()
    {
        return Earned.FindAll(msCoins.ContainsKey);
    }

    public static List<string> getNonHiddenAchievements()
    {
        List<string> list = new List<string>();
        foreach (string name in msCoins.Keys)
        {
            if (!IsHidden(name))
            {
                list.Add(name);
            }
        }
        return list;
    }

    /// <summary>
    /// Hidden achievements not earned yet; earned ones appear with the earned list.
    /// </summary>
    public static List<string> getHiddenAchievements()
    {
        List<string> list = new List<string>();
        foreach (string name in msCoins.Keys)
        {
            if (IsHidden(name) && !Earned.Contains(name))
            {
                list.Add(name);
            }
        }
        return list;
    }

    public static void LoadFromVault()
    {
        msEarned = new List<string>(PlayerVault.GetSet(ksVaultKey));
    }

    public static void SafeToVault()
    {
        PlayerVault.SetSet(ksVaultKey, Earned.ToArray());
    }

    /// <summary>
    /// Reports the earned achievements to the signed-in social platform.
    /// </summary>
    public static void SynchUp()
    {
        if (!Social.localUser.authenticated)
        {
            return;
        }

        foreach (string name in Earned)
        {
            Social.ReportProgress(name, 100.0, delegate(bool success) { });
        }
    }

    public static void emptyAchList()
    {
        msAchList.Clear();
    }

    /// <summary>
    /// Queues this round's unlocks on the game over screen and returns their coins; an unlock is
    /// paid only the first time it is processed.
    /// </summary>
    public static long processCoins()
    {
        long coins = 0;
        foreach (string name in unLocksThisRound)
        {
            if (!msAchList.Contains(name))
            {
                msAchList.Add(name);
                coins += giveCoins(name);
                if (GameOverMenu.Instance != null)
                {
                    GameOverMenu.Instance.canvas.QueueAchievement(name);
                }
            }
        }
        return coins;
    }

    /// <summary>
    /// Earned achievements are ignored, so each is unlocked and paid once. A car's achievement
    /// is not shown at game over.
    /// </summary>
    public static void UnlockAchievement(string name)
    {
        if (Earned.Contains(name))
        {
            return;
        }

        Earned.Add(name);
        if (msCoins.ContainsKey(name))
        {
            unLocksThisRound.Add(name);
        }
    }

    /// <summary>
    /// progress is a fraction of the target; 1 or more unlocks the achievement. The stored percent
    /// only grows.
    /// </summary>
    public static void ProgressAchievement(string name, float progress)
    {
        if (progress >= 1f)
        {
            UnlockAchievement(name);
            return;
        }

        if (Earned.Contains(name))
        {
            return;
        }

        string key = "AchProgress." + name;
        long percent = (long)(progress * 100f);
        if (percent > PlayerVault.GetLong(key))
        {
            PlayerVault.SetLong(key, percent);
        }
    }
}
