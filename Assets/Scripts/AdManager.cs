/*
 * Keeps one persistent ad coordinator that waits until the server ad settings report ready. It
 * then builds an ad system for each configured provider name and sorts them into ordered lists for
 * interstitials, banners, videos and V4C. Each show call walks its list in order, shows the first
 * system with a cached ad, asks the systems without one to cache, and schedules a fresh cache for
 * the shown system 0.2 seconds later. Interstitials are limited by a cooldown from the settings
 * and blocked by the persisted no-ads flag. A banner hidden for a full-screen ad is remembered and
 * shown again by the dismissal callbacks, which also stamp the display time and raise the public
 * dismiss actions.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class AdManager : MonoBehaviour 
{
	public string version { get { return ServerDataAdSettings.instance.version; } }
	/// <summary>
	/// The flag lives only in whether the NO_ADS pref key exists; setting it false deletes the key
	/// rather than storing 0.
	/// </summary>
	public bool noAds
	{
		get { return Prefs.HasKey ("NO_ADS"); }
		set
		{
			if(value)
				Prefs.SetInt ("NO_ADS", 1);
			else
				Prefs.DeleteKey ("NO_ADS");
		}
	}
	
	/// <summary>
	/// Assigned in Start only by the first manager; later copies destroy themselves, so callers
	/// must not use it before that Start has run.
	/// </summary>
	public static AdManager instance;
	/// <summary>
	/// Keyed by provider name from the settings; a name with no factory implementation stays here
	/// with a null value.
	/// </summary>
	public Dictionary<string, IAdSystem> adSystems;
	/// <summary>
	/// Priority-ordered arrays filled by the Load methods; on each show, earlier entries are tried
	/// first.
	/// </summary>
	public IAdSystem[] interstitials;
	public IAdSystem[] banners;
	public IAdSystem[] videos;
	public IAdSystem[] v4cs;

	public bool showingInterstitial = false;
	public bool showingVideo = false;
	public bool showingV4C = false;
	/// <summary>
	/// Banner state captured just before a full-screen ad hides the banner, read by the Finished
	/// callbacks to restore it.
	/// </summary>
	private bool bannerWasDisplayed = false;
	
	public DateTime lastInterstitialDisplay;
	public DateTime lastVideoDisplay;
	public DateTime lastV4CDisplay;
	
	private ServerDataAdSettings settings;

	public Action onDismissInterstitial;
	public Action onDismissVideo;
	public Action onDismissV4C;
	
	
	private IEnumerator Start () 
	{
		// The epoch start makes the first cooldown check pass, because the gap is far larger than
		// any adSeconds.
		lastVideoDisplay = lastV4CDisplay = lastInterstitialDisplay = new DateTime (1970, 1, 1, 0, 0, 0, 0);
		
		if (instance != null)
		{
			Destroy (this.gameObject);
			yield break;
		}
		DontDestroyOnLoad (this.gameObject);
		
		
		if(settings == null)
		{
			// Adding the component runs its Awake, which loads local settings and assigns
			// ServerDataAdSettings.instance.
			settings = this.gameObject.AddComponent<ServerDataAdSettings> ();
		}
		
		instance = this;
		
		// Polls once per frame until the settings exist and report ready, because the provider
		// lists read by LoadAdSystems come back empty before then.
		while(ServerDataAdSettings.instance == null)
			yield return true;
		
		while(!ServerDataAdSettings.instance.ready)
			yield return true;
		
		LoadAdSystems();

		StartCoroutine (CacheInterstitial (0.2f));
		

		
		// Hook for subclasses; it runs only after every ad list has been built.
		Init ();
		
	}
	
	protected virtual void Init () {

	}
	
	/// <summary>
	/// Provider names are the union of all four lists, so each provider is created and initialised
	/// once even if it serves several ad types.
	/// </summary>
	private  void LoadAdSystems ()
	{
		AdSystemFactory factory = new AdSystemFactory();
		
		
		List<string> systemNames = ServerDataAdSettings.instance.GetAdSystems ();
		adSystems = new Dictionary<string, IAdSystem> ();
		foreach(string n in systemNames)
		{
			adSystems[n] = factory.Make(n);
			if(adSystems[n] == null)
			{
				Debug.LogWarning("Missing implementation for " + n);
				continue;
			}
			// Each provider gets its own hashtable from the local AdProviders settings.
			adSystems[n].Init(settings.GetAdSystemSettings(n));
		}
		
		// Must run after the dictionary is filled, since the Load methods index it by every
		// configured name.
		LoadInterstitials ();
		LoadBanners();
		LoadVideos();
		LoadV4C ();
	}
		
		
	/// <summary>
	/// Each nested yield return runs the per-system coroutine to completion before the next starts,
	/// so with three systems the last cache request comes about 0.6 seconds in.
	/// </summary>
	private IEnumerator CacheInterstitial(float delay)
	{
		foreach(IAdSystem adSystem in interstitials)
			yield return CacheInterstitial (adSystem, delay);
	}
	private IEnumerator CacheInterstitial(IAdSystem adSystem, float delay)
	{
		yield return new WaitForSeconds (delay);
		adSystem.CacheAd (AdType.Interstitial);
	}
	private IEnumerator CacheVideo(float delay)
	{
		foreach(IAdSystem adSystem in videos)
			yield return CacheInterstitial (adSystem, delay);
	}
	private IEnumerator CacheVideo(IAdSystem adSystem, float delay)
	{
		yield return new WaitForSeconds (delay);
		adSystem.CacheAd (AdType.Video);
	}
	private IEnumerator CacheV4C(float delay)
	{
		foreach(IAdSystem adSystem in v4cs)
			yield return CacheV4C (adSystem, delay);
	}
	private IEnumerator CacheV4C(IAdSystem adSystem, float delay)
	{
		yield return new WaitForSeconds (delay);
		adSystem.CacheAd (AdType.V4C);
	}

	
	/// <summary>
	/// Does nothing while offline or before the lists exist. Example: with [A, B] where A has
	/// nothing cached, A is asked to cache and B is shown; if neither has an ad, both are asked to
	/// cache and nothing is shown.
	/// </summary>
	private void ShowInterstitial ()
	{
	
		if (Application.internetReachability == NetworkReachability.NotReachable)
			return;
		
		if(interstitials == null)
			return;
	
		foreach(IAdSystem adSystem in interstitials)
		{
			if(!adSystem.HasAdInCache(AdType.Interstitial))
			{
				if(settings.debugLog)
					Debug.Log ("No ad in cache for " + adSystem.service + " caching");
				adSystem.CacheAd(AdType.Interstitial);
				continue;
			}
			
			showingInterstitial = true;
			if(settings.debugLog)
				Debug.Log (adSystem.service + " Interstitial show");
			bannerWasDisplayed = bannerDisplayed;
			if(bannerDisplayed)
				HideBanner();
			adSystem.Show(AdType.Interstitial, null, FinishedInterstitial);
			
			// Recaches the system just shown so the next request can use it.
			StartCoroutine (CacheInterstitial(adSystem, 0.2f));
			
			// Set here and again on dismissal, so the cooldown in effect counts from when the ad
			// closes.
			lastInterstitialDisplay = DateTime.Now;
			break;
		}
		if (settings.debugLog && !showingInterstitial)
			Debug.Log("No ad in cache for any system");
	}
	
	private void FailedToLoad(string location)
	{
		showingInterstitial = false;
	}

	/// <summary>
	/// Public entry point: checks the no-ads flag and the cooldown before trying the providers.
	/// </summary>
	public void ShowInterstitialAd()
	{
		if(!ShouldShowInterstitial())
		{
			if(settings.debugLog)
				Debug.Log ("Not showing Ad");
			return;
		}
			
		if(settings.debugLog)
			Debug.Log ("Show Ad " + ServerDataAdSettings.instance.adSeconds);
		
		ShowInterstitial();
	}
	
	/// <summary>
	/// Example: with adSeconds 120, an ad dismissed 90 seconds ago gives false and one dismissed
	/// 130 seconds ago gives true.
	/// </summary>
	private bool ShouldShowInterstitial()
	{
		if(noAds)
			return false;
		
		TimeSpan diff = DateTime.Now - lastInterstitialDisplay;
		
		if(diff.TotalSeconds >= ServerDataAdSettings.instance.adSeconds)
			return true;
		
		if(settings.debugLog)
			Debug.Log ("Should not show ad since " + diff.Seconds + " seconds has passed from " + lastInterstitialDisplay.ToString () + "  to  " + DateTime.Now.ToString());
		
		return false;
	}
	
	private bool ShouldShowVideo()
	{
		if(noAds)
			return false;
		
		TimeSpan diff = DateTime.Now - lastVideoDisplay;
		
		if(diff.TotalSeconds >= ServerDataAdSettings.instance.adSeconds)
			return true;
		
		if(settings.debugLog)
			Debug.Log ("Should not show video since " + diff.Seconds + " seconds has passed from " + lastVideoDisplay.ToString () + "  to  " + DateTime.Now.ToString());
		return false;
	}
	
	
	/// <summary>
	/// Called by the provider when the ad closes: restores the banner first, clears the showing
	/// flag, restarts the cooldown and then notifies listeners.
	/// </summary>
	private void FinishedInterstitial(string reason)
	{
		if(bannerWasDisplayed)
			ShowBottomBanner();
		showingInterstitial = false;
		
		lastInterstitialDisplay = DateTime.Now;
		
		if(onDismissInterstitial != null)
			onDismissInterstitial ();
	}
	
	private void FinishedVideo(string reason)
	{
		if(bannerWasDisplayed)
			ShowBottomBanner();
		showingVideo = false;
		
		lastVideoDisplay = DateTime.Now;
		if(onDismissVideo != null)
			onDismissVideo ();
	}
	private void FinishedV4C (string reason)
	{
		if(bannerWasDisplayed)
			ShowBottomBanner();
		showingV4C = false;
		
		lastV4CDisplay = DateTime.Now;
		if(onDismissV4C != null)
			onDismissV4C ();
	}
	
	protected bool bannerDisplayed = false;
	/// <summary>
	/// Banners skip the cooldown but still check connectivity and the no-ads flag; bannerDisplayed
	/// becomes true only when a system actually shows one.
	/// </summary>
	public virtual void ShowBottomBanner ()
	{
		
		if (Application.internetReachability == NetworkReachability.NotReachable)
			return;
		
		if(noAds)
			return;
		
		if(banners == null)
			return;
		
		foreach(IAdSystem adSystem in banners)
		{
			if(!adSystem.HasAdInCache(AdType.Banner))
			{
				if(settings.debugLog)
					Debug.Log ("No banner in cache for " + adSystem.service + " caching");
				adSystem.CacheAd(AdType.Banner);
				continue;
			}
			
			bannerDisplayed = true;
			if(settings.debugLog)
				Debug.Log (adSystem.service + " Banner show");
			adSystem.Show(AdType.Banner, null, null);
			break;
		}
		if (settings.debugLog && !bannerDisplayed)
			Debug.Log("No ad in cache for any system");
	}
	
	/// <summary>
	/// Hides the banner on each system that reports one showing, then clears the flag regardless.
	/// </summary>
	public virtual void HideBanner ()
	{
		if(banners != null)
			foreach(IAdSystem adSystem in banners)
				if(adSystem.Showing(AdType.Banner))
					adSystem.Hide(AdType.Banner);
		bannerDisplayed = false;
		
		
	}
	
	/// <summary>
	/// Uses the same fallback loop as ShowInterstitial; the video timestamp is set only in
	/// FinishedVideo.
	/// </summary>
	public virtual void ShowVideo()
	{
		
		foreach(IAdSystem adSystem in videos)
		{
			if(!adSystem.HasAdInCache(AdType.Video))
			{
				if(settings.debugLog)
					Debug.Log ("No ad in cache for " + adSystem.service + " caching");
				adSystem.CacheAd(AdType.Video);
				continue;
			}
					
			showingVideo = true;
			if(settings.debugLog)
				Debug.Log (adSystem.service + " Video show");
			bannerWasDisplayed = bannerDisplayed;
			if(bannerDisplayed)
				HideBanner();
			adSystem.Show(AdType.Video, null, FinishedVideo);
					
			StartCoroutine (CacheVideo(adSystem, 0.2f));
					
	
			break;
		}
		if (settings.debugLog && !showingVideo)
			Debug.Log("No video in cache for any system");
	}
	
	public virtual void ShowV4C()
	{
		
		foreach(IAdSystem adSystem in v4cs)
		{
			if(!adSystem.HasAdInCache(AdType.V4C))
			{
				if(settings.debugLog)
					Debug.Log ("No v4c in cache for " + adSystem.service + " caching");
				adSystem.CacheAd(AdType.V4C);
				continue;
			}
			
			showingV4C = true;
			if(settings.debugLog)
				Debug.Log (adSystem.service + " V4C show");
			bannerWasDisplayed = bannerDisplayed;
			if(bannerDisplayed)
				HideBanner();
			adSystem.Show(AdType.V4C, null, FinishedV4C);
			
			StartCoroutine (CacheV4C(adSystem, 0.2f));
			
			
			break;
		}
		if (settings.debugLog && !showingV4C)
			Debug.Log("No V4C in cache for any system");
	}

	
	/// <summary>
	/// Drops names whose factory returned null, so the array has no null entries. Every key exists
	/// in adSystems because GetAdSystems covered this list, and the order follows the settings.
	/// </summary>
	private void LoadInterstitials()
	{
		List<string> keys = settings.GetInterstitialsAdSystems ();
		keys.RemoveAll (key => adSystems[key] == null);
		IAdSystem[] items = new IAdSystem[keys.Count];
		int index = 0;
		foreach(string key in keys)
		{
			items[index] = adSystems[key];
			
			index++;
		}
		
		this.interstitials = items;		
	}
	
	/// <summary>
	/// Same filtering as LoadInterstitials, applied to the banner list.
	/// </summary>
	private void LoadBanners()
	{
		List<string> keys = settings.GetBannersAdSystems ();
		keys.RemoveAll (key => adSystems[key] == null);
		IAdSystem[] items = new IAdSystem[keys.Count];
		int index = 0;
		foreach(string key in keys)
		{
			items[index] = adSystems[key];
			
			index++;
		}
		
		this.banners = items;		
	}
	
	private void LoadVideos()
	{
		List<string> keys = settings.GetVideosAdSystems ();
		keys.RemoveAll (key => adSystems[key] == null);
		IAdSystem[] items = new IAdSystem[keys.Count];
		int index = 0;
		foreach(string key in keys)
		{
			items[index] = adSystems[key];
			
			index++;
		}
		
		this.videos = items;		
	}
	
	private void LoadV4C()
	{
		List<string> keys = settings.GetV4CAdSystems ();
		keys.RemoveAll (key => adSystems[key] == null);
		IAdSystem[] items = new IAdSystem[keys.Count];
		int index = 0;
		foreach(string key in keys)
		{
			items[index] = adSystems[key];
			
			index++;
		}
		
		this.v4cs = items;		
	}
}
