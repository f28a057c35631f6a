using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The post-game offer: a video for the reward PlayerCar puts in reward and type at game over.
/// Watched or not, it goes on to the game over screen with the run's coins credited.
/// </summary>
public class TVPanel : RewardedVideoPanel
{
    public static int reward;
    public static RewardConstants.RewardType type;
    public static TVPanel instance;

    public Text rewardLabel;

    void Awake()
    {
        // Built active so that instance is set, then hidden until the game over shows it.
        instance = this;
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void OnEnable()
    {
        rewardLabel.text = reward + " " + type;
    }

    protected override string VideoLocation
    {
        get { return type == RewardConstants.RewardType.Coins ? "coins" : "dynamite"; }
    }

    /// <summary>
    /// Coins join the run's earned coins, so ProcessCoins credits them with the run, once.
    /// </summary>
    protected override void OnVideoFinished(bool completed)
    {
        PlayerCar player = PlayerCar.active;
        if (completed)
        {
            if (type == RewardConstants.RewardType.Coins)
            {
                player.coinsEarned = (long)player.coinsEarned + reward;
            }
            else
            {
                PlayerVault.SetLong("Dynamite", PlayerVault.GetLong("Dynamite") + reward);
                PlayerVault.SetLong("DynamiteTotal", PlayerVault.GetLong("DynamiteTotal") + reward);
            }
            GameOverMenu.Instance.canvas.QueueAchievement("_Reward");
        }
        player.ProcessCoins();
        GameOverMenu.Instance.Show();
    }
}
