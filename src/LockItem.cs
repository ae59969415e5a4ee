/*
 * Locks or unlocks an item and stores its state in PlayerPrefs under a key built from its index.
 * The lock overlay is shown either through RewardedVideoController's shared UI or through a local
 * object. A Simple lock is opened by a rewarded video through the controller's event subscription,
 * and a Shop lock is opened by Buy, which spends currency.
 */
using UnityEngine;

public enum TypeOfLock { Simple, Shop }

public class LockItem : MonoBehaviour
{
    public TypeOfLock typeLock;
    public bool lockOnStart;
    public bool available;

    public int itemIndex;
    public bool useGlobalLock = true;
    public GameObject localLockUI;

    public int price = 100;

    private RewardedVideoController RVC;
    private bool isInitialized;

    void OnEnable()
    {
        InitLockItem();
    }

    void OnDisable()
    {
        RVC.CloseLockUI(typeLock);
        RVC.ClearLockItem();
    }

    /// <summary>
    /// The saved state is read on every call, but the first call only sets isInitialized, so the
    /// lock is applied from the second call on. Both OnEnable and RewardedVideoController.Awake
    /// call this method.
    /// </summary>
    public void InitLockItem()
    {
        RVC = RewardedVideoController.Instance;
        available = PlayerPrefs.GetInt("lockitem_" + itemIndex, 0) == 1 ? true : false;

        if (isInitialized)
        {
            if (useGlobalLock)
                RVC.SetLockItem(this);

            // An item with lockOnStart stays locked until it is saved as available, and an item
            // without it is unlocked and saved as unlocked.
            if (lockOnStart && !available)
            {
                Lock();
            }
            else if (!lockOnStart)
            {
                Unlock();
            }

        }
        else
        {
            isInitialized = true;
        }
    }

    void UpdateLockUI(bool flag)
    {
        if (useGlobalLock)
        {
            if (RVC != null)
                RVC.UpdateLockUI(typeLock, flag);
        }
        else
        {
            if (localLockUI != null)
            {
                // The local overlay is visible while the item is locked, that is when flag is
                // false.
                localLockUI.SetActive(!flag);
            }
            else
            {
                Debug.LogWarning("Item's local LockUI not found!");
            }
        }
    }

    public void ShowLockDialog()
    {
        if (RVC != null)
        {
            RVC.SetLockItem(this);

            if (typeLock == TypeOfLock.Simple)
            {
                RVC.ShowSimpleLockDialog();
            }
            else if (typeLock == TypeOfLock.Shop)
            {
                RVC.ShowShopLockDialog();
            }
        }
    }

    public void Unlock()
    {
        available = true;
        PlayerPrefs.SetInt("lockitem_" + itemIndex, 1);
        UpdateLockUI(available);
        // Removes the rewarded-video subscription, so a later video does not run this unlock
        // again.
        AdMob.OnRewardedVideoShown -= Unlock;
    }

    public void Lock()
    {
        available = false;
        PlayerPrefs.SetInt("lockitem_" + itemIndex, 0);
        UpdateLockUI(available);
    }

    public void Buy()
    {
        if (RVC.CanBuy(price))
        {
            RVC.AddCurrency(-price);
            Unlock();
        }
    }
}
