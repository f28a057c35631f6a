using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    // Drives the run with a lane change every step frames until the game over screen (or the offer) shows.
    internal static PlayerCar DriveToGameOver(int step)
    {
        PlayerCar player = PlayerCar.active;
        for (int f = 0; f < 6000 && !GameOverMenu.Instance.canvas.gameObject.activeSelf && !TVPanel.instance.gameObject.activeSelf; f += step)
        {
            TestGame.Run("frames " + step, (f / step) % 2 == 0 ? "key LeftArrow" : "key RightArrow");
        }
        return player;
    }

    // With the traffic cleared, crashes into that many stopped cars, each put ahead in the player's
    // lane once the one before has crashed; then drives to the game over.
    internal static PlayerCar CrashInto(int cars)
    {
        PlayerCar player = PlayerCar.active;
        Assert.True(TestGame.Until(() => player.car.BahnPosition > 0, 300));
        TestGame.ClearTraffic(1000f);
        for (int i = 0; i < cars; i++)
        {
            int crashes = player.crashesTotal;
            Autobahn.Instance.CreateCar(Autobahn.Instance.cars[0], player.car.BahnPosition + 8f, player.car.Lane).speed = 0f;
            Assert.True(TestGame.Until(() => player.crashesTotal > crashes, 120));
        }
        return DriveToGameOver(40);
    }

    static long Paid(IEnumerable<string> names)
    {
        return names.Sum(n => (long)AchievementManager.giveCoins(n));
    }

    [Fact]
    public void CrashRunUnlocksSmashUpPaysItOnceAndKeepsIt()
    {
        TestGame.PastTheTutorial(1);
        TestGame.Run("click Go");
        PlayerCar player = CrashInto(5);
        string screen = TestGame.Run("frames 60");
        Assert.Contains("Smash Up 1", screen);
        Assert.Contains("Game Over", screen);
        List<string> earned = AchievementManager.getEarned();
        Assert.Contains("SmashUp1", earned);
        long coins = (long)player.coinsCollected + Paid(earned);
        Assert.Equal(coins, PlayerVault.GetLong("Coins"));

        Assert.Contains("Coins\n" + coins.ToString("#,0"), TestGame.Run("click GameOverBack", "frames 60"));
        TestGame.Restart();
        Assert.Equal(earned, AchievementManager.getEarned());
        Assert.Equal(coins, PlayerVault.GetLong("Coins"));

        // Unlocked again in a later round: neither queued nor paid.
        AchievementManager.UnlockAchievement("SmashUp1");
        Assert.Equal(0, AchievementManager.processCoins());
        TestGame.NoExceptions();
    }

    [Fact]
    public void GameOverPanelShowsTheIconOfWhatItPays()
    {
        TestGame.Fresh();
        AchievementPanel panel = GameOverMenu.Instance.canvas.achievementPanel;
        TVPanel.type = RewardConstants.RewardType.Dynamite;
        TVPanel.reward = 3;
        panel.SetAchievement("_Reward");
        Assert.Equal(panel.dynamiteSprite, panel.coinAfterTextLabel.sprite);
        // An achievement shown after it pays coins.
        panel.SetAchievement("SmashUp1");
        Assert.Equal("50", panel.coinsLabel.text);
        Assert.Equal(panel.coinSprite, panel.coinAfterTextLabel.sprite);
    }

    [Fact]
    public void AchievementsScreenListsEarnedThenProgressThenHintsAndBackCloses()
    {
        TestGame.Fresh();
        AchievementManager.UnlockAchievement("SmashUp1");
        AchievementManager.SafeToVault();
        PlayerVault.SetLong("AchProgress.Vandal1", 20);
        PlayerVault.Save(true);
        TestGame.Restart();

        string screen = TestGame.Run("click Me", "frames 5");
        string[] lines = screen.Split('\n');
        int first = System.Array.IndexOf(lines, "Leaderboards") + 1;
        Assert.Equal("Smash Up 1", lines[first]);
        Assert.Equal("Crash into 5 cars in one run.", lines[first + 1]);
        Assert.Contains("Vandal 1\nCause $ 1,000,000 of damage in total.\n100\n20 %", screen);
        Assert.Contains("Hidden Achievement\nUnlock the Tank to find this one.", screen);
        Assert.True(MainMenu.Instance.UIAchievements.activeSelf);
        // The list covers the menu: only its own buttons can be pressed.
        Assert.Contains("buttons: [AchievementsBack] [OnlineAchievements]", screen);
        Assert.DoesNotContain("[Sound]", screen);
        Assert.DoesNotContain("[BuyDynamite]", screen);
        // The platform's screen needs a sign-in, which the stand-in refuses: the list stays.
        TestGame.Run("click OnlineAchievements");
        Assert.True(MainMenu.Instance.UIAchievements.activeSelf);

        TestGame.Run("key Escape");
        Assert.False(MainMenu.Instance.UIAchievements.activeSelf);
        Assert.Contains("Tap to race", TestGame.Run("frames 5"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void TiersProgressAndHiddenAchievements()
    {
        TestGame.Fresh();
        // Progress only grows; reaching the target unlocks.
        AchievementManager.ProgressAchievement("IceCream1", 0.4f);
        AchievementManager.ProgressAchievement("IceCream1", 0.2f);
        Assert.Equal(40, PlayerVault.GetLong("AchProgress.IceCream1"));
        AchievementManager.ProgressAchievement("IceCream1", 1f);
        Assert.Contains("IceCream1", AchievementManager.getEarned());

        // A hidden one leaves the hidden list when earned; the cars' own achievements are kept but
        // neither listed nor shown at game over.
        Assert.Contains("TNT", AchievementManager.getHiddenAchievements());
        Assert.DoesNotContain("TNT", AchievementManager.getNonHiddenAchievements());
        AchievementManager.UnlockAchievement("TNT");
        Assert.DoesNotContain("TNT", AchievementManager.getHiddenAchievements());
        GameScene.UnlockCarAchievement("Coupe");
        Assert.Equal(new[] { "IceCream1", "TNT" }, AchievementManager.unLocksThisRound);
        Assert.Equal(new[] { "IceCream1", "TNT" }, AchievementManager.getEarned());

        // Sports cars count by their actual type, whatever type their crash counts as.
        for (int i = 0; i < AchievementCostants.SpeedTrap; i++)
        {
            PlayerCar.active.CarCrashed("Sports", "Cubara");
        }
        Assert.Contains("SpeedTrap", AchievementManager.getEarned());
    }
}
