/*
 * Tracks Google Play in-app billing through the Prime31 plugin and reports results to callers
 * through onPurchaseSuceeded and onPurchaseFailed. Awake keeps a single instance and starts the
 * plugin. Once billing is reported as supported, one coroutine loads the hint-pack array and the
 * level-pack dictionary from ServerData. Another coroutine waits for both and asks Google for
 * purchases already owned. Owned and newly bought items pass through ConsumeProduct: hint packs
 * are consumed and reported when consumption succeeds, while unlimited hints and level packs are
 * reported straight away. The two product collections are shared by every handler and stay null
 * until ServerData is ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Prime31;

public class InAppPurchasesManagerAndroid : MonoBehaviour {

	public static InAppPurchasesManagerAndroid instance;

	/// <summary>
	/// Called with the matched product each time an item is granted, including items already owned
	/// that the start-up inventory query finds again.
	/// </summary>
	public Action<DorberiaProduct> onPurchaseSuceeded;
	public Action onPurchaseFailed;

	private DorberiaProduct[] hintProducts;
	private Dictionary<string, DorberiaProduct> levelPacksProducts;
	private bool billingSupported;
	/// <summary>
	/// Starts far in the past so the first RequestProductData call never hits the one-second wait.
	/// </summary>
	private float lastRequest = -10000.0f;

	static public InAppPurchasesManagerAndroid GetInstance()
	{
		if (instance != null)
		{
			return instance;
		}
		
		GameObject go = new GameObject("InAppPurchasesManager");
		go.AddComponent<InAppPurchasesManagerAndroid>();
		// AddComponent runs Awake immediately on a new active GameObject, so instance is already
		// set by the time this line returns it.
		return instance;
	}
	
	void Awake()
	{
		if (instance!=null) {
			if(ServerData.debugLog)
				Debug.Log("Singleton violation InAppPurchaseManager");
			// Only the duplicate component is destroyed, not its GameObject, and the first
			// instance stays registered.
			Destroy(this);
			return;
		}
		instance = this;

		// The plugin answers through billingSupportedEvent or billingNotSupportedEvent, and the
		// supported answer is what starts product loading.
		GoogleIAB.init(publicKey);
	}
	
	public DorberiaProduct[] getHintProducts() {
		return this.hintProducts;
	}

	public Dictionary<string, DorberiaProduct> getLevelPackProducts() {
		return this.levelPacksProducts;
	}
	
	/// <summary>
	/// This only opens the Google flow; the outcome arrives later through purchaseSucceededEvent or
	/// purchaseFailedEvent.
	/// </summary>
	public void PurchaseProduct(DorberiaProduct product) {
		if (ServerData.debugLog)
			Debug.Log ("Android Purchase " + product.getProductIdentifier ());
		GoogleIAB.purchaseProduct (product.getProductIdentifier());
	}

	
	IEnumerator RequestProductData () {
		if(ServerData.debugLog)
			Debug.LogWarning("RequestProductData");
		
		// Keeps calls at least a second apart: if the last call ran at 5.2 s and this one at 5.7
		// s, it waits one second and then records about 6.7 s.
		if(Time.time - lastRequest < 1) {
			yield return new WaitForSeconds(1);
		}
		lastRequest = Time.time;
		
		// Yielding a plain value resumes on the next frame, so this checks once a frame until
		// ServerData is ready.
		while(ServerData.ready == false) {
			yield return true;
		}
			
		hintProducts = ServerData.instance.GetHintPacksForSale ();
		levelPacksProducts = ServerData.instance.GetLevelPacksForSale ();
		
		
		// Both fields are already assigned by this point; these checks only log which collection
		// came back null.
		if(hintProducts == null) {
			Debug.LogWarning("No hint packs identifiers found!");
			yield break;
		}
		
		if(levelPacksProducts == null) {
			Debug.LogWarning("No level packs identifiers found!");
			yield break;
		}
	}
	
	// Start listening to events coming from the Google Play billing plugin
	void OnEnable()
	{
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}
	
	
	/// <summary>
	/// Unsubscribing matters because the plugin's events are static and would otherwise keep
	/// calling a disabled or destroyed component.
	/// </summary>
	void OnDisable()
	{
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;

	}

	public void TestPurchase() {
		GoogleIAB.purchaseProduct("android.test.purchased");
	}
	
	/// <summary>
	/// False until billingSupportedEvent fires, and false again after billingNotSupportedEvent.
	/// </summary>
	public bool CanMakePayments() {
		return billingSupported;
	}

	private IEnumerator ConsumeProducts () {
		yield return new WaitForSeconds (1);

		// Waits a frame at a time until RequestProductData has filled both collections; while
		// either stays null, the inventory query is never sent.
		while (hintProducts==null) {
			yield return true;
		}

		while (levelPacksProducts==null) {
			yield return true;
		}

		Debug.Log ("Consuming products check");
		// One slot per known product: with 3 hint packs and 2 level packs, skus has 5 entries,
		// filled at indexes 0 to 2 and then 3 to 4.
		string[] skus = new string[hintProducts.Length+levelPacksProducts.Count];
		int c = 0;
		foreach (DorberiaProduct product in hintProducts) {
			skus[c]=product.getProductIdentifier();
			c++;
		}

		foreach (KeyValuePair<string, DorberiaProduct> kvp in levelPacksProducts) {
			skus[c]=kvp.Value.getProductIdentifier();
			c++;
		}

		// Owned purchases come back in queryInventorySucceededEvent, which hands each one to
		// ConsumeProduct.
		GoogleIAB.queryInventory (skus);
	}

	void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		// A null list means nothing is pending; an empty list reaches the loop and does nothing.
		if (purchases == null) {
			Debug.Log ("No Purchases Pending Consumption");
			return;
		}

		Debug.Log (purchases.Count + " Purchases Pending Consumption");

		foreach (GooglePurchase purchase in purchases) {
			ConsumeProduct(purchase);
		}
	}

	// Google Play billing events
	void billingSupportedEvent()
	{
		if(ServerData.debugLog)
			Debug.LogWarning("billingSupportedEvent");
		
		billingSupported = true;
		
		StartCoroutine(RequestProductData());
		StartCoroutine(ConsumeProducts());
	}
	
	void billingNotSupportedEvent( string error )
	{
		Debug.Log( "billingNotSupportedEvent: " + error );
		billingSupported = false;
	}
	
	
	void queryInventoryFailedEvent( string error )
	{
		Debug.Log( "queryInventoryFailedEvent: " + error );
	}

	void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
	}
	
	void purchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log( "purchaseSucceededEvent: " + purchase ); 
		
		if(ServerData.debugLog )
			Debug.Log( "purchaseSucceededEvent: " + purchase.productId );
		
		Debug.Log ("purchased product: " + purchase.productId);
		// Hint ids are recognised by substring and go through ConsumeProduct; any other id must
		// equal a level pack's identifier exactly.
		if(purchase.productId.Contains("hintpack") || purchase.productId.Contains("unlimitedhints")) {	
			ConsumeProduct(purchase);
			
		}
		
		else {
			foreach(DorberiaProduct product in levelPacksProducts.Values) {
				if(product.getProductIdentifier() == purchase.productId) {         
					if(onPurchaseSuceeded != null) {
						onPurchaseSuceeded(product);
					}
					
					return;
				}
			}
			
			Debug.LogError ("Package Idnetifier not found " + purchase.productId);
		}
	}

	
	void ConsumeProduct (GooglePurchase purchase) {
		if (ServerData.debugLog)
			Debug.Log ("Consume purchase " + purchase.productId);
		// Consumable hint packs are sent to Google and reported only from
		// consumePurchaseSucceededEvent. Unlimited hints are reported at once and stay owned, so
		// the start-up inventory query reports them again on each launch.
		if(purchase.productId.Contains("hintpack") || purchase.productId.Contains("unlimitedhints")) { 
			foreach(DorberiaProduct product in hintProducts) {
				if(product.getProductIdentifier() == purchase.productId) {         
					if(purchase.productId.Contains("hintpack")) {
						GoogleIAB.consumeProduct ( product.getProductIdentifier());
					}
					else {
						onPurchaseSuceeded(product);
					}
						
					return;
				}
			}
		}

		// Reached for level packs and for hint ids that match no hint product; level packs are
		// reported without being consumed, so each inventory query grants them again.
		foreach(DorberiaProduct product in levelPacksProducts.Values) {
			if(product.getProductIdentifier() == purchase.productId) {         
				onPurchaseSuceeded(product);
				
				return;
			}
		}
	}
	
	void purchaseFailedEvent( string error, int response )
	{
		Debug.Log( "purchaseFailedEvent: " + error );
		if(onPurchaseFailed != null) {
			onPurchaseFailed();
		}
	}
	
	void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log( "consumePurchaseSucceededEvent: " + purchase );
		
		// There is no break after a match, so each duplicate identifier in hintProducts fires the
		// callback again.
		foreach(DorberiaProduct product in hintProducts) {
			if(product.getProductIdentifier() == purchase.productId) {     
				
				if(onPurchaseSuceeded != null) {
					onPurchaseSuceeded(product);
				}
			}
		}
	}
	
	
	void consumePurchaseFailedEvent( string error )
	{
		Debug.Log( "consumePurchaseFailedEvent: " + error );
		
		// A failed consume gets the same argument-less failure callback as a failed purchase, so
		// listeners cannot tell the two apart.
		if(onPurchaseFailed != null) {
			onPurchaseFailed();
		}
	}

	private static string publicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
}
