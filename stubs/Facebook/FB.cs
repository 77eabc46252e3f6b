// Stand-in for the Facebook Unity SDK, this set only: FB.Init/IsInitialized/IsLoggedIn/UserId/Login/Logout/API(query, HttpMethod, FacebookDelegate, formData|WWWForm)/AppRequest/Feed, FBResult(Text, Error), HttpMethod, the delegates; login always succeeds for a local player ("/me" answers FB.me as JSON), posts and invites are printed and succeed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

public enum HttpMethod { GET, POST, DELETE }

public class FBResult
{
	public string Text { get; }
	public string Error { get; }
	public FBResult(string text, string error = null) { Text = text; Error = error; }
}

public static class FB
{
	public static readonly Hashtable me = new Hashtable { { "id", "local-player" }, { "name", "Local Player" }, { "first_name", "Local" }, { "last_name", "Player" }, { "gender", "" }, { "birthday", "" } };
	static int posts;

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId => IsLoggedIn ? me["id"].ToString() : "";

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		IsInitialized = true;
		onInitComplete?.Invoke();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		// Logs in at once with no dialog or network, and the callback runs inside this call,
		// whereas the SDK calls back later.
		IsLoggedIn = true;
		Console.WriteLine("[signin] Facebook: " + me["name"]);
		callback?.Invoke(new FBResult(MiniJSON.jsonEncode(new Hashtable { { "is_logged_in", true }, { "user_id", UserId } })));
	}

	public static void Logout()
	{
		IsLoggedIn = false;
		Console.WriteLine("[signin] Facebook: signed out");
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		string message = formData != null && formData.TryGetValue("message", out string m) ? m : "";
		Answer(query, method, message, callback);
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm form)
	{
		string message = Encoding.UTF8.GetString(form.data).Split('&').Where(p => p.StartsWith("message=")).Select(p => Uri.UnescapeDataString(p.Substring(8))).FirstOrDefault() ?? "";
		Answer(query, method, message, callback);
	}

	static void Answer(string query, HttpMethod method, string message, FacebookDelegate callback)
	{
		FBResult result;
		// No Graph API request is made: a GET starting with "/me" gets FB.me, and anything else,
		// even another GET, is printed and answered with a new post id.
		if (!IsLoggedIn) result = new FBResult("", "not logged in");
		else if (method == HttpMethod.GET && query.StartsWith("/me")) result = new FBResult(MiniJSON.jsonEncode(me));
		else
		{
			Console.WriteLine("[post] " + query + (message.Length > 0 ? ": " + message : ""));
			result = new FBResult(MiniJSON.jsonEncode(new Hashtable { { "id", "post-" + ++posts } }));
		}
		callback?.Invoke(result);
	}

	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		// Sends nothing, and the result always names the same single recipient, "friend".
		Console.WriteLine("[post] invite " + title + ": " + message);
		callback?.Invoke(new FBResult(MiniJSON.jsonEncode(new Hashtable { { "request", "request-" + ++posts }, { "to", new ArrayList { "friend" } } })));
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		Console.WriteLine("[post] feed " + linkName + ": " + string.Join(" ", new[] { linkCaption, linkDescription, link, picture }.Where(s => !string.IsNullOrEmpty(s))));
		callback?.Invoke(new FBResult(MiniJSON.jsonEncode(new Hashtable { { "id", "post-" + ++posts } })));
	}
}
