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
    private const int ksPreGameOfferEvery = 3;
    private const int ksPostGameOfferEvery = 2;
    // A run with at least this many coins is offered its coins again; a poorer one gets dynamite.
    private const int ksMinCoinsForCoinReward = 10;
    private const int ksDynamiteReward = 3;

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
        return PlayerVault.GetLong("GamesPlayed") - PlayerVault.GetLong("PreGameOfferGame") >= ksPreGameOfferEvery;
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
        if (coinsCollected >= ksMinCoinsForCoinReward)
        {
            type = RewardType.Coins;
            amount = coinsCollected;
        }
        else
        {
            type = RewardType.Dynamite;
            amount = ksDynamiteReward;
        }
        return PlayerVault.GetLong("GamesPlayed") + 1 - PlayerVault.GetLong("PostGameOfferGame") >= ksPostGameOfferEvery;
    }

    public static void PostGameRewardOfferShown()
    {
        PlayerVault.SetLong("PostGameOfferGame", PlayerVault.GetLong("GamesPlayed") + 1);
    }
}
