/*
 * Tracks one level of one pack; once that level meets the star goal it stores completion, stops
 * listening to the pack's level-complete event and fires onCompleted, and it only subscribes while
 * not yet completed.
 */
using UnityEngine;

public class AchievementLevelComplete : Achievement
{
	public LevelPack pack;
	public int level;
	public int stars;

	public AchievementLevelComplete(string id, LevelPack pack, int level, int stars) : base(id)
	{
		this.pack = pack;
		this.level = level;
		this.stars = stars;
		if(completed == false)
		{
			RegisterListeners();
		}
	}

	public override bool Completed()
	{
		if(!completed)
		{
			// Needs strictly more stars than the stars field: with stars 2, a level holding 3
			// completes and one holding 2 does not.
			completed = pack.GetStarsForLevel(level) > stars;
		}
		return completed;
	}

	protected virtual void RegisterListeners()
	{
		pack.onLevelComplete += OnLevelComplete;
	}

	protected virtual void UnregisterListeners()
	{
		pack.onLevelComplete -= OnLevelComplete;
	}

	void OnLevelComplete (LevelPack pack, int level, int stars)
	{	
		if(pack != this.pack)
		{
			return;
		}
		if(level != this.level)
		{
			return;
		}
		
		if(Completed())
		{
			UnregisterListeners();
			if(onCompleted != null) onCompleted(this);
		}
	}
}
