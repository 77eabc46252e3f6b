/*
 * Exposes the AdManagerAndroid section of the server data as ad settings: a provider name list for
 * each ad type, the interstitial cooldown, and the debug and ready flags. Per-provider
 * configuration comes instead from the same key in the local settings loaded in Awake. AdManager
 * adds this component and waits for ready before reading any list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ServerDataAdSettings : MonoBehaviour 
{
	public static ServerDataAdSettings instance;
	private Hashtable localSettings;
	
	private static readonly string AD_MANAGER_KEY = "AdManagerAndroid";
	
	public Hashtable settings 
	{
		get
		{
			if(ServerData.settings == null)
				return null;
			
			return ServerData.settings[AD_MANAGER_KEY] as Hashtable;
		}
	}


	public bool debugLog
	{
		get {return ServerData.debugLog;}
	}
	
	public bool ready 
	{
		get { return ServerData.ready;}
	}
	
	public string version
	{
		get{ return ServerData.instance.version; }
	}

	/// <summary>
	/// Logs an error for a second instance but still points the static reference at the newest one.
	/// </summary>
	void Awake()
	{
		if (instance != null)
			Debug.LogError ("Singleton violation ServerData Settings");
	
		localSettings = (Hashtable)LocalSettings.GetSettings()[AD_MANAGER_KEY];
		
		instance = this;
	}
	
	/// <summary>
	/// Merges all four lists in first-seen order without duplicates; for example, interstitials [A,
	/// B] and videos [B, C] give [A, B, C].
	/// </summary>
	public List<string> GetAdSystems()
	{
		List<string> systemNames = new List<string>();
		foreach(string name in GetInterstitialsAdSystems())
		{
			if(!systemNames.Contains(name))
				systemNames.Add (name);
		}
		foreach(string name in GetBannersAdSystems())
		{
			if(!systemNames.Contains(name))
				systemNames.Add (name);
		}
		foreach(string name in GetVideosAdSystems())
		{
			if(!systemNames.Contains(name))
				systemNames.Add (name);
		}
		foreach(string name in GetV4CAdSystems())
		{
			if(!systemNames.Contains(name))
				systemNames.Add (name);
		}
		return systemNames;
		
	}
		
	
	public List<string> GetInterstitialsAdSystems()
	{
		return GetStringList("Interstitials");
	}
	public List<string> GetBannersAdSystems()
	{
		return GetStringList("Banners");
	}
	public List<string> GetVideosAdSystems()
	{
		return GetStringList("Videos");
	}
	public List<string> GetV4CAdSystems()
	{
		return GetStringList("V4C");
	}
		
	/// <summary>
	/// Missing server data or a missing key gives an empty list; a value that is present must be an
	/// ArrayList of strings, or the casts throw.
	/// </summary>
	private List<string> GetStringList(string key)
	{
		if(settings == null)
			return new List<string>();
		
		if(!settings.ContainsKey(key))
			return new List<string>();
		
		List<string> systemNames = new List<string>();
		ArrayList list = (ArrayList)settings[key];
		foreach(string n in list)
		{
			systemNames.Add (n);
		}
		
		return systemNames;
	}
	
	/// <summary>
	/// Seconds required between interstitials, defaulting to 120 when the server gives no AdMin
	/// value.
	/// </summary>
	public int adSeconds 
	{
		get
		{
			if(settings == null)
				return 120;
			
			if(!settings.ContainsKey("AdMin"))
				return 120;
			return (int)UVUtil.ToLong(settings["AdMin"]);
		}
	}
	
	public Hashtable GetAdSystemSettings(string adSystemName)
	{
		return (Hashtable)(localSettings["AdProviders"] as Hashtable)[adSystemName];
	}

}
