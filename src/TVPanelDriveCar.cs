using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers a test drive of a locked car for a video. A won test drive is stored for the menu,
/// which shows it in a crate; from the game over screen a declined offer starts the next run.
/// </summary>
public class TVPanelDriveCar : RewardedVideoPanel
{
    public static bool shownFromGameOverScreen;

    public Text carLabel;
    private string mModel;

    void OnEnable()
    {
        if (!PlayerCar.CanTestDriveCar())
        {
            Decline();
            return;
        }

        mModel = PlayerCar.PickRandomTestDriveCar().modelName;
        carLabel.text = mModel;
    }

    protected override string VideoLocation
    {
        get { return "car"; }
    }

    protected override void OnVideoFinished(bool completed)
    {
        if (completed)
        {
            PlayerVault.SetString("TestDrive", mModel);
            PlayerVault.SetBool("TestDriveAlert", true);
            PlayerVault.Save();
        }

        if (shownFromGameOverScreen)
        {
            shownFromGameOverScreen = false;
            GameOverMenu.Instance.StartNewGame(!completed);
        }
        else if (completed)
        {
            GameScene.Restart();
        }
    }
}
