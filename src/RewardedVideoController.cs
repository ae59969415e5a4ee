/*
 * Handles rewarded-video rewards, a saved currency, and the lock dialogs shared by LockItem and
 * TimeBasedItem. It subscribes its dialog-closing and sound handlers to the static AdMob video
 * events. It holds one current lock item and one time-based item, attaching their handlers to
 * OnRewardedVideoShown and detaching them when they are cleared. Awake loads currency from
 * PlayerPrefs and initializes the listed lock items, and Start raises
 * OnRewardedVideoControllerLoad. Every currency change goes through AddCurrency, which saves the
 * balance and refreshes the label.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardedVideoController : MonoBehaviour
{
    public delegate void RVLoadedEvent();
    /// <summary>
    /// Raised from Start, after Awake has set Instance, so listeners can use the controller.
    /// </summary>
    public static event RVLoadedEvent OnRewardedVideoControllerLoad;

    public static RewardedVideoController Instance;

    [Header("Clear All Player Prefs")]
    public bool clearPrefsOnStart = false;

    [Header("LockItem Settings")]
    public LockItem currentLockItem;

    [Header("Shop Settings")]
    public int currency = 0;
    public UILabel currencyLabel;
    public UILabel currentLockItemPriceLabel;
    public UILabel buyPriceLabel;

    [Header("Simple Lock UI")]
    public GameObject simpleLockUI;
    public GameObject simpleLockDialogUI;

    [Header("Shop Lock UI")]
    public GameObject shopLockUI;
    public GameObject shopLockDialogUI;

    [Header("Reward Settings")]
    public GameObject rewardDialogUI;
    public UILabel rewardAmountLabel;
    private TimeBasedItem currentTimeBasedItem;
    public int videoRewardAmount = 300;

    [Header("Audio Settings")]
    public AudioClip successSound;
    public AudioClip denySound;
    private AudioSource aSource;

    public List<LockItem> lockItems = new List<LockItem>();

    public void VideoReward()
    {
        AddCurrency(videoRewardAmount);
    }

    /// <summary>
    /// Subscribes to the AdMob events each time the controller is enabled; OnDisable undoes it.
    /// </summary>
    void OnEnable()
    {
        AdMob.OnRewardedVideoShown += PlaySuccess;
        AdMob.OnRewardedVideoShown += CloseRewardDialog;
        AdMob.OnRewardedVideoShown += CloseSimpleLockDialog;
        AdMob.OnRewardedVideoShown += CloseShopLockDialog;


        AdMob.OnRewardedVideoNotShown += PlayDeny;
        AdMob.OnRewardedVideoNotShown += CloseRewardDialog;
        AdMob.OnRewardedVideoNotShown += CloseSimpleLockDialog;
        AdMob.OnRewardedVideoNotShown += CloseShopLockDialog;
    }

    /// <summary>
    /// Undoes every AdMob subscription made in OnEnable; without this the static events would keep
    /// calling into a disabled or destroyed controller.
    /// </summary>
    void OnDisable()
    {
        AdMob.OnRewardedVideoShown -= PlaySuccess;
        AdMob.OnRewardedVideoShown -= CloseRewardDialog;
        AdMob.OnRewardedVideoShown -= CloseSimpleLockDialog;
        AdMob.OnRewardedVideoShown -= CloseShopLockDialog;


        AdMob.OnRewardedVideoNotShown -= PlayDeny;
        AdMob.OnRewardedVideoNotShown -= CloseRewardDialog;
        AdMob.OnRewardedVideoNotShown -= CloseSimpleLockDialog;
        AdMob.OnRewardedVideoNotShown -= CloseShopLockDialog;
    }

    void Awake()
    {
        Instance = this;

        // This runs before anything is read, so clearing also resets the currency and the lock
        // states loaded below.
        if (clearPrefsOnStart)
            PlayerPrefs.DeleteAll();

        // If AdMob is present with rewarded video turned off, the controller deactivates its own
        // object, and the rest of Awake still runs.
        CheckForVideoAds();
        InitAudioSource();

        // Each listed item gets this InitLockItem call as well as the one from its own OnEnable.
        InitLockItems();

        rewardAmountLabel.text = "+" + videoRewardAmount.ToString();

        currency = PlayerPrefs.GetInt("shopcurrency", 0);
        UpdateCurrencyUI();
    }

    void Start()
    {
        if (OnRewardedVideoControllerLoad != null)
            OnRewardedVideoControllerLoad();
    }

    void CheckForVideoAds()
    {
        if (AdMob.Instance != null)
        {
            if (!AdMob.Instance.useRewardBasedVideo)
                gameObject.SetActive(false);
        }
    }

    void InitLockItems()
    {
        if (lockItems.Count == 0)
        {
            Debug.LogError("Lock items array is empty!");
        }
        else
        {
            foreach (LockItem item in lockItems)
            {
                item.InitLockItem();
            }
        }
    }

    void InitAudioSource()
    {
        aSource = gameObject.AddComponent<AudioSource>();
        aSource.spatialBlend = 0;
    }

    public void SetLockItem(LockItem item)
    {
        // A new item is refused while the current one uses the global lock, but an item with a
        // local lock can be replaced.
        if (currentLockItem != null && currentLockItem.useGlobalLock)
        {
            Debug.LogError("2 GlobalLocks at the same time!");
        }
        else
        {
            currentLockItem = item;
            if (currentLockItem.typeLock == TypeOfLock.Simple)
            {
                // A Simple lock unlocks on the next shown video, and ClearLockItem removes this
                // subscription.
                AdMob.OnRewardedVideoShown += currentLockItem.Unlock;
            }
            else if (currentLockItem.typeLock == TypeOfLock.Shop)
            {
                currentLockItemPriceLabel.text = currentLockItem.price.ToString();
                buyPriceLabel.text = "-" + currentLockItem.price.ToString();
            }
        }
    }

    public void ClearLockItem()
    {
        if (currentLockItem != null)
        {
            AdMob.OnRewardedVideoShown -= currentLockItem.Unlock;
            currentLockItem = null;
        }
    }

    public void SetTimeBasedItem(TimeBasedItem item)
    {
        currentTimeBasedItem = item;
        // ClearTimeBasedItem removes this subscription, and OnVideoShown also removes itself.
        AdMob.OnRewardedVideoShown += currentTimeBasedItem.OnVideoShown;
    }

    void ClearTimeBasedItem()
    {
        if (currentTimeBasedItem != null)
        {
            AdMob.OnRewardedVideoShown -= currentTimeBasedItem.OnVideoShown;
            currentTimeBasedItem = null;
        }
    }

    public void ShowVideoBanner()
    {
        if (AdMob.Instance)
            AdMob.Instance.ShowVideoBanner();
        else
            Debug.Log("Video Show");
    }

    public void UpdateLockUI(TypeOfLock typeLock, bool flag)
    {
        if (typeLock == TypeOfLock.Simple)
        {
            simpleLockUI.SetActive(!flag);
        }
        else if (typeLock == TypeOfLock.Shop)
        {
            shopLockUI.SetActive(!flag);
        }
    }

    public void CloseLockUI(TypeOfLock typeLock)
    {
        if (typeLock == TypeOfLock.Simple)
        {
            simpleLockUI.SetActive(false);
        }
        else if (typeLock == TypeOfLock.Shop)
        {
            shopLockUI.SetActive(false);
        }
    }

    public void ShowSimpleLockDialog()
    {
        simpleLockDialogUI.SetActive(true);
    }

    public void CloseSimpleLockDialog()
    {
        simpleLockDialogUI.SetActive(false);
        // An item with a local lock is released when its dialog closes, while an item with a
        // global lock stays current until ClearLockItem runs, as it does from LockItem.OnDisable.
        if (currentLockItem != null)
            if (!currentLockItem.useGlobalLock)
                ClearLockItem();
    }

    public void SimpleLockDialogYes()
    {
        // The time-based item is cleared first, so the video started here does not also pay the
        // timed reward.
        ClearTimeBasedItem();
        ShowVideoBanner();
    }

    public void ShowShopLockDialog()
    {
        shopLockDialogUI.SetActive(true);
    }

    public void CloseShopLockDialog()
    {
        shopLockDialogUI.SetActive(false);
    }

    public void ShopLockDialogYes()
    {
        // Funds are checked here and again inside Buy, and Buy subtracts the price once.
        if (CanBuy(currentLockItem.price))
        {
            CloseShopLockDialog();
            currentLockItem.Buy();
            UpdateCurrencyUI();
            PlaySound(successSound);
        }
        else
        {
            PlaySound(denySound);
        }
    }

    public void ShowRewardDialog()
    {
        rewardDialogUI.SetActive(true);
    }

    public void CloseRewardDialog()
    {
        // The time-based item is detached whether the video was shown, was not shown, or the
        // dialog was simply closed.
        ClearTimeBasedItem();
        rewardDialogUI.SetActive(false);
    }

    public void RewardDialogYes()
    {
        // The lock item is cleared first, so the video started here unlocks nothing and only pays
        // the timed reward.
        ClearLockItem();
        ShowVideoBanner();
    }

    public void PlaySound(AudioClip clip)
    {
        aSource.PlayOneShot(clip);
    }

    void PlayDeny()
    {
        PlaySound(denySound);
    }

    void PlaySuccess()
    {
        PlaySound(successSound);
    }

    public static string SecondsToTime(float seconds)
    {
        // Formats whole seconds as m:ss with the fraction truncated: 125.7 gives 2:05.
        int ss = (int)seconds % 60;
        int mm = (int)seconds / 60;

        return string.Format("{0:0}:{1:00}", mm, ss);
    }

    public void AddCurrency(int value)
    {
        // A negative value spends currency; LockItem.Buy checks CanBuy before passing a negative
        // amount.
        currency += value;
        SaveCurrency();
        UpdateCurrencyUI();
    }

    public bool CanBuy(int price)
    {
        // An exact balance is enough: a balance of 100 can buy an item priced 100.
        if (currency >= price)
            return true;
        else
            return false;
    }

    public void UpdateCurrencyUI()
    {
        currencyLabel.text = currency.ToString();
    }

    public void SaveCurrency()
    {
        PlayerPrefs.SetInt("shopcurrency", currency);
    }
}
