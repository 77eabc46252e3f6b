// Cross-promotion of the studio's other games: the list from the server, their images and the rewards for installs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The instance is set in Awake, so GetInstance returns null until this component has woken in a
/// scene.
/// </summary>
public class CrossPromote : MonoBehaviour
{
	static CrossPromote instance;

	public ArrayList games;
	public Hashtable gameSettings;
	/// <summary>
	/// Counts only the ShouldShowPopup calls that pass every earlier check, because the increment
	/// sits after the short-circuiting conditions; it is not saved, so it restarts at zero each
	/// run.
	/// </summary>
	int popupChecks;
	/// <summary>
	/// Downloaded textures keyed by URL; failed downloads are not stored, so the next request for
	/// that URL tries again.
	/// </summary>
	Dictionary<string, Texture> images = new Dictionary<string, Texture>();

	public static CrossPromote GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		StartCoroutine(GetList());
	}

	IEnumerator GetList()
	{
		// While offline it waits a frame at a time; a failed request or a reply without both
		// fields is retried after 5 seconds; the loop ends at the first good reply.
		while (true)
		{
			while (Application.internetReachability == NetworkReachability.NotReachable) yield return true;
			WWW www = new WWW(ServerData.GetInstance().crossPromoteURL);
			yield return www;
			Hashtable list = string.IsNullOrEmpty(www.error) ? MiniJSON.jsonDecode(www.text) as Hashtable : null;
			if (list != null && list["games"] is ArrayList && list["gameSettings"] is Hashtable)
			{
				// gameSettings is stored before games, so once ready (games set) gameSettings is
				// also non-null.
				gameSettings = (Hashtable)list["gameSettings"];
				games = (ArrayList)list["games"];
				yield break;
			}
			yield return new WaitForSeconds(5);
		}
	}

	public bool ready
	{
		get { return games != null; }
	}

	public int rewardsLeft
	{
		get
		{
			if (!ready || !gameSettings.ContainsKey("maxRewards")) return 0;
			// The cap minus the rewards already given, floored at zero: maxRewards 3 with 5 given
			// yields 0, not -2.
			return Mathf.Max(0, (int)UVUtil.ToLong(gameSettings["maxRewards"]) - Prefs.GetInt("CrossPromoteRewards", 0));
		}
	}

	public virtual int GetNumberOfRewardsAvailable()
	{
		return rewardsLeft;
	}

	public virtual bool GiveReward()
	{
		return false;
	}

	public bool CanGameBeRewarded(Hashtable game)
	{
		return !Prefs.HasKey("CrossPromoteRewarded_" + game["name"]);
	}

	public bool RewardGame(Hashtable game)
	{
		// GiveReward runs last, so nothing is granted for a game already rewarded or when no
		// rewards are left; the base GiveReward returns false, so no reward is recorded unless an
		// override grants one.
		if (!CanGameBeRewarded(game) || GetNumberOfRewardsAvailable() <= 0 || !GiveReward()) return false;
		Prefs.SetInt("CrossPromoteRewarded_" + game["name"], 1);
		Prefs.SetInt("CrossPromoteRewards", Prefs.GetInt("CrossPromoteRewards", 0) + 1);
		Prefs.Save();
		return true;
	}

	public bool ShouldShowPopup()
	{
		if (!ready || !gameSettings.ContainsKey("popupEvery") || GetNumberOfRewardsAvailable() <= 0) return false;
		bool rewardable = false;
		foreach (Hashtable game in games) rewardable |= CanGameBeRewarded(game);
		int every = (int)UVUtil.ToLong(gameSettings["popupEvery"]);
		// With popupEvery 3, this is true on the 3rd, 6th, 9th qualifying call.
		return rewardable && every > 0 && ++popupChecks % every == 0;
	}

	public void ShowPopup()
	{
		CrossPromoteMenu.GetInstance().Show();
	}

	public void GetImageForGame(Hashtable game, Action<Texture> onLoad)
	{
		StartCoroutine(LoadImage(game["image"].ToString(), onLoad));
	}

	IEnumerator LoadImage(string url, Action<Texture> onLoad)
	{
		if (!images.ContainsKey(url))
		{
			WWW www = new WWW(url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error)) yield break;
			images[url] = www.texture;
		}
		// Runs only after a cached or successful download; on an error onLoad is never called.
		onLoad(images[url]);
	}
}
