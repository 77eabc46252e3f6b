// UVBinding: opens the studio's pages outside the game.
using UnityEngine;
using System.Collections;

public static class UVBinding
{
	const string FB_PAGE_URL = "https://www.facebook.com/gamestudio.example";

	public static void openDorberiaFBPage()
	{
		Hashtable fb = LocalSettings.GetSettings()["Facebook"] as Hashtable;
		Application.OpenURL(fb != null && fb["PageURL"] != null ? fb["PageURL"].ToString() : FB_PAGE_URL);
	}
}
