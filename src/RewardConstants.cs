/// <summary>
/// When the rewarded-video offers come up. Both count games with the vault's GamesPlayed and
/// remember in the vault at which game count they were last shown.
/// </summary>
public static class RewardConstants
{
    public enum RewardType
    {
        Coins,
        Dynamite
    }

    // The test drive (pre-game) offer comes every third game, the post-game reward every second.
    public const int PreGameOfferEvery = 3;
    public const int PostGameOfferEvery = 2;
    // A run with at least this many coins is offered its coins again; a poorer one gets dynamite.
    public const int MinCoinsForCoinReward = 10;
    public const int DynamiteReward = 3;

    /// <summary>
    /// Asked on the game over screen, after the run's coins (and its game) were counted; never
    /// while a test drive is waiting.
    /// </summary>
    public static bool CheckForPreGameRewardOffer()
    {
        string testDrive = PlayerVault.GetString("TestDrive");
        if (testDrive != null && testDrive != "none")
        {
            return false;
        }
        return PlayerVault.GetLong("GamesPlayed") - PlayerVault.GetLong("PreGameOfferGame") >= PreGameOfferEvery;
    }

    public static void PreGameRewardOfferShown()
    {
        PlayerVault.SetLong("PreGameOfferGame", PlayerVault.GetLong("GamesPlayed"));
    }

    /// <summary>
    /// Asked at game over before the run is counted, so the run itself is the + 1. E.g. 40 coins
    /// collected offers 40 more coins; 5 coins offers 3 dynamite.
    /// </summary>
    public static bool CheckForPostGameRewardOffer(int coinsCollected, out RewardType type, out int amount)
    {
        if (coinsCollected >= MinCoinsForCoinReward)
        {
            type = RewardType.Coins;
            amount = coinsCollected;
        }
        else
        {
            type = RewardType.Dynamite;
            amount = DynamiteReward;
        }
        return PlayerVault.GetLong("GamesPlayed") + 1 - PlayerVault.GetLong("PostGameOfferGame") >= PostGameOfferEvery;
    }

    public static void PostGameRewardOfferShown()
    {
        PlayerVault.SetLong("PostGameOfferGame", PlayerVault.GetLong("GamesPlayed") + 1);
    }
}
