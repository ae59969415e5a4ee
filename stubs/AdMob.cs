// Stand-in for the AdMob rewarded-video service: no ads are shown or fetched here.
using System;
using UnityEngine;

public class AdMob : MonoBehaviour
{
    public static AdMob Instance;
    public static event Action OnRewardedVideoShown;
    public static event Action OnRewardedVideoNotShown;

    public bool useRewardBasedVideo = true;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Stands for a rewarded video played to its end: shown when rewarded videos are on, else not.
    /// </summary>
    public void ShowVideoBanner()
    {
        if (useRewardBasedVideo)
            OnRewardedVideoShown?.Invoke();
        else
            OnRewardedVideoNotShown?.Invoke();
    }
}
