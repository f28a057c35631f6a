/*
 * Tests the main menu: camera moves between modes along spline paths, buying a car or failing to
 * afford one, paint, dynamite, store prices and restores, coin-pack tokens, sound, and localized
 * texts. Each test starts with TestGame.Fresh, drives the menu with TestGame.Run, and checks
 * PlayerVault, the menu's state or the texts reported by Host. All, PathEnd and AtEndOf are shared
 * helpers that find components and check where the camera stops.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests
{
    static MainMenu Menu
    {
        get { return MainMenu.Instance; }
    }

    // The components of that type on every object, hidden ones too.
    static List<T> All<T>() where T : Component
    {
        List<T> list = new List<T>();
        foreach (GameObject go in Engine.Objects)
        {
            // GetComponents reads every component of type T on the object, because Engine.Objects
            // also lists hidden objects.
            list.AddRange(go.GetComponents<T>());
        }
        return list;
    }

    static Vector3 PathEnd(SplinePath path, bool reversed = false)
    {
        Transform t = path.transform;
        // A path's last child is its end. Travelling a path in reverse ends at the first child.
        return t.GetChild(reversed ? 0 : t.childCount - 1).position;
    }

    static void AtEndOf(SplinePath path, MainMenu.MenuMode mode, bool reversed = false)
    {
        Assert.Equal(mode, Menu.mode);
        // Seen from above: GameCamera keeps the camera at least lowerCameraLimit high.
        Vector3 d = GameCamera.mainCamera.transform.parent.position - PathEnd(path, reversed);
        // Compares only x and z, so the camera's height does not count.
        Assert.True(new Vector2(d.x, d.z).magnitude < 0.1f, d + " off the end of " + path.name);
    }

    [Fact]
    public void ButtonsAndBackKeyMoveBetweenModesAlongTheCameraPaths()
    {
        TestGame.Fresh();
        // A move to the mode already shown changes nothing and blocks no later move.
        Menu.moveToDefault();
        // 130 frames give one camera move along one path time to finish.
        TestGame.Run("click Garage", "frames 130");
        AtEndOf(Menu.cameraPathCarPark, MainMenu.MenuMode.Garage);
        TestGame.Run("click GarageShop", "frames 130");
        AtEndOf(Menu.cameraPathStore, MainMenu.MenuMode.Shop);
        TestGame.Run("key Escape", "frames 130");
        // Going back from the shop travels the store path in reverse and ends in the garage.
        AtEndOf(Menu.cameraPathStore, MainMenu.MenuMode.Garage, true);
        TestGame.Run("key Escape", "frames 130");
        AtEndOf(Menu.cameraPathCarPark, MainMenu.MenuMode.Default, true);
        // Shop from the main menu passes through the garage; its back goes there too.
        TestGame.Run("click Shop", "frames 260");
        AtEndOf(Menu.cameraPathStore, MainMenu.MenuMode.Shop);
        TestGame.Run("click ShopBack", "frames 130");
        Assert.Equal(MainMenu.MenuMode.Garage, Menu.mode);
        TestGame.NoExceptions();
    }

    [Fact]
    public void LockedCarShowsItsPriceAndIsBoughtForGoodAndStarts()
    {
        TestGame.Fresh();
        PlayerVault.SetLong("Coins", 1500);
        TestGame.Run("click Garage", "frames 130", "tap SpaceCoupe");
        // The locked Coupe's price is shown as "1,000".
        Assert.Contains("1,000", Host.Texts());
        TestGame.Run("click BuyOrGo");
        // 1500 minus the 1000 price leaves 500.
        Assert.Equal(500L, PlayerVault.GetLong("Coins"));
        Assert.True(PlayerVault.IsInSet("UnlockedCars", "Coupe"));
        // Go with the now unlocked car returns to the menu with it and starts the run; the car
        // it replaced is gone before it could be hit.
        TestGame.Run("click BuyOrGo", "frames 200");
        Assert.True(Menu.GameStarted);
        Assert.Equal("Coupe", PlayerCar.active.modelName);
        Assert.Equal(0, PlayerCar.active.crashesWithPlayer);
        TestGame.Run("quit");
        // After quitting and restarting, the purchase and the coin total are still there.
        TestGame.Restart();
        Assert.True(PlayerVault.IsInSet("UnlockedCars", "Coupe"));
        Assert.Equal(500L, PlayerVault.GetLong("Coins"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void TooFewCoinsForACarAskToVisitTheShop()
    {
        TestGame.Fresh();
        PlayerVault.SetLong("Coins", 300);
        string screen = TestGame.Run("click Garage", "frames 130", "tap SpaceCoupe", "click BuyOrGo");
        Assert.Contains("Not enough coins", Host.Texts());
        // The box is modal.
        Assert.EndsWith("buttons: [Visit] [Cancel]", screen);
        // 1000 minus the 300 held leaves 700 more coins needed.
        Assert.Contains("You need 700 more coins.\nVisit the shop to get more!", Host.Texts());
        TestGame.Run("click Visit", "frames 130");
        Assert.Equal(MainMenu.MenuMode.Shop, Menu.mode);
        // The dialog sent the player to the shop without charging or unlocking anything.
        Assert.Equal(300L, PlayerVault.GetLong("Coins"));
        Assert.False(PlayerVault.IsInSet("UnlockedCars", "Coupe"));
        TestGame.NoExceptions();
    }

    static string Paint()
    {
        // The paint is the name of the first renderer's shared material.
        return PlayerCar.active.GetComponentInChildren<MaterialChanger>().renderers[0].sharedMaterial.name;
    }

    [Fact]
    public void PaintIsChangedAndKeptForTheNextStart()
    {
        TestGame.Fresh();
        TestGame.Run("tap CarUp");
        Assert.Equal("Blue", Paint());
        TestGame.Run("tap CarDown");
        Assert.Equal("Red", Paint());
        // The second CarDown gives White, and starting a run with it makes it the colour restored
        // after the restart.
        TestGame.Run("tap CarDown", "click Go", "frames 10", "quit");
        TestGame.Restart();
        Assert.Equal("White", Paint());
        TestGame.NoExceptions();
    }

    [Fact]
    public void DynamiteCostsFiftyCoinsOrAsksForMore()
    {
        TestGame.Fresh();
        PlayerVault.SetLong("Coins", 60);
        TestGame.Run("click BuyDynamite");
        Assert.Equal(1L, PlayerVault.GetLong("Dynamite"));
        // 60 minus the 50-coin price leaves 10. The next buy is short by 50 minus 10, which is 40.
        Assert.Equal(10L, PlayerVault.GetLong("Coins"));
        TestGame.Run("click BuyDynamite");
        Assert.Contains("You need 40 more coins.\nVisit the shop to get more!", Host.Texts());
        Assert.Equal(1L, PlayerVault.GetLong("Dynamite"));
        // While the dialog waits, a tap on the road doesn't start the run.
        TestGame.Run("tap 640 400", "click Cancel", "frames 5");
        // The menu stayed in Default mode and no run began.
        Assert.False(Menu.GameStarted);
        Assert.Equal(MainMenu.MenuMode.Default, Menu.mode);
        TestGame.NoExceptions();
    }

    [Fact]
    public void ShopShowsTheStorePricesAndACancelledPurchaseCreditsNothing()
    {
        TestGame.Fresh();
        TestGame.Run("click Shop", "frames 260");
        List<string> texts = Host.Texts();
        foreach (StoreItem item in All<StoreItem>())
        {
            // Each StoreItem shows the price that inAppProductInfo lists for its itemId.
            Assert.Contains(GameScene.inAppProductInfo[item.itemId].price, texts);
        }
        Assert.Contains("5,000", texts);
        Assert.Contains("x 2", texts);
        // Neither click credits anything: coins stay at 0 and the coin factor stays at 1.
        TestGame.Run("click $0.99", "click $2.99");
        Assert.Equal(0L, PlayerVault.GetLong("Coins"));
        Assert.Equal(1, PlayerCar.active.CoinsFact);
        TestGame.NoExceptions();
    }

    [Fact]
    public void RestoreBringsBackOnlyTheDoublerAndCoinsThenCountTwice()
    {
        TestGame.Fresh();
        TestGame.Run("click Shop", "frames 260");
        TestGame.Collect(3);
        // Before the restore, coins count once, so 3 pickups give 3.
        Assert.Equal(3L, (long)PlayerCar.active.coinsCollected);
        AppStore.Owned.AddRange(new[] { "coin_doubler", "coins_5000" });
        AppStore.NextPurchaseResult = AppStore.Result.Success;
        GameScene.RestoreTransactions();
        TestGame.Run("frames 1");
        // The restore adds no coins, so the 5000-coin pack is not credited again.
        Assert.Equal(0L, PlayerVault.GetLong("Coins"));
        Assert.Contains("Purchased", string.Join("", Host.Texts()));
        TestGame.Collect(3);
        // The doubler is back: 3 more pickups count 6, for a total of 9.
        Assert.Equal(9L, (long)PlayerCar.active.coinsCollected);
        TestGame.NoExceptions();
    }

    [Fact]
    public void CoinPackCreditsEachTokenOnce()
    {
        TestGame.Fresh();
        CoinPack pack = Object.FindObjectOfType<CoinPack>();
        pack.SendMessage("Consume", "token1");
        pack.SendMessage("Consume", "token1");
        // The same token sent twice credits the pack's coins only once.
        Assert.Equal((long)pack.coins, PlayerVault.GetLong("Coins"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void SoundButtonsMuteAndUnmute()
    {
        TestGame.Fresh();
        TestGame.Run("click Sound");
        Assert.Equal(0f, AudioListener.volume);
        TestGame.Run("click Sound");
        Assert.Equal(1f, AudioListener.volume);

        PlayerVault.AddToSet("UnlockedCars", "IceTruck");
        PlayerVault.SetString("CarModel", "IceTruck");
        Engine.LoadScene(0);
        Host.Frames(1);
        AudioSource music = PlayerCar.active.GetComponent<IceTruck>().music;
        TestGame.Run("click Go", "frames 200", "click IceMusic");
        // The ice-truck's music button mutes its music and records the muted state in
        // GameSettings.
        Assert.Equal(0f, music.volume);
        Assert.True(GameSettings.IceMuted);
        TestGame.Run("click IceMusic");
        // Unmuting puts the music back to 0.5, not to full volume.
        Assert.Equal(0.5f, music.volume);
        TestGame.NoExceptions();
    }

    [Fact]
    public void TextsComeFromTheStringsFiles()
    {
        TestGame.Fresh();
        foreach (LocalizedText text in All<LocalizedText>())
        {
            // Every LocalizedText must find a string for its file and key.
            Assert.True(Localize.getLocalizedString(text.file, text.key, false) != null, "no string for " + text.key);
        }
        Assert.Contains("Tap to race", Host.Texts());
    }
}
