/*
 * Holds a pack decoded from a JSON array of level tables: board size and counts come from the
 * first entry, and optional metadata adds a name, text, a locked flag and a product id. Progress —
 * stars per level, unlocked levels, highest completed level and pack unlock — lives in Prefs under
 * keys prefixed by id, so packs with the same id share it. The id "Random" skips unlock writes and
 * never reports a level as locked.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Holds information from a levelpack based in game json
/// </summary>
public class LevelPack {

	public System.Action<LevelPack, int, int> onLevelComplete;

	/// <summary>
	/// The TextAsset constructors replace this with the asset name; the other constructors keep
	/// "Random".
	/// </summary>
	public string id = "Random";
	public string packId;
	public int width = 3;
	public int height = 3;
	public int numberOfColors = 3;
	public int numberOfBlocksMax = 4;
	public int numberOfBlocksMin = 2;
	public int numberOfPawns = 3;
	public int numberOfLevels;
	public string name = "Regular Pack";
	public string bottomText = string.Empty;
	private bool locked;

	public string bundleIdentifier;

	public int trialLevels = 10;

	public int order;
	
	/// <summary>
	/// packAL stays null here, so GetLevel returns null and Game falls back to a random board.
	/// </summary>
	public LevelPack(int id, int width, int height, int numberOfPawns, int numberOfColors, int numberOfBlocksMin, int numberOfBlocksMax, int numberOfLevels)
	{
		this.width = width;
		this.height = height;
		this.numberOfPawns = numberOfPawns;
		this.numberOfColors = numberOfColors;
		this.numberOfBlocksMin = numberOfBlocksMin;
		this.numberOfBlocksMax = numberOfBlocksMax;
		this.numberOfLevels = numberOfLevels;
	}

	public LevelPack(string json)
	{
		LoadJson(json);
	}

	public LevelPack(int order, TextAsset jsonTA)
	{
		this.order = order;
		LoadJson(jsonTA);
	}

	public LevelPack(int order, TextAsset jsonTA, TextAsset meta)
	{
		packId = meta.name.Replace(".meta", string.Empty);

		this.order = order;
		LoadJson(jsonTA);
		
		Hashtable packMeta = (Hashtable)meta.ToString().jsonDecode();
		name = packMeta["name"].ToString();
		bottomText = packMeta["bottomText"].ToString();
		// The meta data must hold a boolean "locked" entry, or this cast throws.
		locked = (bool)packMeta["locked"];

		if (packMeta.ContainsKey("androidProductId"))
		{
			bundleIdentifier = packMeta["androidProductId"].ToString();
		}
		
		// A locked flag is checked again against Prefs, so a pack unlocked earlier loads as
		// unlocked.
		if (locked)
		{
			locked = IsLocked();
		}
	}

	private ArrayList packAL;
	private void LoadJson(string json)
	{
		// The first element supplies the size fields for the whole pack, and the level count is
		// the array length.
		packAL = (ArrayList)json.jsonDecode();
		Hashtable h = (Hashtable)packAL[0];
		width = (int)h["width"].ToLong();
		height = (int)h["height"].ToLong();
		numberOfPawns = (int)h["numberOfPawns"].ToLong();
		numberOfColors = (int)h["numberOfColors"].ToLong();
		numberOfLevels = packAL.Count;
	}

	private void LoadJson(TextAsset jsonTA)
	{
		LoadJson(jsonTA.ToString());
		id = jsonTA.name;
	}

	public Hashtable GetLevel(int level)
	{
		if (packAL == null)
		{
			return null;
		}
		// Levels are 1-based: level 1 reads packAL[0].
		return (Hashtable)packAL[level-1];
	}

	public void Unlock()
	{
		if (id == "Random")
		{
			return;
		}
		Prefs.SetInt(id + "Unlocked", 1);
		locked = false;
	}

	/// <summary>
	/// Determines whether this instance is locked.
	/// </summary>
	public bool IsLocked()
	{
		if (!locked)
		{
			return false;
		}

		if (Prefs.HasKey(id + "Unlocked"))
		{
			return false;
		}

		return true;
	}
	
	public void UnlockLevel(int level)
	{
		if (id == "Random")
		{
			return;
		}
		Prefs.SetInt(id + ":" + level + "Unlocked", 1);
	}

	public int GetStarsForLevel(int level)
	{
		return Prefs.GetInt(id + ":" + level + "Stars", 0);
	}

	public void SetStarsForLevel(int level, int stars)
	{
		string key = id + ":" + level + "Stars";

		// Keeps the best-ever result: stored 3 and new 1 stays 3.
		Prefs.SetInt(key, Mathf.Max(stars, GetStarsForLevel(level)));

		// Stores the highest level number completed, not a count: finishing only level 5 stores 5.
		Prefs.SetInt(id + "CompletedLevels", Mathf.Max(GetCompletedLevels(), level));

		// Metrics
		if (onLevelComplete != null)
		{
			onLevelComplete(this, level, stars);
		}
	}

	public int GetCompletedLevels()
	{
		return Prefs.GetInt(id + "CompletedLevels", 0);
	}

	public bool IsLevelLocked(int level)
	{
		if (id == "Random")
		{
			return false;
		}
		if (level == 1)
		{
			return false;
		}

		if (Prefs.HasKey(id + ":" + level + "Unlocked"))
		{
			return false;
		}

		return true;
	}
	

	/// <summary>
	/// Returns -1 when there is no sale list or the product is not in it.
	/// </summary>
	public float GetPrice()
	{
		if(ServerData.instance.GetLevelPacksForSale() == null)
		{
			return -1f;
		}

		if(bundleIdentifier != null && ServerData.instance.GetLevelPacksForSale().ContainsKey(bundleIdentifier))
		{
			return ServerData.instance.GetLevelPacksForSale()[bundleIdentifier].getFloatPrice();
		}

		return -1f;
	}

	public bool IsCompleted()
	{
		// True when the highest completed level equals numberOfLevels.
		return GetCompletedLevels() == numberOfLevels;
	}

	public int GetNumberOfStars()
	{
		int stars = 0;
		// Sums the stars of levels 1 through the highest completed one.
		for (int i = 1; i <= GetCompletedLevels(); i++)
		{
			stars += GetStarsForLevel(i);
		}
		return stars;
	}

	public int MaxNumberOfStars()
	{
		return numberOfLevels * 3;
	}
}
