using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class AchievementTests
{
    readonly ITestOutputHelper o;
    public AchievementTests(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Scratch()
    {
        int step = 90;
        TestGame.Fresh();
        TestGame.Run("click Go");
        int f = 0;
        while (f < 6000 && !(GameOverMenu.Instance.canvas.gameObject.activeSelf || TVPanel.instance.gameObject.activeSelf))
        {
            TestGame.Run("frames " + step, (f / step) % 2 == 0 ? "key LeftArrow" : "key RightArrow");
            f += step + 2;
        }
        PlayerCar p = Object.FindObjectOfType<PlayerCar>();
        o.WriteLine("collected " + p.coinsCollected + " earned " + p.coinsEarned + " vault " + PlayerVault.GetLong("Coins"));
        o.WriteLine(TestGame.Run("frames 60"));
        o.WriteLine(TestGame.Run("click GameOverBack", "frames 60"));
        o.WriteLine("vault " + PlayerVault.GetLong("Coins") + " " + Application.loadedLevelName + " ex " + Engine.Exceptions.Count);
        TestGame.Run("click Me", "frames 5");
        o.WriteLine("active " + MainMenu.Instance.UIAchievements.activeSelf);
        Engine.SetKey(KeyCode.Escape, true);
        Host.Frames(1);
        o.WriteLine("active " + MainMenu.Instance.UIAchievements.activeSelf + " handled " + GameScene.BackKeyHandled);
        Engine.SetKey(KeyCode.Escape, false);
        Host.Frames(1);
        o.WriteLine("active " + MainMenu.Instance.UIAchievements.activeSelf + " handled " + GameScene.BackKeyHandled + " uis " + Object.FindObjectsOfType<AchievementUI>().Length);
        Host.Frames(1);
        o.WriteLine("active " + MainMenu.Instance.UIAchievements.activeSelf + " handled " + GameScene.BackKeyHandled);
        o.WriteLine(string.Join("\n", Engine.Exceptions));
    }
}
