/*
 * A single persistent component passes game analytics events on to each configured
 * MetricsServiceBase. On Start it survives scene loads, builds a Device, initializes every
 * service, then opens a session whose id mixes a hash of the device id with a hash of the current
 * time. Every public Notify method returns early when ServerData.MetricsOff() is true. Otherwise
 * it forwards its arguments unchanged to each service in array order. metricsServices must be
 * assigned before Start, because each loop reads it without a null check.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using Crc32C;
using System.Collections.Generic;


public class MetricsManager : MonoBehaviour
{
	#region static/const
	/// <summary>
	/// Set either by GetInstance, which creates a new GameObject, or by Awake on a component
	/// already placed in a scene.
	/// </summary>
	private static MetricsManager instance = null;
	#endregion
	
	#region public variables
	public MetricsServiceBase[] metricsServices;
	public Device device;

	#endregion (public variables)

	#region private variables
	private long sessionId = 0;
	

	#endregion (private variables)

	#region public functions
	public static MetricsManager GetInstance()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("MetricsManager");
			instance = go.AddComponent<MetricsManager>();
			
		}
		return instance;
	}
	#endregion

	#region non-public functions
	
	private void Awake()
	{
		// AddComponent runs Awake immediately, so instance is already set when GetInstance assigns
		// it. Any later-created component replaces this reference.
		instance = this;
	}
	
	
	// Use this for initialization
	void Start ()
	{
		// Kept across scene loads so the device data and session id live for the whole run.
		DontDestroyOnLoad(gameObject);

		device = new Device();
		
		// Must run before NotifySessionStart, because GetSessionId hashes device.udid, and
		// Encoding.GetBytes throws on a null string.
		device.GetData();
		
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			// Services are initialized before they receive the first session notification.
			service.Init();
		}
		
		NotifySessionStart();

	}


	/// <summary>
	/// Builds a 64-bit id. Bytes 0–3 come from the CRC of the UTF-8 udid and bytes 4–7 from the CRC
	/// of DateTime.Now.Ticks written as a decimal string. For example, hash bytes AA BB CC DD and
	/// 11 22 33 44 give, on a little-endian device, 0x44332211DDCCBBAA. The udid half stays fixed
	/// for a device while the time half changes with each call.
	/// </summary>
	private long GetSessionId()
	{
		Crc32 crc32 = new Crc32();
		MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(device.udid));
		byte[] idHash = crc32.ComputeHash(stream);
		
		stream = new MemoryStream(Encoding.UTF8.GetBytes(System.DateTime.Now.Ticks.ToString()));
		byte[] ticksHash = crc32.ComputeHash(stream);
		
		byte[] id = new Byte[8];
		
		for(int i =0; i<8; i++)
		{
			// Only the first four bytes of each hash are read.
			id[i] = i<4? idHash[i] : ticksHash[i-4];
		}
		
		// Also cached in the field so ClearSessionId can reset it.
		sessionId = BitConverter.ToInt64(id, 0);

		if (ServerData.debugLog)
		    Debug.Log("Metrics : Session Id : " + sessionId);
		
		return sessionId;
	}

	private void ClearSessionId()
	{
		// Zero marks that no session is active.
		sessionId = 0;
	}
	#endregion




	#region event propagation methods

	public void NotifySessionStart()
	{
		if (ServerData.MetricsOff())
		{
			Debug.LogWarning("Metrics OFF");
			return;
		}
		
		if (ServerData.debugLog)
		    Debug.Log ("Metrics : SessionStart");
		
		// A new id is computed on every call, so each session start gets its own id.
		long id = GetSessionId();
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifySessionStart(id);
		}
	}

	public void NotifySessionEnd()
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		if (ServerData.debugLog)
		    Debug.Log ("Metrics : SessionEnd");
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifySessionEnd();
		}
		
		// Reset only after every service has been told the session ended.
		ClearSessionId();
		
		
	}

	/// <summary>
	/// Restarts the session by clearing the id and calling NotifySessionStart, without first
	/// sending NotifySessionEnd to the services.
	/// </summary>
	private void GenerateNewSession()
	{
		if (ServerData.MetricsOff())
		{
		
			return;
		}
		
		if (ServerData.debugLog)
		    Debug.Log ("Metrics : Generating new session");
		
		ClearSessionId();
		
		NotifySessionStart();
	}


	public void NotifyButtonClick(string buttonName)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		switch(buttonName)
		{
		case "MoreGames":
			break;
		case "LikeUs":
			break;
		case "Practice":
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Purchase details pass through untouched; any validation or formatting is left to each
	/// service.
	/// </summary>
	public void NotifyPurchaseHints(string packId, int numberOfHints, float packPrice, int purchaseNumber)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifyPurchaseHints(packId, numberOfHints, packPrice, purchaseNumber);
		}
	}

	public void NotifyPurchaseLevelPack(LevelPack pack, float packPrice, int purchaseNumber)
 	{
		if (ServerData.MetricsOff())
		{

			return;
		}	

		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifyPurchaseLevelPack(pack, packPrice, purchaseNumber);
		}
	}

	public void NotifyShowAd(string agency, string location)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
	    {
	            service.NotifyShowAd(agency, location);
	    }
	}

	public void NotifyClickAd(string agency, string location)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
	    {
	            service.NotifyClickAd(agency, location);
	    }
	}

	
	/// <summary>
	/// The level-event methods below all share one shape: a MetricsOff check, then the same pack
	/// and level values sent to every service.
	/// </summary>
	public void NotifyLevelStart(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifyLevelStart(pack, level);
		}
	}
	
	public void NotifyLevelCompleted(LevelPack pack, int level, int stars)
	{
		if (ServerData.MetricsOff())
		{

		
			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifyLevelCompleted(pack, level, stars);
		}
	}
	
	public void NotifyLevelFail(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifyLevelFail(pack, level);
		}
	}
	
	public void NotifyLevelRestart(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifyLevelRestart(pack, level);
		}
	}

	
	public void NotifyLevelUseHint(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
	    {
	            service.NotifyLevelUseHint(pack, level);
	    }
	}


	public void NotifyShowedInviteWindow(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
	    {
	            service.NotifyShowedInviteWindow(pack, level);
	    }
	}
	
	public void NotifyInviteMessageSent(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
	    {
	            service.NotifyInviteMessageSent(pack, level);
	    }
	}


	public void NotifyPostFBPhoto(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
	    {
	            service.NotifyPostFBPhoto(pack, level);
	    }
	}
	
	public void NotifyPostFBFeed(LevelPack pack, int level)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
	    {
	            service.NotifyPostFBFeed(pack, level);
	    }
	}

	public void NotifyCrossPromoteInstall(string gameName)
	{
		if (ServerData.MetricsOff())
		{

			return;
		}
		
		foreach(MetricsServiceBase service in metricsServices)
		{
			service.NotifyCrossPromoteInstall(gameName);
		}
	}
	#endregion
}
