/*
 * Adapts the Chartboost Android plugin to IAdSystem for interstitials only. Init starts the SDK
 * with the AppKey and Secret entries and subscribes to its finish event. Show stores the
 * completion callback before showing, and the event handler hands the reason back once. Other ad
 * types report no cache, skip caching, and log a warning on show.
 */
using System.Collections;
using System;
using System.Collections.Generic;

public class AdSystemChartboost : IAdSystem 
{
	private static readonly string NAME = "Chartboost";
	public string service { get { return NAME; } }
	
	private Action<string> onComplete;
	private Hashtable settings;
	
	public void Hide (AdType adType) 
	{
	}
	
	public void Init (Hashtable _settings)
	{
		settings = _settings;
		ChartboostAndroid.init (settings["AppKey"].ToString (), settings["Secret"].ToString (), true);
		ChartboostAndroidManager.didFinishInterstitialEvent += FinishedInterstitial;
	}
	
	
	public void Show (AdType adType, Dictionary<string, object> parameters, Action<string> onComplete)
	{
		switch (adType) 
		{
		case AdType.Interstitial:
			this.onComplete = onComplete;
			 
			ChartboostAndroid.showInterstitial (CBLocation.Default);
			break;


		default:
			UnityEngine.Debug.LogWarning("Unsupported Adtype requested " + adType.ToString() + " from " + service);
			break;
		}
	}
	
	public bool HasAdInCache(AdType adType, Dictionary<string, object> parameters)
	{
		switch (adType) {
		case AdType.Interstitial:
			return ChartboostAndroid.hasCachedInterstitial(CBLocation.Default);

		
		default:
			return false;
		}
	}
	
	public void CacheAd(AdType adType, Dictionary<string, object> parameters)
	{
		switch (adType) {
		case AdType.Interstitial:
			ChartboostAndroid.cacheInterstitial (CBLocation.Default);
			break;


		default:
			break;
		}

	}
	
	
	/// <summary>
	/// Clears the callback after one call, so a later event with no pending Show does nothing.
	/// </summary>
	private void FinishedInterstitial(string reason)
	{
		if(onComplete != null)
		{
			onComplete(reason);
			onComplete = null;
		}
	}
	
	/// <summary>
	/// Always reports false, so AdManager.HideBanner never calls Hide on this system.
	/// </summary>
	public bool Showing (AdType adType)
	{
		return false;

	}
}
