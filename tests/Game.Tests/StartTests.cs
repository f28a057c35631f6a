using System.Linq;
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
        Car car = Object.FindObjectsOfType<Car>().First(c => c.playerCar == null);
        Vector3 start = car.transform.position;
        Assert.StartsWith("== frame 121 (Game) ==", TestGame.Run("frames 120"));
        Assert.True(car.gameObject.activeSelf && (car.transform.position - start).magnitude > 10f);
        TestGame.Run("quit");
        Assert.True(Host.QuitRequested);
        TestGame.NoExceptions();
    }
}
