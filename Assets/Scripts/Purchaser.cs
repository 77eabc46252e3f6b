/*
 * Runs in-app purchases through InAppPurchasesManagerAndroid and applies their rewards.
 * PurchaseProduct checks connectivity and an in-flight flag, then hands the product to the
 * manager. The manager's success and failure callbacks, subscribed in Awake, clear that flag. On
 * success it records the purchase in Prefs, turns off ads, bumps a purchase counter, adds hints,
 * unlocks matching level packs, fires onPurchaseSuceeded, reports metrics and saves Prefs.
 * lastRestoredTransactions marks recent restores, so pack purchase metrics are skipped within 30
 * seconds of one.
 */
using UnityEngine;
using System;
using P31RestKit;

public class Purchaser : MonoBehaviour
{
	static Purchaser instance;

		public Action<DorberiaProduct> onPurchaseSuceeded;
		public Action onPurchaseFailed;

		InAppPurchasesManagerAndroid purchaseManager;

	bool inActivePurchase;
		bool showThanksMessage = false;
	/// <summary>
	/// Starts far in the past so the 30-second restore window checked on success stays closed until
	/// a restore begins.
	/// </summary>
	public float lastRestoredTransactions = -10000;
	

	/// <summary>
	/// Unity runs Awake during AddComponent, and Awake assigns instance, so the value returned here
	/// is the new component.
	/// </summary>
	public static Purchaser GetInstance ()
	{
		if (instance == null) {
			GameObject purchaseObject = new GameObject ("Purchaser");
			purchaseObject.AddComponent<Purchaser> ();
		}
		return instance;
	}

	void  Awake ()
	{
		if (instance != null) {
			Debug.LogError ("Singleton violation");
		}
		instance = this;
		
		purchaseManager = InAppPurchasesManagerAndroid.GetInstance ();
		
		purchaseManager.onPurchaseSuceeded += OnPurchaseSuceeded;		
		purchaseManager.onPurchaseFailed += OnPurchaseFailed;		
	
	}

		
	public void PurchaseProduct (DorberiaProduct product, bool showThanksMessage)
	{
		this.showThanksMessage = showThanksMessage;
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			UVUtil.ShowAlert (LocalizerDB.GetInstance ().GetText ("NoInternetTitle"), 
				LocalizerDB.GetInstance ().GetText ("NoInternetBody"), LocalizerDB.GetInstance ().GetText ("OK"));
			return;
		}
		
		// A second request while one is pending is dropped; the flag is cleared only by the
		// success or failure callbacks or the restore handlers.
		if (inActivePurchase) {
			return;
		}
		
		inActivePurchase = true;
		purchaseManager.PurchaseProduct (product);
	}
		
	void OnPurchaseSuceeded (DorberiaProduct product)
		{
				string id = product.getProductIdentifier ();
				SetPurchased (id);
				Debug.Log ("Purchase suceeded " + id + " hints " + product.getHints ());

				PurchaseOver ();
				AdManager.instance.noAds = true;
				SetNumberOfPurchases (GetNumberOfPurchases () + 1);
				// Hints are summed as long and cast back to int for SetHints. Products carrying
				// 10000 or more hints also switch the player to unlimited hints.
				ServerData.instance.SetHints ((int)(ServerData.instance.GetHints () + product.getHints ()));
				if (product.getHints () >= 10000) {
						ServerData.instance.SetHintsUnlimited ();
				}

				foreach (LevelPack pack in PackManager.GetInstance().levelPacks) {
						if (pack.bundleIdentifier == product.getProductIdentifier()) {
								pack.Unlock ();

								// do not send the event when restoring transactions
								if (Time.time - GetInstance ().lastRestoredTransactions > 30) {
										MetricsManager.GetInstance ().NotifyPurchaseLevelPack (pack, product.getFloatPrice (), GetNumberOfPurchases ());
								}
						}
				}

				// Bundle products list extra pack ids, and each pack whose bundleIdentifier
				// matches one is unlocked, without the metrics event sent above.
				if (product.getPackIds () != null) {
						foreach (string packId in product.getPackIds()) {
								foreach (LevelPack pack in PackManager.GetInstance().levelPacks) {
										if (pack.bundleIdentifier == packId) {
												pack.Unlock ();
										}
								}
						}
				}
	
				if (onPurchaseSuceeded != null) {
						onPurchaseSuceeded (product);
				}

				if (showThanksMessage && ServerData.debugLog) {
			Debug.Log ("thanks for purchase android");
				}
				
				if (product.getHints () > 0) {
						MetricsManager.GetInstance ().NotifyPurchaseHints (product.getProductIdentifier (), (int)product.getHints (), product.getFloatPrice (), GetNumberOfPurchases ());
				}
				
				Prefs.Save ();
		}
		
	void PurchaseOver ()
		{
				inActivePurchase = false;
		}

		void OnPurchaseFailed ()
		{
				PurchaseOver ();
				if (onPurchaseFailed != null) {
						onPurchaseFailed ();
				}
		}
		
		#region number of purchases


	public static bool HasPurchasedSomething ()
		{
		return GetNumberOfPurchases () > 0;
		}

	public static int GetNumberOfPurchases ()
		{
		return Prefs.GetInt ("NumberOfPurchases", 0);
		}

	static void  SetNumberOfPurchases (int num)
		{
				Prefs.SetInt ("NumberOfPurchases", num);
		}
		
		#endregion

	public void RestoreTransactions ()
		{
		lastRestoredTransactions = Time.time;
		
		Debug.Log ("Purchaser Restoring Transactions");
				if (inActivePurchase) {
						return;
				}

				showThanksMessage = false;
		}

	void FinishedRestoringTransactions ()
		{
		lastRestoredTransactions = Time.time;
		
		UVUtil.ShowAlert ("Store", "All purchases restored", "Ok");
				inActivePurchase = false;
		}

	void RestoreTransactionFailed (string error)
		{
		Debug.Log ("Error " + error);
		inActivePurchase = false;
				
		// Resetting to the initial value reopens metrics reporting right after a failed restore.
		lastRestoredTransactions = -10000;
		}
	/// <summary>
	/// Sets the purchased.
	/// </summary>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	void SetPurchased (string id)
	{
		// The stored value is irrelevant, because HasPurchased only checks that the key exists.
		Prefs.SetInt ("Purchased" + id, 1);
	}

	/// <summary>
	/// Determines whether this instance has purchased the specified id.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has purchased the specified id; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	public bool HasPurchased (string id)
	{
		return Prefs.HasKey ("Purchased" + id);
	}

}
