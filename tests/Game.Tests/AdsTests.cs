/*
 * Tests the ads and rewarded videos as a player meets them: the interstitial after game over and
 * its 30-second gap, the post-game coin reward, the test drive won by video, the weighting of
 * offered cars, losing a test drive, and the offer checks in RewardConstants. Each test sets up
 * the player with TestGame and PlayerVault, then plays the game through TestGame.Run commands.
 * Drive ends a run at game over. Shown counts ad events so that a test can compare the count
 * before and after a step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class AdsTests
{
    static int Shown()
    {
        // Counts every "ad.shown" event recorded so far. Tests compare it with an earlier count,
        // so events from earlier steps don't affect the result.
        return Analytics.Events.FindAll(e => e == "ad.shown").Count;
    }

    // The run ended by a crash off the road's right edge (from the start lane, 3), no traffic near.
    static PlayerCar Drive(string start = "click Go")
    {
        // Lets the car reach the road before the traffic is cleared.
        TestGame.Run(start, "frames 160");
        // Clears traffic within 1000 so the crash comes from the road edge and not from another
        // car.
        TestGame.ClearTraffic(1000f);
        TestGame.Run("key RightArrow");
        // Hands over to the shared helper with 40 and returns the player's car at game over.
        return AchievementTests.DriveToGameOver(40);
    }

    [Fact]
    public void BackFromGameOverShowsAnInterstitialNotAgainWithin30Seconds()
    {
        // Past the tutorial, with no reward offered at game over; no ad networks stored yet, so the
        // default one is.
        TestGame.PastTheTutorial(1, 10);
        // Nothing has been stored before this read, so the preference holds the default network's
        // name.
        Assert.Equal("inmobi", PlayerPrefs.GetString("AdNetworks"));
        int shown = Shown();
        Drive();
        // Going back from game over reaches the main menu ("Tap to race"), and exactly one ad was
        // shown on the way.
        Assert.Contains("Tap to race", TestGame.Run("frames 30", "click GameOverBack", "frames 30"));
        Assert.Equal(shown + 1, Shown());
        float last = Time.realtimeSinceStartup;

        Drive();
        TestGame.Run("frames 30", "click GameOverBack", "frames 30");
        Assert.True(Time.realtimeSinceStartup - last < 30f);
        Assert.Equal(shown + 1, Shown());
        TestGame.NoExceptions();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PostGameOfferGrantsCoinsWhenWatchedAndCreditsTheRunOnce(bool watch)
    {
        // The second game is offered a reward; this run collects 12 coins and those on
        // its road, and crashes into a car.
        TestGame.PastTheTutorial(1);
        TestGame.Run("click Go");
        TestGame.Collect(12);

        PlayerCar player = AchievementTests.CrashInto(1);
        // The run's coin total as a long, so it can be compared with the vault's "Coins".
        long run = (long)player.coinsCollected;
        Assert.True(run >= 12, "coins " + run);
        string offer = TestGame.Run("frames 30");
        // The offer names the run's own coin count, for example "15 Coins".
        Assert.Contains(run + " Coins", offer);
        Assert.EndsWith("buttons: [WatchVideo] [NoThanks]", offer);
        string screen = TestGame.Run(watch ? "click WatchVideo" : "click NoThanks", "frames 60");
        Assert.Contains("Game Over", screen);
        // The reward line with the run's coins appears only on the watched path.
        Assert.Equal(watch, screen.Contains("Reward\n" + run));

        // Only the watched path shows a TapToContinue button, and the declined path just reads the
        // screen. Both then go back to the menu, where the coins are counted.
        TestGame.Run("frames 120", watch ? "click TapToContinue" : "screen", "frames 60", "click GameOverBack", "frames 30");
        // Watched: the run's coins plus an equal reward, so a 15-coin run leaves 30. Declined:
        // just 15. Any higher total would mean the run was credited twice.
        Assert.Equal(watch ? 2 * run : run, PlayerVault.GetLong("Coins"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void TestDriveWonByVideoIsOneRunInThatCarWithNoAdBefore()
    {
        // The pre-game offer is due after this run; the post-game one is not.
        TestGame.PastTheTutorial(2, 3);

        Drive();
        string screen = TestGame.Run("frames 30", "click Play", "frames 5");
        string car = PlayerVault.GetString("TestDrive");
        // No test drive is held before the video is watched.
        Assert.Null(car);
        Assert.Contains("Test drive", screen);
        Assert.EndsWith("buttons: [TestDriveWatch] [TestDriveDecline]", screen);
        int shown = Shown();
        screen = TestGame.Run("click TestDriveWatch", "frames 40");
        car = PlayerVault.GetString("TestDrive");
        // The won car is one of the testable models.
        Assert.Contains(car, PlayerCar.ksTestableCars);
        Assert.Contains("You have won a test drive!", screen);
        Assert.NotNull(GameObject.Find("TestDriveCrate(Clone)"));
        // Winning by video adds no "ad.shown" event, so no interstitial came before the test
        // drive.
        Assert.Equal(shown, Shown());

        // Go was already clicked here, so the following Drive starts with "frames 1" instead.
        TestGame.Run("click OK", "click Go", "frames 60");
        Assert.Equal(car, PlayerCar.active.modelName);
        Drive("frames 1");
        TestGame.Run("frames 30", "click GameOverBack", "frames 30");
        // After one run and back to the menu, the player is in the Sedan again: the test drive
        // lasted a single run.
        Assert.Equal("Sedan", PlayerCar.active.modelName);
        TestGame.NoExceptions();
    }

    [Fact]
    public void TestDriveOffersTheCheaperLockedCarsMoreOften()
    {
        TestGame.Fresh();
        // An unlocked car must never be offered.
        PlayerVault.AddToSet("UnlockedCars", "CopCar");
        GameObject offer = MainMenu.Instance.TVOfferTryCar;
        var offered = new Dictionary<string, int>();
        // Each activation of the panel draws a new car, so 300 toggles give 300 samples.
        for (int i = 0; i < 300; i++)
        {
            offer.SetActive(true);
            string car = offer.GetComponent<TVPanelDriveCar>().carLabel.text;
            // GetValueOrDefault starts a car's first count at 0.
            offered[car] = offered.GetValueOrDefault(car) + 1;
            offer.SetActive(false);
        }
        // Weight 1/price: the Coupe (1,000) comes ten times as often as the Hovercraft (10,000).
        Assert.False(offered.ContainsKey("CopCar"));
        // The expected ratio is 10. The range of 5 to 20 leaves room for the randomness of 300
        // draws.
        Assert.InRange(offered["Coupe"], 5 * offered["Hovercraft"], 20 * offered["Hovercraft"]);
        // The counts must fall in order of price: cheaper cars are offered more.
        Assert.True(offered["Pickup"] > offered["IceTruck"] && offered["IceTruck"] > offered["Hovercraft"]);
        TestGame.NoExceptions();
    }

    [Fact]
    public void ChoosingAnotherCarWarnsThatTheTestDriveIsLost()
    {
        TestGame.Fresh();
        PlayerVault.SetString("TestDrive", "Coupe");
        // The vault is saved before the restart so that the restarted game starts in the
        // test-drive Coupe.
        PlayerVault.Save(true);
        TestGame.Restart();
        Assert.Equal("Coupe", PlayerCar.active.modelName);
        // Tapping a different car in the garage brings up the warning while the crate is still
        // shown.
        string screen = TestGame.Run("click Garage", "frames 240", "tap SpaceSedan", "frames 5");
        Assert.Contains("If you choose another car, you will lose your test drive.", screen);
        Assert.NotNull(GameObject.Find("TestDriveCrate(Clone)"));
        // Continue accepts the loss: the crate, the stored test drive and the menu's flag all
        // clear.
        TestGame.Run("click Continue", "frames 5");
        Assert.Null(GameObject.Find("TestDriveCrate(Clone)"));
        Assert.Null(PlayerVault.GetString("TestDrive"));
        Assert.False(MainMenu.hasTestDrive);
        TestGame.NoExceptions();
    }

    [Fact]
    public void PoorRunsAreOfferedDynamiteAndNoPreGameOfferWhileATestDriveIsHeld()
    {
        TestGame.Fresh();
        RewardConstants.RewardType type;
        int amount;
        PlayerVault.SetLong("GamesPlayed", 1);
        // With one game played, a run worth 5 is offered a reward: 3 dynamite.
        Assert.True(RewardConstants.CheckForPostGameRewardOffer(5, out type, out amount));
        Assert.Equal(RewardConstants.RewardType.Dynamite, type);
        Assert.Equal(3, amount);
        // The third game is due a pre-game offer, but not while a test drive waits.
        PlayerVault.SetLong("GamesPlayed", 3);
        PlayerVault.SetString("TestDrive", "Coupe");
        Assert.False(RewardConstants.CheckForPreGameRewardOffer());
    }
}
