// A run: start, road and traffic, steering, coins, crashes, game over, pause, tutorial, cargo, water.
using System;
using UnityEngine;
using Xunit;

public class RunTests
{
    static PlayerCar P { get { return PlayerCar.active; } }

    // A fresh save; past the tutorial unless asked for it.
    static void NewGame(bool tutorial = false, string car = null)
    {
        TestGame.Fresh();
        if (!tutorial)
        {
            PlayerVault.SetLong("GameTime", 100);
        }
        if (car != null)
        {
            PlayerVault.AddToSet("UnlockedCars", car);
            PlayerVault.SetString("CarModel", car);
        }
        Engine.LoadScene(0);
        Host.Frames(1);
    }

    static bool Until(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            Host.Frames(1);
        }
        return done();
    }

    static int Traffic(int side)
    {
        int n = 0;
        foreach (Car c in UnityEngine.Object.FindObjectsOfType<Car>())
        {
            n += c.playerCar == null && c.Lane * side > 0 ? 1 : 0;
        }
        return n;
    }

    [Fact]
    public void GoTapOrReturnStartsARunOnAnEndlessRoad()
    {
        NewGame(true);
        foreach (string start in new[] { "key Return", "tap 640 400" })
        {
            TestGame.Run(start);
            Assert.True(P.gameStarted, start);
            Engine.LoadScene(0);
            Host.Frames(1);
        }
        TestGame.Run("click Go", "frames 700");
        Car car = P.car;
        Assert.True(car.BahnPosition > 300f && car.Lane == 3 && !car.HasCrashed);
        Assert.True(car.speed > car.initialSpeed);
        foreach (string label in new[] { "Damage", "Multiplier", "Coins", "Dynamite" })
        {
            Assert.Contains(label, Host.Texts());
        }
        // Road parts and traffic lie around the car; those left behind went back to their pools.
        foreach (string pool in new[] { "Bahn", "Vehicles" })
        {
            int active = 0, idle = 0;
            float ahead = float.MinValue;
            foreach (Transform t in PathologicalGames.PoolManager.Pools[pool].transform)
            {
                if (!t.gameObject.activeSelf)
                {
                    idle++;
                    continue;
                }
                active++;
                float z = t.position.z - car.transform.position.z;
                Assert.True(z > -300f, pool + " " + t.name + " left behind at " + z);
                ahead = Mathf.Max(ahead, z);
            }
            Assert.True(active > 0 && idle > 0 && ahead > 150f, pool + ": " + active + " " + idle + " " + ahead);
        }
        TestGame.NoExceptions();
    }

    [Fact]
    public void KeysAndSwipesChangeLanesAndTheEdgeCrashes()
    {
        NewGame();
        TestGame.Run("click Go", "frames 160");
        string[] moves = { "key LeftArrow", "swipe 640 400 -200 0", "swipe 640 400 200 0", "key D" };
        int[] lanes = { 2, 1, 2, 3 };
        for (int i = 0; i < moves.Length; i++)
        {
            TestGame.Run(moves[i], "frames 30");
            Assert.Equal(lanes[i], P.car.Lane);
        }
        Assert.False(P.car.HasCrashed);
        TestGame.Run("key RightArrow", "frames 10");
        Assert.True(P.car.HasCrashed);
        TestGame.NoExceptions();
    }

    [Fact]
    public void CoinsCollectedAddTheirAmountToTheHud()
    {
        NewGame(true);
        TestGame.Run("click Go");
        long last = 0;
        // Each step is a coin's amount, and the HUD shows the sum.
        for (int i = 0; i < 900 && last < 3; i++)
        {
            Host.Frames(1);
            long coins = P.coinsCollected;
            Assert.Contains(coins - last, new long[] { 0, 1, 5 });
            last = coins;
        }
        Assert.Equal(3L, last);
        Assert.Contains("3", Host.Texts());
        TestGame.NoExceptions();
    }
}
