/*
 * Marks completion once the pack reports itself completed, checking again after each
 * level-complete event from that pack, then unsubscribing and firing onCompleted.
 */
using UnityEngine;

public class AchievementPackComplete : Achievement
{
	public LevelPack pack;

	public AchievementPackComplete(string id, LevelPack pack) : base(id)
	{
		this.pack = pack;
		if(completed == false)
		{
			RegisterListeners();
		}
	}

	public override bool Completed()
	{
		if(!completed)
		{
			// Once the stored flag is true it is never recomputed, so this pack query is skipped
			// on later calls.
			completed = pack.IsCompleted();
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

	protected virtual void OnLevelComplete (LevelPack pack, int level, int stars)
	{
		if(pack != this.pack)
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
