using System;
using System.Collections.Generic;

/// <summary>
/// One ad network as AdsManager sees it. Results come back through the manager's On* callbacks,
/// handed to the main thread with QueueAction.
/// </summary>
public interface IAdProvider
{
    string ProviderId { get; }
    void Init(AdsManager manager, Dictionary<string, object> options);
    bool IsAdAvailable(string location);
    void CacheInterstitial(string location);
    bool ShowInterstitial(string location);
    bool IsRewardedVideoAvailable();
    void CacheRewardedVideo();
    /// <summary>
    /// onFinished gets true when the video was watched to the end.
    /// </summary>
    bool ShowRewardedVideo(string location, Action<bool> onFinished);
}
