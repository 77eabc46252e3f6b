/*
 * Builds an achievement from a hashtable: its "Event" table gives the type, optional pack, level
 * and stars, and the top-level GooglePlayId entry gives the id. A pack name that does not resolve,
 * or an unknown type, yields null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementFactory 
{
	private const string ID_KEY = "GooglePlayId";

	public AchievementFactory ()
	{
	
	}

	public Achievement MakeAchievement( Hashtable data )
	{

		Hashtable eventData = data["Event"] as Hashtable;
		Achievement ach = null;

		LevelPack pack = null;
		// Without a "Pack" key, pack stays null and is passed as null to the constructors below.
		if( eventData.ContainsKey("Pack") )
		{
			pack = PackManager.GetInstance().GetPack(eventData["Pack"].ToString());
			// A pack name that does not resolve is logged, and no achievement is built.
			if( pack == null )
			{
				Debug.LogError( "Missing Pack " + eventData["Pack"].ToString() );
				return null;
			}
		}
		// A missing Level or Stars entry defaults to 0.
		int level = eventData.ContainsKey("Level")? (int)UVUtil.ToLong(eventData["Level"]): 0;
		int stars = eventData.ContainsKey("Stars")? (int)UVUtil.ToLong(eventData["Stars"]): 0;

		string id = data[ID_KEY].ToString();

		switch( eventData["Type"].ToString() )
		{
			case "LevelComplete":
				ach = new AchievementLevelComplete( id, pack, level, stars );
				break;

			case "PackComplete":
				ach = new AchievementPackComplete( id, pack );
				break;

			case "PackStars":
				ach = new AchievementPackStars( id, pack, stars );
				break;
		}

		return ach;
	}
}
