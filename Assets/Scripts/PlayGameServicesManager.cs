using UnityEngine;

#if UNITY_ANDROID
using Prime31;

public class PlayGameServicesManager : MonoBehaviour {
	public static PlayGameServicesManager instance;

	public System.Action onSignedIn;
	public System.Action onLoginFailed;
	public System.Action onSignedOut;
	
	private bool shouldSignIn
	{
		get { if (Prefs.HasKey("GPGShouldSignIn")) return Prefs.GetBool("GPGShouldSignIn"); else return true;}
		set { Prefs.SetBool("GPGShouldSignIn", value); }
	}

	private bool shouldSignInSilently
	{
		get { return Prefs.GetBool("GPGShouldSignInSilently"); }
		set { Prefs.SetBool("GPGShouldSignInSilently", value); }
	}

	public bool signedIn
	{
		get { return PlayGameServices.isSignedIn(); }
	}

	public string playerName
	{
		get
		{ 
			if (!signedIn) return string.Empty;					
			return PlayGameServices.getLocalPlayerInfo().name; 
		}
	}

	void Awake () {
		if (instance != null)
			Debug.LogError ("Singleton violation PlayGameServicesManager");
		
		instance = this;
		PlayGameServices.enableDebugLog(ServerData.debugLog);
		
		if (shouldSignIn)
			SignIn(shouldSignInSilently);
	}
	
	//unregister delegates
	private void UnregisterDelegates () 
	{
		GPGManager.authenticationSucceededEvent -= OnAuthSucceeded;
		GPGManager.authenticationFailedEvent -= OnAuthFailed;
	}

	private void OnAuthSucceeded (string userId) 
	{
		Debug.Log("OnAuthSucceeded : User id : " + userId);

		UnregisterDelegates();
		shouldSignIn = true;
		shouldSignInSilently = true;
		GPGManager.userSignedOutEvent += OnSignedOutEvent;
		if (onSignedIn != null) {
			onSignedIn();
		}
	}

	private void OnAuthFailed (string message) 
	{
		Debug.Log("OnAuthFailedMessage: " + message);
		
		UnregisterDelegates();
		shouldSignIn = false;
		if (onLoginFailed != null) {
			onLoginFailed();
		}
	}

	private void OnSignedOutEvent () 
	{
		Debug.Log("OnSignedOutEvent: ");
		GPGManager.userSignedOutEvent -= OnSignedOutEvent;
		if (onSignedOut != null) {
			onSignedOut();
		}
	}

	public void SignIn (bool silently) 
	{
		Debug.Log("Attempt G+ login " + silently);
		GPGManager.authenticationSucceededEvent += OnAuthSucceeded;
		GPGManager.authenticationFailedEvent += OnAuthFailed;
		
		if (!silently) {
			PlayGameServices.authenticate();
		} else {
			PlayGameServices.attemptSilentAuthentication();
		}
	}

	public void SignOut () {
		shouldSignIn = false;
		PlayGameServices.signOut();
	}
}
#endif
