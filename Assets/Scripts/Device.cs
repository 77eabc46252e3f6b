/*
 * Collects identifying details about the running device and tracks a push token kept in
 * PlayerPrefs under the key "token". The registration callbacks store the token and report the
 * outcome through onTokenRequestComplete.
 */
using UnityEngine;



public class Device {
	public string udid;
	public string deviceGroup;
	public string deviceName;
	public string token;
	public string osVersion;

	public delegate void APNSRequestHandler(bool succeeded);	

	public event APNSRequestHandler onTokenRequestComplete;

	/// <summary>
	/// The token comes back as an empty string when no "token" key is stored. deviceGroup is set to
	/// "Android" whatever platform is running.
	/// </summary>
	public void GetData()
	{
		udid =  ServerData.GetInstance().uniqueDeviceIdentifier;
		deviceGroup = "Android";
		deviceName = "Name:" + SystemInfo.deviceName + "    Model:"  + SystemInfo.deviceModel;
		osVersion = SystemInfo.operatingSystem;
		token = PlayerPrefs.GetString ("token", string.Empty);
		
		
	}

	public static bool HasToken()
	{
		return(PlayerPrefs.HasKey("token"));
	}

	/// <summary>
	/// When a token is already stored, subscribers are told of success at once and no request is
	/// made.
	/// </summary>
	public  void GetToken()
	{
		
		if(HasToken())
		{
			Debug.Log("Already recieved token");
			if(onTokenRequestComplete != null)  onTokenRequestComplete(true);
		}
		else
		{
			if (ServerData.debugLog)
			    Debug.Log("asking for token");
			
			if (ServerData.debugLog)
			    Debug.Log("asking for token completed call");
			

		}


	}



	private void remoteRegistrationSucceeded(string deviceToken)
	{
		FreeDelegates();
		Debug.Log(  "remoteRegistrationSucceeded with deviceToken: " + deviceToken );
		// Saving under "token" makes later HasToken calls return true and lets GetData load this
		// value.
		PlayerPrefs.SetString("token", deviceToken);
		this.token = deviceToken;

		if(onTokenRequestComplete != null)  onTokenRequestComplete(true);
	}


	
	
	private void remoteRegistrationFailed(string error)
	{
		FreeDelegates();
		Debug.Log(  "remoteRegistrationFailed : " + error );
		if(onTokenRequestComplete != null)  onTokenRequestComplete(false);
	}



	private void FreeDelegates()
	{
	}
	
	

}
