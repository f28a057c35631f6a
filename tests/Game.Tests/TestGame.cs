// Shared start for the tests: a fresh save folder, the game's static save state as a new process
// has it, the host started; typed commands; no exceptions from the game's callbacks.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

    public static string SaveDir { get; private set; }

    // A new, empty save folder and a start in it. Returns the screen.
    public static string Fresh()
    {
        if (SaveDir != null)
        {
            Directory.Delete(SaveDir, true);
        }
        SaveDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveDir);
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", SaveDir);
        return Restart();
    }

    // A start in the same save folder (in that scene, or the game's), as a new process: the vault
    // is read from the files again.
    public static string Restart(string scene = null)
    {
        // PlayerVault, GameSession and AdsManager keep some state in private statics that only a
        // new process clears; the rest is reset through the public members.
        typeof(PlayerVault).GetField("mData", Private).SetValue(null, null);
        typeof(PlayerVault).GetField("mDataLoaded", Private).SetValue(null, false);
        typeof(GameSession).GetField("msFirstLaunchOrUpgrade", Private).SetValue(null, null);
        typeof(AdsManager).GetField("msNextAdDenied", Private).SetValue(null, false);
        GameScene.BackKeyHandled = false;
        GameScene.GameMode = default(GameMode);
        GameScene.TVBeforeStart = false;
        TVPanelDriveCar.shownFromGameOverScreen = false;
        typeof(AchievementManager).GetField("msEarned", Private).SetValue(null, null);
        AchievementManager.unLocksThisRound.Clear();
        AchievementManager.emptyAchList();
        MainMenu.StartQueued = MainMenu.AdQueued = MainMenu.CrateAnimStarted = MainMenu.hasTestDrive = false;
        MainMenu.MoveToQueued = MainMenu.MenuMode.None;
        Ads.Reset();
        AppStore.NextPurchaseResult = AppStore.Result.Cancelled;
        AppStore.Owned.Clear();
        return Host.Start(scene);
    }

    // A new save past the first run (the tutorial): that many games played, the post-game offer
    // last shown at that game; then a start in it.
    public static void PastTheTutorial(int gamesPlayed, int postGameOfferGame = 0)
    {
        Fresh();
        PlayerVault.SetLong("GamesPlayed", gamesPlayed);
        PlayerVault.SetLong("GameTime", 60);
        PlayerVault.SetLong("PostGameOfferGame", postGameOfferGame);
        PlayerVault.Save(true);
        Restart();
    }

    // Runs the typed commands in turn; returns the last screen.
    public static string Run(params string[] commands)
    {
        string screen = Host.Screen();
        foreach (string command in commands)
        {
            screen = Host.Run(command);
            Assert.False(screen.StartsWith("no button") || screen.StartsWith("unknown command") || screen.StartsWith("bad command"), screen);
        }
        return screen;
    }

    public static bool Until(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            Host.Frames(1);
        }
        return done();
    }

    // The player car collects that many coins.
    public static void Collect(int coins)
    {
        for (int i = 0; i < coins; i++)
        {
            UnityEngine.Object.Instantiate(HostPrefabs.Current.Coin).OnTriggerEnter(PlayerCar.active.GetComponent<Collider>());
        }
    }

    // The traffic within that distance of the player car leaves the road.
    public static void ClearTraffic(float within)
    {
        Car player = PlayerCar.active.car;
        foreach (Car c in UnityEngine.Object.FindObjectsOfType<Car>())
        {
            if (c.playerCar == null && c.Autobahn != null && Mathf.Abs(c.BahnPosition - player.BahnPosition) < within)
            {
                c.RemoveLaneEntry();
                c.DespawnCar();
            }
        }
    }

    public static void NoExceptions()
    {
        Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions));
    }

    // Reaches AdsManager's protected time of the next allowed interstitial.
    public class Ads : AdsManager
    {
        public static void NextAdAfter(float time)
        {
            mShowNextAdAfter = time;
        }

        public static void Reset()
        {
            mShowNextAdAfter = 0;
            MayShowInterstitial = false;
        }
    }
}
