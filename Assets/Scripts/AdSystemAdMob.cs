/*
 * Wraps the Prime31 AdMob plugin behind IAdSystem, taking ad unit ids from the settings table
 * given to Init, so Init must run before Show or CacheAd. Banners are created by Show and
 * destroyed by Hide. Interstitials are requested by CacheAd, polled through HasAdInCache and
 * displayed by Show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdSystemAdMob : IAdSystem {

	private	Hashtable settings;
	
	public System.Action<string> onComplete;

	
	 private  static readonly string NAME = "AdMob";


	 public string service {
		get { return NAME; }
	}
	 private string publisherId{
		 get{ return settings["PublisherId"].ToString(); } 
	 }

	 private string adUnitId{
		 get{ return settings["AdUnitId"].ToString(); } 
	 }

	 private string interstitialUnitId{
		 get{ return settings["InterstitialUnitId"].ToString(); } 
	 }
	
	
	
	 /// <summary>
	 /// Starts true, and only ReceivedBanner assigns it (again to true), so banner cache checks
	 /// report true.
	 /// </summary>
	 private bool hasBannerInCache = true;
	 private bool bannerShowing = false;
	 private bool interstitialShowing = false;


	public AdSystemAdMob(){}

	public void Init(Hashtable _settings){
		Debug.Log ("Init Admob");
		settings = _settings;
		// The plugin events are static, so each Init call adds another subscription and keeps this
		// instance referenced.
		Prime31.AdMob.receivedAdEvent += ReceivedBanner;
		Prime31.AdMob.interstitialReceivedAdEvent += ReceivedInterstitial;
	}

	public void Show(AdType adType,Dictionary<string, object> parameters, System.Action<string> onComplete){
		
		switch (adType) {
			
			case AdType.Banner:     
				this.onComplete = onComplete;
				// The same unit id fills both id arguments, giving a smart-size banner at bottom
				// center.
				Prime31.AdMob.createBanner(adUnitId, adUnitId,Prime31.AdMobBanner.SmartBanner,Prime31.AdMobLocation.BottomCenter);
				bannerShowing = true;
				break;
				
			case AdType.Interstitial:   
				this.onComplete = onComplete;
				Prime31.AdMob.displayInterstitial();
				// The callback fires right after the display call, with the reason "NO", rather
				// than from a plugin event.
				FinishedInterstitial("NO");
				break;
				
			default:
				Debug.LogWarning("Unsupported Adtype requested "+ adType.ToString() +" from "+ service);
				break;
		}
	}
	
	/// <summary>
	/// Only banners react; other ad types are ignored.
	/// </summary>
	public void Hide(AdType adType){
		switch (adType) {
			case AdType.Banner:
				Prime31.AdMob.destroyBanner();
				bannerShowing = false;
				break;
		}
	}
	
	public bool HasAdInCache(AdType adType,Dictionary<string, object> parameters){

		
		switch (adType) {
			case AdType.Banner:
				return hasBannerInCache;
			case AdType.Interstitial:
				return Prime31.AdMob.isInterstitialReady();
			
			default:
			return false;
		}		
	}
	
	public void CacheAd(AdType adType,Dictionary<string, object> parameters){
		
		switch (adType) {
			case AdType.Interstitial:
				Prime31.AdMob.requestInterstitial(interstitialUnitId, interstitialUnitId);
				break;
		}
	}
	
	/// <summary>
	/// Clearing the callback after invoking it makes each stored callback fire at most once.
	/// </summary>
	private void FinishedInterstitial(string reason){
		if (onComplete != null) {
			onComplete(reason);
			onComplete = null;
		}
	}
	
	public bool Showing(AdType adType){
		
		switch (adType) {
			case AdType.Banner:
				return bannerShowing;
		case AdType.Interstitial:
			return interstitialShowing;
			
		default:
			return false;
		}
	}
	
	void ReceivedBanner () {
		Debug.Log ("Received banner admob");
		hasBannerInCache = true;
	}
	
	void ReceivedInterstitial () {
		Debug.Log ("Received interstitial admob");
	}
}
