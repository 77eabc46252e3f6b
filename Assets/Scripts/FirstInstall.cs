/*
 * Runs a one-time setup on first launch. The coroutine waits until ServerData reports ready,
 * applies the server's first-install flags to remove ads and unlock all packs, and then stores a
 * Prefs key so later launches skip it. isFirstInstall is true while the StateSet key is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using P31;

public class FirstInstall
{
    public bool isFirstInstall
    {
        get
        {
            return !Prefs.HasKey("StateSet");
        }
        set
        {
            if(value == false)
            {
                Prefs.SetInt("StateSet", 1);
            }
            else
            {
                Prefs.DeleteKey("StateSet");
            }
        }
    }

    public IEnumerator SetInitialState()
    {
        if(!isFirstInstall)
            yield break;

        float startTime = Time.time;

        while(!ServerData.ready)
        {
            yield return true;
            // After 5 seconds without server data a Retry popup is shown. The inner loop waits
            // until the button is pressed or the data arrives, hiding the popup in the latter
            // case, and then the timer restarts.
            if((Time.time - startTime) > 5)
            {
                bool popupClosed = false;
                AlertPopup.GetInstance().onButton += (button) => {
                    popupClosed = true;
                };

                if(ServerData.debugLog)
                    Debug.LogWarning("Here");

                AlertPopup.GetInstance().Show(LocalizerDB.GetInstance().GetText("NoInternetTitle"), LocalizerDB.GetInstance().GetText("NoInternetFirstInstall"), new string[]{LocalizerDB.GetInstance().GetText("Retry")});
                while(!popupClosed)
                {
                    if(!ServerData.ready)
                    {
                        yield return true;
                    }
                    else
                    {
                        AlertPopup.GetInstance().Hide();
                        break;
                    }
                }
                startTime = Time.time;
            }
        }

        Hashtable firstInstallData = ServerData.GetInstance().firstInstallData;

        if(firstInstallData != null)
        {
            if(firstInstallData.ContainsKey("NoAds") && (bool)firstInstallData["NoAds"])
            {
                RemoveAds();
            }
            if(firstInstallData.ContainsKey("Packs") && (bool)firstInstallData["Packs"])
            {
                UnlockAllPacks();
            }
        }

        if(ServerData.debugLog)
            Debug.LogWarning("INIT STATE SET");

        // Set only after the flags are applied, so a run that is cut off earlier repeats on the
        // next launch.
        isFirstInstall = false;
    }

    private void UnlockAllPacks()
    {
        PackManager.GetInstance().UnlockAllPacks();
    }

    private void RemoveAds()
    {
        AdManager.instance.noAds = true;
    }
}
