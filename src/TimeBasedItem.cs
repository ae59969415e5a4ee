/*
 * Gives a rewarded-video bonus that becomes available again timeBetweenOperations seconds after it
 * was last claimed. The claim time is stored in PlayerPrefs as DateTime binary text under a key
 * built from itemIndex. Start compares the stored time with now, and Update fills the indicator
 * and updates the countdown label until the wait is over. ShowUserDialog hands the item to
 * RewardedVideoController, whose shown-video event calls OnVideoShown to pay the reward and
 * restart the wait.
 */
using System;
using UnityEngine;

public class TimeBasedItem : MonoBehaviour
{
    public int itemIndex;
    public bool available;
    public float timeBetweenOperations = 3600; //sec

    public UI2DSprite timeIndicator;

    public GameObject availableEffect;
    public UILabel timerLabel;

    //Time parametrs
    private DateTime currentDate;
    private DateTime oldDate;
    private TimeSpan difference;

    RewardedVideoController vc;

    void Awake()
    {

    }

    void Start()
    {
        vc = RewardedVideoController.Instance;
        if (vc == null)
            Debug.LogError("RewardedVideoController not found!");

        CheckLastTimeOnStart();
    }

    void Update()
    {
        UpdateIndicator();
    }

    void UpdateIndicator()
    {
        currentDate = DateTime.Now;

        if (!available)
        {
            difference = currentDate.Subtract(oldDate);
            // The fill is elapsed time over the wait: 1800 s of 3600 gives 0.5, and reaching 1
            // makes the item available.
            timeIndicator.fillAmount = (float)difference.TotalSeconds / timeBetweenOperations;

            if (timeIndicator.fillAmount >= 1)
            {
                available = true;
                UpdateEffect();
            }
        }

        UpdateTimer();
    }

    public void ShowUserDialog()
    {
        if (available)
        {
            vc.ShowRewardDialog();
            vc.SetTimeBasedItem(this);
        }
        else
        {
            vc.PlaySound(vc.denySound);
        }
    }

    public void OnVideoShown()
    {
        if (RewardedVideoController.Instance != null)
            RewardedVideoController.Instance.VideoReward();

        UpdateLastTime();
        available = false;
        UpdateEffect();
        // The handler removes itself, so a later video for another item does not pay this one
        // again.
        AdMob.OnRewardedVideoShown -= OnVideoShown;
    }

    void UpdateLastTime()
    {
        PlayerPrefs.SetString("timebaseditem_" + itemIndex, currentDate.ToBinary().ToString());
        oldDate = currentDate;
    }

    void CheckLastTimeOnStart()
    {
        currentDate = DateTime.Now;

        // When nothing is stored, the default is the current time, so a first run reads now as the
        // last claim.
        long lastTime = Convert.ToInt64(PlayerPrefs.GetString("timebaseditem_" + itemIndex, currentDate.ToBinary().ToString()));
        oldDate = DateTime.FromBinary(lastTime);

        if (oldDate != currentDate)
        {
            difference = currentDate.Subtract(oldDate);
            if (difference.TotalSeconds >= timeBetweenOperations)
            {
                available = true;
                timeIndicator.fillAmount = 1;
            }
            else
            {
                available = false;
                timeIndicator.fillAmount = 0;
            }
        }

        UpdateEffect();
    }

    void UpdateEffect()
    {
        availableEffect.SetActive(available);
        timerLabel.gameObject.SetActive(!available);

    }

    void UpdateTimer()
    {
        if (timerLabel != null && !available)
        {
            // The countdown is the wait minus the elapsed time: 3600 - 1800 = 1800 s, shown as
            // 30:00.
            float seconds = timeBetweenOperations - (float)difference.TotalSeconds;
            timerLabel.text = RewardedVideoController.SecondsToTime(seconds);
        }
    }
}
