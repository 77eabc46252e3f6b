// LocalSettings: the settings bundled with the game (Resources/LocalSettings), read once.
using UnityEngine;
using System.Collections;

public static class LocalSettings
{
	static Hashtable settings;

	public static Hashtable GetSettings()
	{
		if (settings == null) {
			TextAsset asset = (TextAsset)Resources.Load("LocalSettings");
			if (asset != null) settings = asset.text.jsonDecode() as Hashtable;
			if (settings == null) {
				Debug.LogError("LocalSettings not found");
				settings = new Hashtable();
			}
		}
		return settings;
	}
}
