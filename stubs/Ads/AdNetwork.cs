// Stands in for the ad network's SDK (Chartboost): caches interstitials and one rewarded video,
// "shows" an ad by logging it and closing it at once, and completes every rewarded video.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdNetwork
{
    private readonly string mName;
    private readonly HashSet<string> mInterstitials = new HashSet<string>();
    private bool mRewardedVideo;

    public event Action<string> Cached;
    public event Action<string> Closed;
    // The location and whether the video was watched to the end.
    public event Action<string, bool> RewardedVideoClosed;

    public AdNetwork(string name)
    {
        mName = name;
    }

    public bool HasInterstitial(string location)
    {
        return mInterstitials.Contains(location);
    }

    public void CacheInterstitial(string location)
    {
        mInterstitials.Add(location);
        Debug.Log("[" + mName + "] interstitial cached: " + location);
        if (Cached != null)
        {
            Cached(location);
        }
    }

    public bool ShowInterstitial(string location)
    {
        if (!mInterstitials.Remove(location))
        {
            return false;
        }
        Debug.Log("[" + mName + "] interstitial shown: " + location);
        Debug.Log("[" + mName + "] interstitial closed: " + location);
        if (Closed != null)
        {
            Closed(location);
        }
        return true;
    }

    public bool HasRewardedVideo()
    {
        return mRewardedVideo;
    }

    public void CacheRewardedVideo()
    {
        mRewardedVideo = true;
        Debug.Log("[" + mName + "] rewarded video cached");
    }

    public bool ShowRewardedVideo(string location)
    {
        if (!mRewardedVideo)
        {
            return false;
        }
        mRewardedVideo = false;
        Debug.Log("[" + mName + "] rewarded video shown: " + location);
        Debug.Log("[" + mName + "] rewarded video completed: " + location);
        if (RewardedVideoClosed != null)
        {
            RewardedVideoClosed(location, true);
        }
        return true;
    }
}
