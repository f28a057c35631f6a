using UnityEngine;

/// <summary>
/// A panel that offers a rewarded video. Either button hides it; OnVideoFinished then says
/// whether the video was watched to the end (false when declined or when none could play).
/// </summary>
public abstract class RewardedVideoPanel : MonoBehaviour
{
    protected abstract string VideoLocation { get; }

    protected abstract void OnVideoFinished(bool completed);

    public void WatchVideo()
    {
        gameObject.SetActive(false);
        if (!AdsManager.Instance.ShowRewardedVideo(VideoLocation, OnVideoFinished))
        {
            OnVideoFinished(false);
        }
    }

    public void Decline()
    {
        gameObject.SetActive(false);
        OnVideoFinished(false);
    }
}
