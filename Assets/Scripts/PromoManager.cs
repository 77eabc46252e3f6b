/*
 * Lets the player redeem promo codes against the server-supplied promo list, and grants app-turbo
 * rewards at startup. GetPromoCode subscribes to the Android prompt events and then opens a text
 * prompt. Whichever prompt callback fires first unsubscribes both handlers. Entered text then
 * passes connectivity and ServerData readiness checks before HandlePromoCode searches the active
 * promos. Rewards are applied through PackManager and AdManager.
 */
using P31RestKit;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PromoManager : MonoBehaviour
{
    private static PromoManager instance;
    public static PromoManager GetInstance()
    {
        return instance;
    }
    // Use this for initialization
    void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Singleton violation");
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Runs as a coroutine, yielding one frame at a time until ServerData is ready, because the
    /// turbo check reads server settings.
    /// </summary>
    IEnumerator Start()
    {
        while (!ServerData.ready)
        {
            yield return true;
        }

        if (ServerData.instance.AppTurboActive())
        {
            CheckAppTurboInstall();
        }
        else
        {
            Debug.Log("Not active turbo");
        }

    }

    /// <summary>
    /// Handlers are attached before the prompt opens so that its result is not missed.
    /// </summary>
    public void GetPromoCode()
    {
        EtceteraAndroidManager.promptCancelledEvent += OnPromptCancelled;
        EtceteraAndroidManager.promptFinishedWithTextEvent += OnPromptFnishedWithText;
        EtceteraAndroid.showAlertPrompt(LocalizerDB.GetInstance().GetText("PromoCodePromptTitle"), LocalizerDB.GetInstance().GetText("PromoCodePromptBody"), "promo code", string.Empty, LocalizerDB.GetInstance().GetText("OK"), LocalizerDB.GetInstance().GetText("Cancel"));
    }

    /// <summary>
    /// Both prompt callbacks call this, so each GetPromoCode call leaves no handlers behind after
    /// the prompt closes.
    /// </summary>
    private void UnregisterPromptEvents()
    {
        EtceteraAndroidManager.promptCancelledEvent -= OnPromptCancelled;
        EtceteraAndroidManager.promptFinishedWithTextEvent -= OnPromptFnishedWithText;
    }

    private void OnPromptCancelled()
    {
        UnregisterPromptEvents();
        if (ServerData.debugLog)
        {
            Debug.Log("Canceled");
        }
    }

    private void OnPromptFnishedWithText(string userCode)
    {
        UnregisterPromptEvents();
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {

            UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("NoInternetTitle"), LocalizerDB.GetInstance().GetText("NoInternetBody"), LocalizerDB.GetInstance().GetText("OK"));

            return;
        }

        if (!ServerData.ready)
        {
            UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("Oops"), LocalizerDB.GetInstance().GetText("SomethingWentWrong"), LocalizerDB.GetInstance().GetText("OK"));
            return;
        }

        HandlePromoCode(userCode);
    }


    /// <summary>
    /// True when ServerData holds at least one promo inside its time window; false when the list is
    /// null.
    /// </summary>
    public bool hasActivePromos
    {

        get
        {
            if (promoData == null)
            {
                return false;
            }
            foreach (Hashtable promo in promoData)
            {
                if (PromoIsActive(promo))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A missing or empty Start or End leaves that bound open at long.MinValue or long.MaxValue.
    /// Both comparisons are strict: with Start 100 and End 200, epoch 150 is active, but epochs 100
    /// and 200 are not.
    /// </summary>
    bool PromoIsActive(Hashtable promo)
    {
        long promoStart = long.MinValue;
        long promoEnd = long.MaxValue;

        if (promo.ContainsKey("Start") && !string.IsNullOrEmpty(promo["Start"].ToString()))
        {
            promoStart = UVUtil.ToLong(promo["Start"]);
        }

        if (promo.ContainsKey("End") && !string.IsNullOrEmpty(promo["End"].ToString()))
        {
            promoEnd = UVUtil.ToLong(promo["End"]);
        }

        if (UVUtil.Epoch() > promoStart && UVUtil.Epoch() < promoEnd)
        {
            return true;
        }


        return false;
    }


    ArrayList promoData
    {
        get
        {
            return ServerData.instance.promoData;
        }
    }

    /// <summary>
    /// Returns at the first active promo whose Code matches the input when both are upper-cased, so
    /// "abc" matches "ABC". An expired promo is skipped even if its code matches, and the player
    /// then sees the invalid-code alert.
    /// </summary>
    void HandlePromoCode(string userCode)
    {
        if (promoData == null)
        {
            UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("Oops"), LocalizerDB.GetInstance().GetText("SomethingWentWrong"), LocalizerDB.GetInstance().GetText("OK"));
            return;
        }


        foreach (Hashtable promo in promoData)
        {
            if (!PromoIsActive(promo))
            {
                continue;
            }

            if (ServerData.debugLog)
            {
                Debug.Log("Promo Active");
            }

            if (promo["Code"].ToString().ToUpper() == userCode.ToUpper())
            {

                // Each reward flag is optional, but when present it is cast directly to bool.
                if (promo.ContainsKey("UnlockPacks") && (bool)promo["UnlockPacks"])
                {
                    UnlockAllPacks();
                }

                if (promo.ContainsKey("NoAds") && (bool)promo["NoAds"])
                {
                    RemoveAds();
                }

                UVUtil.ShowAlert(promo["Title"].ToString(), promo["Body"].ToString(), promo["Button"].ToString());
                return;
            }

        }

        UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("InvalidPromoTitle"), LocalizerDB.GetInstance().GetText("InvalidPromoBody"), LocalizerDB.GetInstance().GetText("OK"));
    }

    void UnlockAllPacks()
    {
        PackManager.GetInstance().UnlockAllPacks();

    }

    void RemoveAds()
    {
        AdManager.instance.noAds = true;
    }

    /// <summary>
    /// Rewards are reapplied on every launch while turbo is unlockable, but the PlayerPrefs key
    /// limits the thank-you alert to the first time.
    /// </summary>
    void CheckAppTurboInstall()
    {
        if (AppTurbo.isAppTurboUnlockable())
        {
            Debug.Log("Turbo");
            RemoveAds();
            UnlockAllPacks();

            if (!PlayerPrefs.HasKey("TurboChecked"))
            {
                UVUtil.ShowAlert("App of the Day", "All packs unlocked and ads removed thanks to App of the Day!", "Yay!");
                PlayerPrefs.SetInt("TurboChecked", 1);

            }
        }
        else
        {
            Debug.Log("No turbo");
        }


    }
}
