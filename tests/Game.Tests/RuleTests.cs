/*
 * Checks two game rules through the test host: loading the menu scene sets the Crash game mode and
 * shows the saved Crash best, and an interstitial stays barred until its scheduled time has
 * passed.
 */
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void GameModeNamesAreOneMode()
    {
        TestGame.Fresh();
        PlayerVault.SetLong("BestCrash", 4321);
        // The menu's car sets CrashRun; the menu shows the Crash best.
        Engine.LoadScene(0);
        Host.Frames(1);
        Assert.Equal(GameMode.Crash, GameScene.GameMode);
        // The saved 4321 appears with a dollar sign and a thousands separator.
        Assert.Contains("Best: $4,321", Host.Texts());
        TestGame.NoExceptions();
    }

    [Fact]
    public void InterstitialWaitsForItsTime()
    {
        TestGame.Fresh();
        AdsManager.MayShowInterstitial = true;
        // Setting the next allowed time one real second ahead clears the flag at once; it returns
        // after 61 host frames.
        TestGame.Ads.NextAdAfter(Time.realtimeSinceStartup + 1f);
        Assert.False(AdsManager.MayShowInterstitial);
        Host.Frames(61);
        Assert.True(AdsManager.MayShowInterstitial);
    }
}
