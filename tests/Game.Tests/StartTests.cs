/*
 * Checks the game's start in two ways. In process, through the test host, the main menu shows its
 * texts and buttons, background traffic keeps moving, and quit sets the host's quit request. As a
 * separate Host.dll process fed commands on standard input, the game's log must not report the
 * vault being loaded implicitly before the start loads it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsTheMainMenuAndRuns()
    {
        TestGame.Fresh();
        Assert.Contains("Tap to race", Host.Texts());
        Assert.Contains("Coins", Host.Texts());
        foreach (string button in new[] { "Go", "Garage", "Shop" })
        {
            Assert.Contains(Host.Buttons(), b => b.gameObject.name == button);
        }
        // The background traffic keeps driving; quit ends the loop.
        Car car = UnityEngine.Object.FindObjectsOfType<Car>().First(c => c.playerCar == null);
        Vector3 start = car.transform.position;
        // The start shows frame 1, so the header reads frame 121 after 120 more frames.
        Assert.StartsWith("== frame 121 (Game) ==", TestGame.Run("frames 120"));
        Assert.True(car.gameObject.activeSelf && (car.transform.position - start).magnitude > 10f);
        TestGame.Run("quit");
        Assert.True(Host.QuitRequested);
        TestGame.NoExceptions();
    }

    [Fact]
    public async Task TheStartLoadsTheVaultBeforeAnythingReadsIt()
    {
        TestGame.Fresh();
        // The program itself, with the game's log on.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
        start.Environment["GAME_LOG"] = "1";
        // The child process gets the folder that Fresh just created, so it starts from the same
        // empty save.
        start.Environment["GAME_SAVE_DIR"] = TestGame.SaveDir;
        using (Process host = Process.Start(start))
        {
            // Output is read asynchronously while standard error is read to its end, so neither
            // pipe can fill up and stall the child.
            Task<string> screen = host.StandardOutput.ReadToEndAsync();
            host.StandardInput.WriteLine("frames 2");
            // Closing input ends the command stream once the two frames have been requested.
            host.StandardInput.Close();
            string log = host.StandardError.ReadToEnd();
            Assert.True(host.WaitForExit(60000));
            Assert.Contains("== frame 3 (Game) ==\nTap to race", await screen);
            Assert.DoesNotContain("loaded implicitly", log);
        }
    }
}
