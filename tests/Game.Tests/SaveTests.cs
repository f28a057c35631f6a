/*
 * Checks that the player vault persists across simulated restarts. TestGame.Restart clears the
 * game's private static state, so the vault is read back from its files each time. The tests cover
 * a shop purchase stored in a file where no key or value appears in plain form, a damaged save
 * file replaced by the previous save, coins and the chosen car kept after quitting mid-run, and
 * the reset scene emptying the vault.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class SaveTests
{
    [Fact]
    public void BoughtCoinsSurviveARestartInACipheredFile()
    {
        TestGame.Fresh();
        PlayerVault.SetString("CarModel", "Hovercraft");
        AppStore.NextPurchaseResult = AppStore.Result.Success;
        TestGame.Run("click Shop", "frames 240", "click $0.99");
        Assert.Equal(5000, PlayerVault.GetLong("Coins"));

        // Latin1 maps each byte to exactly one char, so any file content decodes and can be
        // searched for plain substrings.
        string file = Encoding.Latin1.GetString(File.ReadAllBytes(PlayerVault.FilePath));
        // Base64 padding is trimmed so the search still matches the encoded value when other data
        // follows it.
        foreach (string plain in new[] { "Coins", "CarModel", "Hovercraft", Convert.ToBase64String(Encoding.UTF8.GetBytes("Hovercraft")).TrimEnd('=') })
        {
            Assert.DoesNotContain(plain, file);
        }

        TestGame.Restart();
        Assert.Equal(5000, PlayerVault.GetLong("Coins"));
        Assert.Equal("Hovercraft", PlayerVault.GetString("CarModel"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void DamagedFileIsSetAsideAndTheBackupRead()
    {
        TestGame.Fresh();
        PlayerVault.SetLong("Coins", 700);
        // Two forced saves: the file holds 900, and reading 700 after the restart shows that the
        // earlier save was kept as a backup.
        PlayerVault.Save(true);
        PlayerVault.SetLong("Coins", 900);
        PlayerVault.Save(true);
        byte[] damaged = File.ReadAllBytes(PlayerVault.FilePath);
        // Flipping every bit of one byte damages the file without changing its length.
        damaged[20] ^= 0xFF;
        File.WriteAllBytes(PlayerVault.FilePath, damaged);

        TestGame.Restart();
        Assert.Equal(700, PlayerVault.GetLong("Coins"));
        // The damaged bytes must not stay in place: the file is either gone or rewritten.
        Assert.False(File.Exists(PlayerVault.FilePath) && File.ReadAllBytes(PlayerVault.FilePath).SequenceEqual(damaged));
        TestGame.NoExceptions();
    }

    [Fact]
    public void QuitMidRunKeepsItsCoinsAndTheChosenCar()
    {
        TestGame.Fresh();
        PlayerVault.AddToSet("UnlockedCars", "Coupe");
        PlayerVault.Save(true);
        TestGame.Restart();
        TestGame.Run("click Garage", "frames 130", "tap SpaceCoupe", "click BuyOrGo", "frames 500");
        // Each coin is instantiated and triggered against the player car's collider, so it counts
        // as collected.
        TestGame.Collect(4);
        long run = (long)PlayerCar.active.coinsCollected;
        TestGame.Run("quit");

        TestGame.Restart();
        Assert.Equal("Coupe", PlayerCar.active.modelName);
        Assert.True(run >= 4);
        // The fresh vault had no coins, so after the quit its total equals this run's coins alone.
        Assert.Equal(run, PlayerVault.GetLong("Coins"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void GameResetEmptiesTheVaultAndReturnsToTheGame()
    {
        TestGame.Fresh();
        PlayerVault.SetLong("Coins", 700);
        PlayerVault.AddToSet("UnlockedCars", "Tank");
        PlayerVault.Save(true);

        // Started in the reset scene, as `dotnet run --project host GameReset` does.
        Assert.EndsWith("(GameReset) ==\nbuttons:", TestGame.Restart(GameResetScene.kSceneName));
        // Two frames after the reset scene starts, the game scene is showing with zero coins.
        Assert.Contains("(Game) ==\nTap to race\nCoins\n0\n", TestGame.Run("frames 2"));
        Assert.False(PlayerVault.IsInSet("UnlockedCars", "Tank"));

        TestGame.Restart();
        // After a second restart the key is still absent, so the reset cleared the saved file and
        // not just the vault in memory.
        Assert.False(PlayerVault.KeyExists("Coins"));
        TestGame.NoExceptions();
    }
}
