using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void GameModeNamesAreOneMode()
    {
        Assert.Equal(GameMode.Endless, GameMode.InfinityRush);
        TestGame.Fresh();
        PlayerVault.SetLong("BestCrash", 4321);
        // The menu's car sets CrashRun; the menu shows the Crash best.
        Engine.LoadScene(0);
        Host.Frames(1);
        Assert.Equal(GameMode.Crash, GameScene.GameMode);
        Assert.Contains("Best: $4,321", Host.Texts());
        TestGame.NoExceptions();
    }

    [Fact]
    public void CoinsCountOnceAndTwiceWithTheDoubler()
    {
        TestGame.Fresh();
        PlayerCar player = Object.FindObjectOfType<PlayerCar>();
        Assert.Equal(1, player.CoinsFact);
        Collect(player, 3);
        Assert.Equal(3L, (long)player.coinsCollected);

        AppStore.NextPurchaseResult = AppStore.Result.Success;
        GameScene.PurchaseResult result = GameScene.PurchaseResult.Error;
        GameScene.PurchaseProduct("coin_doubler", r => result = r);
        Assert.Equal(GameScene.PurchaseResult.Success, result);
        Assert.Equal(2, player.CoinsFact);
        Collect(player, 3);
        Assert.Equal(9L, (long)player.coinsCollected);
        TestGame.NoExceptions();
    }

    static void Collect(PlayerCar player, int coins)
    {
        for (int i = 0; i < coins; i++)
        {
            Object.Instantiate(HostPrefabs.Current.Coin).OnTriggerEnter(player.GetComponent<Collider>());
        }
    }

    [Fact]
    public void CarsAreUnlockedByPurchaseOrFree()
    {
        TestGame.Fresh();
        PlayerCar free = HostPrefabs.Current.PlayerCars.Find(c => c.unlockPrice == 0);
        PlayerCar paid = HostPrefabs.Current.PlayerCars.Find(c => c.unlockPrice > 0);
        Assert.True(free.IsUnlocked);
        Assert.False(paid.IsUnlocked);
        PlayerVault.AddToSet("UnlockedCars", paid.modelName);
        Assert.True(paid.IsUnlocked);
    }

    [Fact]
    public void InterstitialWaitsForPermissionAndItsTime()
    {
        TestGame.Fresh();
        AdsManager.MayShowInterstitial = false;
        Assert.False(AdsManager.MayShowInterstitial);
        AdsManager.MayShowInterstitial = true;
        TestGame.Ads.NextAdAfter(Time.realtimeSinceStartup + 1f);
        Assert.False(AdsManager.MayShowInterstitial);
        Host.Frames(61);
        Assert.True(AdsManager.MayShowInterstitial);
    }

    [Fact]
    public void DataViewIsFoundFromItsObject()
    {
        TestGame.Fresh();
        StoreItem item = Object.FindObjectOfType<StoreItem>();
        Assert.Equal("PositionMarker", item.gameObject.GetDataView<Transform>("PositionMarker").name);
        Assert.Throws<KeyNotFoundException>(() => new GameObject("Plain").GetDataView<Transform>());
    }
}
