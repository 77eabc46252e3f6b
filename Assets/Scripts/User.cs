/*
 * Holds the player's profile and stores level progress in Prefs; Awake makes this the shared
 * instance in me.
 */
using UnityEngine;

public class User : MonoBehaviour
{
	public static User me;
	
	public string firstName = string.Empty;
	public string lastName = string.Empty;
	public string gender;
	public string birthday;
	
	public string source;
	
	public int lastOpenLevel
	{
		get{ return Prefs.GetInt( "LastOpenLevel", 0 ); }
		set{ Prefs.SetInt( "LastOpenLevel", value ); }
	}
	
	public int mostProgressiveLevel
	{
		get{ return Prefs.GetInt( "MostProgressiveLevel", 0 ); }
		set{ Prefs.SetInt( "MostProgressiveLevel", value ); }
	}
	
	void Awake()
	{
		me = this;
	}
	
	public void SetLevel( LevelPack pack, int level )
	{
		// Packs pack and level into one number: order 0, level 7 gives 1007; values stay distinct
		// while level is below 1000.
		lastOpenLevel = (pack.order+1)*1000 + level;
		if( mostProgressiveLevel < lastOpenLevel )
			mostProgressiveLevel = lastOpenLevel;
		if( ServerData.debugLog )
			Debug.Log( "Last Open " + lastOpenLevel + "  Most Porgressive : " + mostProgressiveLevel );
	}
}
