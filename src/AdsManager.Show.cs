using System;

/// <summary>
/// Showing ads: interstitials through the active providers, rewarded videos through any provider
/// that holds one.
/// </summary>
public partial class AdsManager
{
    /// <summary>
    /// Tries the providers of the location in preference order; the first one holding an ad shows
    /// it. False when none has one cached.
    /// </summary>
    public bool ShowInterstitial(string location)
    {
        SetActiveLocation(location);

        for (int i = 0; i < mActiveProviders.Count; ++i)
        {
            IAdProvider provider = mActiveProviders[i];
            if (provider.IsAdAvailable(mActiveLocation) && provider.ShowInterstitial(mActiveLocation))
            {
                OnInterstitialShown(provider);
                return true;
            }
        }

        return false;
    }

    public void CacheRewardedVideo()
    {
        foreach (IAdProvider provider in mAdProviders.Values)
        {
            if (!provider.IsRewardedVideoAvailable())
            {
                provider.CacheRewardedVideo();
            }
        }
    }

    public bool IsRewardedVideoAvailable(string location)
    {
        return GetRewardedVideoProvider() != null;
    }

    /// <summary>
    /// location names the offer ("coins", "dynamite", "car") for the provider's log.
    /// </summary>
    public bool ShowRewardedVideo(string location, Action<bool> onFinished)
    {
        IAdProvider provider = GetRewardedVideoProvider();
        return provider != null && provider.ShowRewardedVideo(location, onFinished);
    }

    IAdProvider GetRewardedVideoProvider()
    {
        foreach (IAdProvider provider in mAdProviders.Values)
        {
            if (provider.IsRewardedVideoAvailable())
            {
                return provider;
            }
        }
        return null;
    }
}
