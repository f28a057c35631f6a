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

    /// <summary>
    /// A new, empty save folder and a start in it. Returns the screen.
    /// </summary>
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

    /// <summary>
    /// A start in the same save folder, as a new process: the vault is read from the files again.
    /// </summary>
    public static string Restart()
    {
        // PlayerVault and GameSession keep what they read in private statics that only a new
        // process clears; the rest is reset through the public members.
        typeof(PlayerVault).GetField("mData", Private).SetValue(null, null);
        typeof(PlayerVault).GetField("mDataLoaded", Private).SetValue(null, false);
        typeof(GameSession).GetField("msFirstLaunchOrUpgrade", Private).SetValue(null, null);
        AchievementManager.LoadFromVault();
        AchievementManager.unLocksThisRound.Clear();
        AchievementManager.emptyAchList();
        MainMenu.StartQueued = MainMenu.AdQueued = MainMenu.CrateAnimStarted = MainMenu.hasTestDrive = false;
        MainMenu.MoveToQueued = MainMenu.MenuMode.None;
        Ads.Reset();
        AppStore.NextPurchaseResult = AppStore.Result.Cancelled;
        AppStore.Owned.Clear();
        return Host.Start();
    }

    /// <summary>
    /// Runs the typed commands in turn; returns the last screen.
    /// </summary>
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

    public static void NoExceptions()
    {
        Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions));
    }

    /// <summary>
    /// Reaches AdsManager's protected time of the next allowed interstitial.
    /// </summary>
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
