// Facebook sign-in: logs in and out, and fills User.me from the signed-in Facebook user.
using System;
using System.Collections;
using UnityEngine;

public class LoginManager
{
	static LoginManager instance;

	public Action onLogin;
	public Action onLoginFailed;
	public static Action onReceivedUserData;

	public static LoginManager GetInstance()
	{
		if (instance == null)
		{
			instance = new LoginManager();
			// FB.Init runs once, on the first GetInstance; a session that is already logged in
			// loads user data without calling Login.
			FB.Init(() => { if (FB.IsLoggedIn) instance.GetUserData(); });
		}
		return instance;
	}

	public bool IsLoggedIn()
	{
		return FB.IsLoggedIn;
	}

	public void Login()
	{
		FB.Login("email,publish_actions", result => {
			if (FB.IsLoggedIn)
			{
				// onLogin fires before the user data request, so User.me may still hold old values
				// inside onLogin.
				if (onLogin != null) onLogin();
				GetUserData();
			}
			else if (onLoginFailed != null)
			{
				onLoginFailed();
			}
		});
	}

	public void Logout()
	{
		FB.Logout();
		// Clears only the names; gender, birthday and source keep their last values.
		User.me.firstName = User.me.lastName = string.Empty;
	}

	void GetUserData()
	{
		FB.API("/me?fields=first_name,last_name,gender,birthday", HttpMethod.GET, result => {
			Hashtable me = string.IsNullOrEmpty(result.Error) ? MiniJSON.jsonDecode(result.Text) as Hashtable : null;
			// On an error or a reply that is not a JSON object, User.me is left as it was and
			// onReceivedUserData is not raised.
			if (me == null) return;
			User.me.firstName = Field(me, "first_name");
			User.me.lastName = Field(me, "last_name");
			User.me.gender = Field(me, "gender");
			User.me.birthday = Field(me, "birthday");
			User.me.source = "Facebook";
			if (onReceivedUserData != null) onReceivedUserData();
		});
	}

	static string Field(Hashtable ht, string key)
	{
		return ht.ContainsKey(key) ? ht[key].ToString() : string.Empty;
	}
}
