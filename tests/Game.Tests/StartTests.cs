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
        Assert.StartsWith("== frame 121 (Game) ==", TestGame.Run("frames 120"));
        TestGame.NoExceptions();
    }
}
