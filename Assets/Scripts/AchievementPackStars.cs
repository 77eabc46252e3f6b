/*
 * Completes when the pack's total star count reaches the goal in stars, checked again after each
 * level of that pack is completed; the listener is dropped once it succeeds.
 */
using UnityEngine;

public class AchievementPackStars : Achievement
{
	public LevelPack pack;
	public int stars;

	public AchievementPackStars(string id, LevelPack pack, int stars) : base(id)
	{
		this.pack = pack;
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
			if(ServerData.debugLog)
				Debug.Log("Pack stars : " + pack.GetNumberOfStars() + " goal " + stars);
			// The goal is inclusive: with stars 30, a pack total of exactly 30 completes.
			completed = pack.GetNumberOfStars() >= stars;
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

	/// <summary>
	/// The event's own stars argument is unused; the count always comes from the pack.
	/// </summary>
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
