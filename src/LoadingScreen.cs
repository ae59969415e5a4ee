/*
 * Shows a loading overlay while Unity reports a level load in progress, and animates the overlay's
 * label by adding dots to it. Update polls Application.isLoadingLevel and calls Show or Hide
 * whenever that state differs from isShown. LabelUpdate starts itself again by name after each
 * wait, and Hide resets the label, the dot count and the timer, then stops the coroutine by that
 * name.
 */
using System.Collections;
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    public static LoadingScreen Instance;
    public bool dontDestroy;

    public GameObject loadingScreen;

    public string labelPerfix = "Loading"; 
    public UILabel loadingLabel;
    public float labelUpdateTime = 1f;

    public bool isShown;

    private float labelUpdateTimer;

    private int maxPoints = 3;
    private int currentPoints;

    void Awake()
    {
        // With dontDestroy set, the object survives scene loads, and any later copy that finds
        // Instance already set destroys itself, so a single screen persists.
        if (dontDestroy)
        {
            DontDestroyOnLoad(gameObject);
            if (Instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }
        else
        {
            Instance = this;
        }

        // The overlay starts hidden and the label starts as the bare prefix.
        loadingScreen.SetActive(false);
        loadingLabel.text = labelPerfix;
    }

    void Update()
    {
        if (Application.isLoadingLevel && !isShown)
        {
            Show();
        }
        else if (!Application.isLoadingLevel && isShown)
        {
            Hide();
        }
    }

    public void Show()
    {
        loadingScreen.SetActive(true);
        isShown = true;
        loadingLabel.text = labelPerfix;

    }

    public void Hide()
    {
        loadingScreen.SetActive(false);
        isShown = false;
        labelUpdateTimer = 0;
        loadingLabel.text = labelPerfix;
        currentPoints = 0;

        StopCoroutine("LabelUpdate");
    }

    /// <summary>
    /// Each labelUpdateTime seconds one dot is added, and the tick after the third dot resets the
    /// label to the prefix: Loading, Loading., Loading.., Loading..., then Loading again.
    /// </summary>
    public IEnumerator LabelUpdate()
    {
        yield return new WaitForSeconds(labelUpdateTime);

        currentPoints++;
        if (currentPoints > maxPoints)
        {
            currentPoints = 0;
            loadingLabel.text = labelPerfix;
        }
        else
        {
            loadingLabel.text += ".";
        }

        StartCoroutine("LabelUpdate");
    }
}
