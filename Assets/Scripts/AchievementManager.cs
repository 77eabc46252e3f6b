using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementManager: MonoBehaviour
{
	/**
	 * Singleton instance of this class.
	 */
	public static AchievementManager instance;

	/**
	 * Resource that contains the data that defines the achievement requirements.
	 */
	private AchievementSettings settings;

	/**
	 * List of achievement
	 */
	private List<Achievement> achievements;


	/**
	 * Unity's Awake method for setup.
	 */
	private void Awake()
	{
		if( instance != null )
		{
			Debug.LogError("Singleton Violation AchievementManager");
		}
		// A second instance replaces the first after the error.
		instance = this;
	}

	/**
	 * Unity's Start method for setup.
	 */
	private IEnumerator Start()
	{
		if( this.settings == null )
		{
			this.settings = gameObject.AddComponent<AchievementSettings>();
		}

		// Achievements are built from pack lookups, so building waits until PackManager is ready.
		while( !PackManager.IsReady() )
		{
			yield return true;
		}

		this.achievements = settings.GetAchievements();
		if( ServerData.debugLog )
		{
			Debug.Log( this.achievements.Count + " achievements added" );
		}


		// This is subscribed only after the list is filled, so SyncAchievements never runs on a
		// null list.
		PlayGameServicesManager.instance.onSignedIn += SyncAchievements;

		this.RegisterListeners();
	}

	/*
	 * Registers to the achievements' events
	 */
	private void RegisterListeners()
	{
		foreach( Achievement ach in this.achievements )
		{
			ach.onCompleted += OnAchievementComplete;
		}
	}

	/**
	 * Unlocks a completed achievement on google play, showing its notification.
	 */
	private void OnAchievementComplete( Achievement achievement )
	{
		Debug.Log( "Achievement Complete ! " + achievement.id );
		Prime31.PlayGameServices.unlockAchievement( achievement.id, true );
	}

	/*
	 * Opens the google play achievements UI.
	 */
	public void ShowAchievements()
	{
		if( !Prime31.PlayGameServices.isSignedIn() )
		{
			PlayGameServicesManager.instance.onSignedIn += ShowAchievementsIfLoggedIn;
			// Success and failure share one handler, which removes both subscriptions, so each
			// attempt opens the screen once whatever the outcome.
			PlayGameServicesManager.instance.onLoginFailed += ShowAchievementsIfLoggedIn;
			PlayGameServicesManager.instance.SignIn( false );
		}
		else
		{
			Prime31.PlayGameServices.showAchievements();
		}
	}

	/*
	 * Opens the google play achievements after a sign-in attempt.
	 */
	private void ShowAchievementsIfLoggedIn()
	{
		PlayGameServicesManager.instance.onSignedIn -= ShowAchievementsIfLoggedIn;
		PlayGameServicesManager.instance.onLoginFailed -= ShowAchievementsIfLoggedIn;
		Prime31.PlayGameServices.showAchievements();
	}

	/*
	 * Synchronizes the user's achievement progress with google play.
	 */
	private void SyncAchievements()
	{
		foreach( Achievement ach in this.achievements )
		{
			if( ach.Completed() )
			{
				// false suppresses the notification, since this re-sends achievements already
				// earned.
				Prime31.PlayGameServices.unlockAchievement( ach.id, false );
			}
		}
	}
}
