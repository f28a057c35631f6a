using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's session-wide switches and its doors to the outside services: ads (AdsManager),
/// analytics, the app store, leaderboards, achievements, and the message box.
/// </summary>
public static class GameScene
{
    public class ProductInfo
    {
        public string price;
    }

    public enum PurchaseResult
    {
        Success,
        Cancelled,
        ValidationFailed,
        Error
    }

    public const string gpgHighestDamage = "leaderboard_highest_damage";
    public const string gpgHighestDamageSecret = "leaderboard_highest_damage_secret";

    public static GameMode GameMode;
    public static bool TVBeforeStart;

    /// <summary>
    /// Prices by product id, as the store reports them.
    /// </summary>
    public static Dictionary<string, ProductInfo> inAppProductInfo = LoadProductInfo();

    static int msBackKeyFrame = -1;
    static GameObject msMessageBox;

    /// <summary>
    /// Set by the first back-key handler of a frame so the others ignore the same press; it
    /// holds for that frame only.
    /// </summary>
    public static bool BackKeyHandled
    {
        get { return msBackKeyFrame == Time.frameCount; }
        set { msBackKeyFrame = value ? Time.frameCount : -1; }
    }

    /// <summary>
    /// True while a message box waits for an answer, so taps don't reach the scene behind it.
    /// </summary>
    public static bool InputBlocked
    {
        get { return msMessageBox != null; }
    }

    public static bool IsKamcordEnabled
    {
        get { return false; }
    }

    public static bool MayShowInterstitial
    {
        set { AdsManager.MayShowInterstitial = value; }
    }

    public static void DisableFog()
    {
        RenderSettings.fog = false;
    }

    public static void EnableFog(bool enable)
    {
        RenderSettings.fog = enable;
    }

    public static void Restart()
    {
        Application.LoadLevel(Application.loadedLevel);
    }

    public static void LogEvent(string eventName)
    {
        AnalyticsProvider.CustomEvent(eventName);
    }

    /// <summary>
    /// parameters alternate names and values, e.g. { "car", "Coupe" }.
    /// </summary>
    public static void LogEvent(string eventName, string[] parameters)
    {
        AnalyticsProvider.CustomEvent(eventName, parameters);
    }

    #region ads
    public static void ShowInterstitial()
    {
        if (AdsManager.Instance != null)
        {
            AdsManager.Instance.LoadAndShowInterstitial(null);
        }
    }

    public static void CacheInterstitial()
    {
        if (AdsManager.Instance != null)
        {
            AdsManager.Instance.CacheInterstitial(null);
        }
    }

    public static void CacheRewardedVideo()
    {
        if (AdsManager.Instance != null)
        {
            AdsManager.Instance.CacheRewardedVideo();
        }
    }

    public static bool IsRewardedVideoAvailable(string location)
    {
        return AdsManager.Instance != null && AdsManager.Instance.IsRewardedVideoAvailable(location);
    }
    #endregion

    #region social
    /// <summary>
    /// The platform's leaderboards need a signed-in player, so sign-in is asked for first.
    /// </summary>
    public static void ShowLeaderboards()
    {
        AfterSignIn(Social.ShowLeaderboardUI);
    }

    /// <summary>
    /// The platform's achievements screen, after sign-in as for the leaderboards.
    /// </summary>
    public static void ShowAchievements()
    {
        AfterSignIn(Social.ShowAchievementsUI);
    }

    static void AfterSignIn(Action show)
    {
        Social.localUser.Authenticate(delegate(bool success)
        {
            if (success)
            {
                show();
            }
        });
    }

    /// <summary>
    /// Each car has an achievement of its model name, earned when the car is unlocked.
    /// </summary>
    public static void UnlockCarAchievement(string modelName)
    {
        AchievementManager.UnlockAchievement(modelName);
    }

    public static void UpdateCarAchievements()
    {
        foreach (string modelName in PlayerVault.GetSet("UnlockedCars"))
        {
            UnlockCarAchievement(modelName);
        }
    }
    #endregion

    #region store
    static Dictionary<string, ProductInfo> LoadProductInfo()
    {
        var info = new Dictionary<string, ProductInfo>();
        foreach (KeyValuePair<string, string> product in AppStore.Products)
        {
            info[product.Key] = new ProductInfo { price = product.Value };
        }
        return info;
    }

    public static void PurchaseProduct(string productId, Action<PurchaseResult> callback)
    {
        AppStore.Purchase(productId, delegate(AppStore.Result result, string token)
        {
            if (result == AppStore.Result.Success)
            {
                Deliver(productId, token, false);
            }
            callback((PurchaseResult)result);
        });
    }

    public static void RestoreTransactions()
    {
        AppStore.Restore(delegate(AppStore.Result result, string[] productIds)
        {
            if (result == AppStore.Result.Success)
            {
                foreach (string productId in productIds)
                {
                    Deliver(productId, null, true);
                }
            }
        });
    }

    /// <summary>
    /// Hands a bought product to its store item: CoinPack and Entitlement take it in Consume. A
    /// restore brings back only what is kept for good (an Entitlement), never used-up coins.
    /// </summary>
    static void Deliver(string productId, string token, bool restored)
    {
        foreach (StoreItem item in UnityEngine.Object.FindObjectsOfType<StoreItem>())
        {
            if (item.itemId == productId && (!restored || item.GetComponent<Entitlement>() != null))
            {
                item.SendMessage("Consume", token, SendMessageOptions.DontRequireReceiver);
            }
        }
        PlayerVault.SetBool("PayingUser", true);
        PlayerVault.Save(false);
    }

    public static void AskForReview()
    {
        AppStore.RequestReview();
    }
    #endregion

    #region message box
    public static void ShowMessageBoxOK(string title, string message, string ok)
    {
        ShowMessageBox(title, message, new[] { ok }, null);
    }

    public static void ShowMessageBoxOKCancel(string title, string message, string ok, string cancel, Action<string> callback)
    {
        ShowMessageBox(title, message, new[] { ok, cancel }, callback);
    }

    /// <summary>
    /// Builds the box: a "MessageBox" canvas with "Title" and "Message" texts and one button per
    /// title (the object named by it, its child "Text" showing it). A click closes the box and
    /// answers the button's title.
    /// </summary>
    static void ShowMessageBox(string title, string message, string[] buttons, Action<string> callback)
    {
        CloseMessageBox();
        // Modal: its backdrop covers every screen.
        GameObject box = new GameObject("MessageBox");
        box.AddComponent<Canvas>().sortingOrder = short.MaxValue;
        box.AddComponent<Image>();
        AddText(box.transform, "Title", title);
        AddText(box.transform, "Message", message);
        msMessageBox = box;

        foreach (string buttonTitle in buttons)
        {
            string answer = buttonTitle;
            GameObject go = new GameObject(answer);
            go.transform.SetParent(box.transform, false);
            Button button = go.AddComponent<Button>();
            button.image = go.AddComponent<Image>();
            AddText(go.transform, "Text", answer);
            button.onClick.AddListener(delegate
            {
                if (msMessageBox != box)
                {
                    return;
                }
                CloseMessageBox();
                if (callback != null)
                {
                    callback(answer);
                }
            });
        }

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(box.transform.GetChild(2).gameObject);
        }
    }

    static void AddText(Transform parent, string name, string text)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<Text>().text = text;
    }

    static void CloseMessageBox()
    {
        if (msMessageBox != null)
        {
            msMessageBox.SetActive(false);
            UnityEngine.Object.Destroy(msMessageBox);
            msMessageBox = null;
        }
    }
    #endregion
}
