// Popup listing the cross-promoted games: install opens a game's page, reward gives the game's reward once.
using System.Collections;
using UnityEngine;

public class CrossPromoteMenu : Menu
{
	static CrossPromoteMenu instance;
	/// <summary>
	/// Each FillList takes a new number; a run that finishes waiting and sees a newer number stops,
	/// so only the latest run fills the list.
	/// </summary>
	int serial;

	public static CrossPromoteMenu GetInstance()
	{
		if (instance == null)
		{
			GameObject go = GameObject.Find("Popup_CrossPromote");
			if (go == null)
			{
				Debug.LogError("menu not found!");
				return null;
			}
			instance = go.AddComponent<CrossPromoteMenu>();
		}
		return instance;
	}

	public override void Show()
	{
		base.Show();
		StartCoroutine(FillList());
	}

	IEnumerator FillList()
	{
		int mySerial = ++serial;
		// The list is cleared before waiting for the data, so an older run that is still waiting
		// leaves nothing behind.
		mapper.scrollList.ClearList(true);
		while (!CrossPromote.GetInstance().ready) yield return true;
		// Once ready, nothing below yields, so the whole list is built in one frame.
		if (mySerial != serial) yield break;
		foreach (Hashtable game in CrossPromote.GetInstance().games)
		{
			IUIListObject listObject = mapper.scrollList.CreateItem((GameObject)Resources.Load("MenuItems/CrossPromoteGameItem"));
			CrossPromoteGameItem item = listObject.gameObject.AddComponent<CrossPromoteGameItem>();
			item.onInstallClick += OnInstall;
			item.onRewardClick += OnReward;
			item.LoadGame(game);
		}
	}

	void OnInstall(Hashtable game)
	{
		Application.OpenURL(game["url"].ToString());
		MetricsManager.GetInstance().NotifyCrossPromoteInstall(game["name"].ToString());
	}

	void OnReward(Hashtable game)
	{
		Application.OpenURL(game["url"].ToString());
		// The store page opens whether or not a reward is granted; only a granted reward records
		// the install and rebuilds the list so the item shows its new state.
		if (CrossPromote.GetInstance().RewardGame(game))
		{
			MetricsManager.GetInstance().NotifyCrossPromoteInstall(game["name"].ToString());
			StartCoroutine(FillList());
		}
	}

	void Button_CloseClick()
	{
		Hide();
	}

	protected override void OnBack()
	{
		Hide();
	}
}
