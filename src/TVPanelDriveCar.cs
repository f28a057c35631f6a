using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers a test drive of a locked car for a video. A won test drive is stored for the menu,
/// which shows it in a crate; from the game over screen a declined offer starts the next run.
/// </summary>
public class TVPanelDriveCar : MonoBehaviour
{
    public static bool shownFromGameOverScreen;

    public Text carLabel;
    private string mModel;

    void OnEnable()
    {
        List<string> locked = new List<string>();
        foreach (string model in PlayerCar.ksTestableCars)
        {
            PlayerCar car = MainMenu.Instance.GetCarPrefab(model, true);
            if (car.modelName == model && !car.IsUnlocked)
            {
                locked.Add(model);
            }
        }

        if (locked.Count == 0)
        {
            Decline();
            return;
        }

        mModel = locked[Random.Range(0, locked.Count)];
        carLabel.text = mModel;
    }

    public void WatchVideo()
    {
        gameObject.SetActive(false);
        if (!AdsManager.Instance.ShowRewardedVideo("car", OnVideoFinished))
        {
            OnVideoFinished(false);
        }
    }

    public void Decline()
    {
        gameObject.SetActive(false);
        OnVideoFinished(false);
    }

    void OnVideoFinished(bool completed)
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
