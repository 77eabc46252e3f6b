/*
 * Decides when to prompt the player for a store review and handles the answer. ShouldShowRateUs
 * refuses if the player already reviewed or was asked this session. Otherwise the first prompt
 * waits hoursBeforeFirstShow after ServerData's first install time, and later prompts wait
 * hoursBetweenShows after the last one. AskForReview shows a three-button AlertPopup and records
 * the prompt in Prefs. OnAlertButton then unsubscribes, opens the store page or an email composer,
 * and calls onDone.
 */
using UnityEngine;
using System;

public class RateUsManager : MonoBehaviour
{
		private static RateUsManager instance;
		bool showedThisSession = false;
		public static int hoursBeforeFirstShow = 4;
		public static int hoursBetweenShows = 24;
		public Action onDone;
		private static readonly string reviewURL = "market://details?id=%BUNDLE_ID";

		public static RateUsManager GetInstance ()
		{
				if (instance == null) {
						GameObject rateUsObject = new GameObject ("RateUsManager");
						rateUsObject.AddComponent<RateUsManager> ();
				}
				return instance;
		}

		bool reviewed {
				get {
						return Prefs.HasKey ("reviewed");
				}
				set {
						if (value == true) {
								Prefs.SetInt ("reviewed", 1);
						} else {
								Prefs.DeleteKey ("reviewed");
						}
				}
		}

		bool showedAskForReview {
				get {
						return Prefs.HasKey ("showedAskForReview");
				}
				set {
						if (value == true) {
								Prefs.SetInt ("showedAskForReview", 1);
						} else {
								Prefs.DeleteKey ("showedAskForReview");
						}
				}
		}

		DateTime lastTimeAskedForReview {
				get {
						// Stored as a tick-count string; a missing key parses to 0 ticks,
						// DateTime.MinValue, so the elapsed time since it is very large.
						return new DateTime (Int64.Parse (Prefs.GetString ("RateUsLastTime", "0")));
				}
				set {
						// Stores the current time's ticks whenever assigned, whatever value is
						// given.
						Prefs.SetString ("RateUsLastTime", DateTime.Now.Ticks.ToString ());
				}
		}

		void Awake ()
		{
				instance = this;
		}

		public bool ShouldShowRateUs ()
		{
				if (reviewed) {
						return false;
				}
				if (showedThisSession) {
						return false;
				}
				if (!showedAskForReview) {
						// Example: installed 3 hours ago with no prior prompt gives 3 < 4 and
						// returns false; at 4 hours or later it returns true.
						TimeSpan timeSinceInstall = DateTime.Now.Subtract (ServerData.instance.firstInstall);
						if (timeSinceInstall.TotalHours >= hoursBeforeFirstShow) {
								return true;
						}
				} else {
						TimeSpan timeSinceLastShowing = DateTime.Now.Subtract (lastTimeAskedForReview);
						if (timeSinceLastShowing.TotalHours >= hoursBetweenShows) {
								return true;
						}
				}
				return false;
		}

		public void AskForReview ()
		{
				AlertPopup.GetInstance ().onButton += OnAlertButton;
		AlertPopup.GetInstance ().Show (LocalizerDB.GetInstance ().GetText ("RateTitle"), LocalizerDB.GetInstance ().GetText ("RateBody").Replace ("_game_type_", ServerData.instance.gameType.ToString ()), new string[] {LocalizerDB.GetInstance ().GetText ("YesRateNow"), LocalizerDB.GetInstance ().GetText ("NoFeedback"), LocalizerDB.GetInstance ().GetText ("Later")});
				lastTimeAskedForReview = DateTime.Now;
				showedAskForReview = true;
				showedThisSession = true;
		}

		public void GoToReview ()
		{
		Application.OpenURL (reviewURL.Replace("%BUNDLE_ID",ServerData.instance.bundleId));
				reviewed = true;
		}

		private void OnAlertButton (string button)
		{
					AlertPopup.GetInstance ().onButton -= OnAlertButton;
		// Matches the localized "YesRateNow" label, the literal "Ok", or any label containing
		// "Yes".
		if (button == "Ok" || button.Contains ("Yes")|| button ==  LocalizerDB.GetInstance().GetText("YesRateNow")) {
						Debug.Log ("Yes");
						GoToReview ();
				} else if (button.Contains ("feedback") || button ==  LocalizerDB.GetInstance().GetText("NoFeedback")) {	
						// Choosing feedback also marks the review as done, so ShouldShowRateUs
						// stops offering the prompt.
						reviewed = true;
			if(ServerData.debugLog) {
				Debug.Log ("Show Composer");
			}
						EtceteraAndroid.showEmailComposer (ServerData.instance.supportEmail, ServerData.instance.gameType.ToString () + " Feedback " + Application.platform.ToString (), string.Empty, false);
				}
				// Any other button, such as the later option, only reaches this call, leaving the
				// next prompt to the hoursBetweenShows wait.
				if (onDone != null) {
						onDone ();
				}
		}

}
