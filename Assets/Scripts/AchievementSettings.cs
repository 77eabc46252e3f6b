/*
 * Loads the achievement section of the local settings on Awake and turns each entry of its
 * "Achievements" list into an Achievement through AchievementFactory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementSettings : MonoBehaviour
{
	private static readonly string ACHIEVEMENT_MANAGER_KEY = "AchievementsManager";

	private Hashtable localSettings;

	public Hashtable settings
	{
		get
		{
			return localSettings;
		}
	}

	public bool debugLog
	{
		get
		{
			return ServerData.debugLog;
		}
	}


	void Awake()
	{
		Hashtable hashTable = LocalSettings.GetSettings();
		// The section sits under the "AchievementsManager" key; if it is absent, only an error is
		// logged and settings stays null.
		localSettings = (Hashtable)hashTable[ACHIEVEMENT_MANAGER_KEY];

		if(localSettings == null)
		{
			Debug.LogError("No Achievements Data found");
		}
	}

	/// <summary>
	/// Builds new Achievement objects on every call, one per "Achievements" entry that the factory
	/// can build, in list order.
	/// </summary>
	public List<Achievement> GetAchievements()
	{
		AchievementFactory factory = new AchievementFactory();
		List<Achievement> achievements = new List<Achievement>();
		if(settings == null)
			return achievements;

		ArrayList achievementList = settings["Achievements"] as ArrayList;


		// The foreach casts each element to Hashtable; entries the factory can't build come back
		// null and are left out.
		foreach(Hashtable achievementData in achievementList)
		{
			Achievement achievement = factory.MakeAchievement(achievementData);
			if(achievement != null)
				achievements.Add(achievement);
		}

		return achievements;
	}

  
}
