using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using Xunit.Abstractions;

public class AdsTests
{
    readonly ITestOutputHelper o;
    public AdsTests(ITestOutputHelper o) { this.o = o; }

    int Shown() { return Analytics.Events.FindAll(e => e == "ad.shown").Count; }

    void ToGameOver()
    {
        int f = 0;
        while (f < 6000 && !(GameOverMenu.Instance.canvas.gameObject.activeSelf || TVPanel.instance.gameObject.activeSelf))
        {
            TestGame.Run("frames 40", (f / 40) % 2 == 0 ? "key LeftArrow" : "key RightArrow");
            f += 42;
        }
        o.WriteLine("over at " + f + " t " + Time.realtimeSinceStartup + " shown " + Shown() + " vault coins " + PlayerVault.GetLong("Coins") + " games " + PlayerVault.GetLong("GamesPlayed") + " tv " + TVPanel.instance.gameObject.activeSelf);
    }

    [Fact]
    public void Scratch()
    {
        TestGame.Fresh();
        TestGame.Run("click Go");
        ToGameOver();
        o.WriteLine(TestGame.Run("frames 30", "click GameOverBack", "frames 30"));
        o.WriteLine("shown " + Shown() + " vault coins " + PlayerVault.GetLong("Coins"));
        TestGame.Run("click Go");
        ToGameOver();
        o.WriteLine(TestGame.Run("frames 30"));
        if (TVPanel.instance.gameObject.activeSelf) o.WriteLine(TestGame.Run("click WatchVideo", "frames 30"));
        o.WriteLine("vault coins " + PlayerVault.GetLong("Coins") + " dyn " + PlayerVault.GetLong("Dynamite"));
        o.WriteLine(TestGame.Run("frames 120", "key Escape", "frames 60"));
        o.WriteLine(TestGame.Run("click Play", "frames 30"));
        o.WriteLine("shown " + Shown() + " td " + PlayerVault.GetString("TestDrive"));
        ToGameOver();
        o.WriteLine(TestGame.Run("frames 30"));
        o.WriteLine(TestGame.Run("click Play", "frames 30"));
        if (GameObject.Find("TestDriveWatch") != null) o.WriteLine(TestGame.Run("click TestDriveWatch", "frames 60"));
        o.WriteLine("shown " + Shown() + " td " + PlayerVault.GetString("TestDrive") + " has " + MainMenu.hasTestDrive);
        o.WriteLine(TestGame.Run("frames 60"));
        o.WriteLine(string.Join("\n", Engine.Exceptions));
    }
}
