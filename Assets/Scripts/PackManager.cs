/*
 * Builds the game's list of twelve level packs from Resources text assets when the component
 * wakes, then answers lock queries over that list. GetInstance creates a "PackManager" GameObject
 * on first use, and Awake loads the packs. After loading, a one-time migration unlocks packs 1 and
 * 2 for players who already have progress. A coroutine also waits for ServerData to be ready and
 * unlocks the same two packs if the server allows it. The query methods walk levelPacks in index
 * order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PackManager : MonoBehaviour
{
	public List<LevelPack> levelPacks;
	
	/// <summary>
	/// Set only by GetInstance, not by Awake, so a PackManager created any other way leaves IsReady
	/// returning false.
	/// </summary>
	static PackManager instance;
	
	void Awake ()
	{
		LoadPacks ();
	}

	public static PackManager GetInstance ()
	{
		if (instance == null) {
			GameObject packManagerObject = new GameObject ("PackManager");
			instance = packManagerObject.AddComponent<PackManager> ();
		}
		
		return instance;
	}

	public static bool IsReady ()
	{
		return instance != null;
	}

	/// <summary>
	/// Polls once per second; the indices below rely on LoadPacks having filled the list before
	/// starting this coroutine.
	/// </summary>
	IEnumerator CheckLocked() {
	while (!ServerData.ready)
		yield return new WaitForSeconds(1);
	
		if (levelPacks[1].IsLocked() && ServerData.instance.GetPack1Unlock())
			levelPacks[1].Unlock();
		if (levelPacks[2].IsLocked() && ServerData.instance.GetPack2Unlock())
			levelPacks[2].Unlock();
	}

	void  LoadPacks ()
	{
		if(ServerData.debugLog) {
		Debug.Log("Loading packs");
		}


		levelPacks = new List<LevelPack> ();
	// Each pack's list index equals the number passed here, which the hard-coded indices 1 and 2
	// in this class depend on.
	levelPacks.Add( new LevelPack(0, (TextAsset)Resources.Load("LevelPacks/pack0.unity"),(TextAsset)Resources.Load("LevelPacks/pack0.meta")) );
	levelPacks.Add( new LevelPack(1, (TextAsset)Resources.Load("LevelPacks/pack1.unity"),(TextAsset)Resources.Load("LevelPacks/pack1.meta")) );
	levelPacks.Add( new LevelPack(2, (TextAsset)Resources.Load("LevelPacks/pack2.unity"),(TextAsset)Resources.Load("LevelPacks/pack2.meta")) );
	levelPacks.Add( new LevelPack(3, (TextAsset)Resources.Load("LevelPacks/pack3.unity"),(TextAsset)Resources.Load("LevelPacks/pack3.meta")) );
	levelPacks.Add( new LevelPack(4, (TextAsset)Resources.Load("LevelPacks/pack4.unity"),(TextAsset)Resources.Load("LevelPacks/pack4.meta")) );
	levelPacks.Add( new LevelPack(5, (TextAsset)Resources.Load("LevelPacks/pack5.unity"),(TextAsset)Resources.Load("LevelPacks/pack5.meta")) );
	levelPacks.Add( new LevelPack(6, (TextAsset)Resources.Load("LevelPacks/pack6.unity"),(TextAsset)Resources.Load("LevelPacks/pack6.meta")) );
	levelPacks.Add( new LevelPack(7, (TextAsset)Resources.Load("LevelPacks/pack7.unity"),(TextAsset)Resources.Load("LevelPacks/pack7.meta")) );
	levelPacks.Add( new LevelPack(8, (TextAsset)Resources.Load("LevelPacks/pack8.unity"),(TextAsset)Resources.Load("LevelPacks/pack8.meta")) );
	levelPacks.Add( new LevelPack(9, (TextAsset)Resources.Load("LevelPacks/pack9.unity"),(TextAsset)Resources.Load("LevelPacks/pack9.meta")) );
	levelPacks.Add( new LevelPack(10, (TextAsset)Resources.Load("LevelPacks/pack10.unity"),(TextAsset)Resources.Load("LevelPacks/pack10.meta")) );
	levelPacks.Add( new LevelPack(11, (TextAsset)Resources.Load("LevelPacks/pack11.unity"),(TextAsset)Resources.Load("LevelPacks/pack11.meta")) );

		HandleUpdateWithLocks ();
	StartCoroutine( CheckLocked() );
	}

	void HandleUpdateWithLocks ()
	{
		/// make packs 2 and 3 unlocked aso. need this migration for updates that have added locked packs
		if (!Prefs.HasKey ("NewLocks")) {
			if (User.me.mostProgressiveLevel > 0) {
				levelPacks [1].Unlock ();
				levelPacks [2].Unlock ();
				if (ServerData.debugLog) {
					Debug.Log ("Unlocking base 2 packs");
				}
			}
			Prefs.SetInt ("NewLocks", 1);
		}
	}

	public void UnlockAllPacks ()
	{
		foreach (LevelPack pack in levelPacks) {
			pack.Unlock ();
		}
	}

	public int GetNumberOfLockedPacks ()
	{
		int count = 0;
		foreach (LevelPack pack in levelPacks) {
			if (pack.IsLocked ()) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Returns the first locked pack in list order, or null when every pack is unlocked.
	/// </summary>
	public LevelPack GetLockedPack ()
	{
		foreach (LevelPack pack in levelPacks) {
			if (pack.IsLocked ()) {
				return pack;
			}
		}
		return null;
	}

	public LevelPack GetPack (string id)
	{
		foreach (LevelPack pack in levelPacks) {
			if (pack.packId == id) {
				return pack;
			}
		}
		return null;
	}
	
}
