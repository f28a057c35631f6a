using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "chartboost" network of AdsManager's options. Sits on the AdsManager's object and
/// registers itself there on Start, before the manager's first cache request a frame later.
/// </summary>
public class ChartboostAdUtils : MonoBehaviour, IAdProvider
{
    private AdsManager mManager;
    private AdNetwork mNetwork;
    private Action<bool> mOnRewardedVideoFinished;

    public string ProviderId
    {
        get { return "chartboost"; }
    }

    void Start()
    {
        // A copy on a later scene's inert AdsManager stays unregistered.
        if (AdsManager.Instance != null && AdsManager.Instance == GetComponent<AdsManager>())
        {
            AdsManager.Instance.RegisterAdProvider(this);
        }
    }

    public void Init(AdsManager manager, Dictionary<string, object> options)
    {
        mManager = manager;
        mNetwork = new AdNetwork(ProviderId);
        // The network may answer from its own thread; the manager runs the results in its Update.
        mNetwork.Cached += delegate(string location)
        {
            mManager.QueueAction(delegate { mManager.OnInterstitialCached(this, location); });
        };
        mNetwork.Closed += delegate(string location)
        {
            mManager.QueueAction(delegate { mManager.OnInterstitialFinished(this); });
        };
        mNetwork.RewardedVideoClosed += delegate(string location, bool completed)
        {
            Action<bool> onFinished = mOnRewardedVideoFinished;
            mOnRewardedVideoFinished = null;
            if (onFinished != null)
            {
                mManager.QueueAction(delegate { onFinished(completed); });
            }
        };
    }

    public bool IsAdAvailable(string location)
    {
        return mNetwork.HasInterstitial(location);
    }

    public void CacheInterstitial(string location)
    {
        mNetwork.CacheInterstitial(location);
    }

    public bool ShowInterstitial(string location)
    {
        return mNetwork.ShowInterstitial(location);
    }

    public bool IsRewardedVideoAvailable()
    {
        return mNetwork.HasRewardedVideo();
    }

    public void CacheRewardedVideo()
    {
        mNetwork.CacheRewardedVideo();
    }

    public bool ShowRewardedVideo(string location, Action<bool> onFinished)
    {
        mOnRewardedVideoFinished = onFinished;
        if (!mNetwork.ShowRewardedVideo(location))
        {
            mOnRewardedVideoFinished = null;
            return false;
        }
        return true;
    }
}
