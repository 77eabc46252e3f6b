/*
 * Runs the most recently registered back handler when Escape is pressed, which is how Unity
 * reports the Android back button. The static list works as a stack that all callers share:
 * SetOnBack pushes a handler, RemoveOnBack strips every copy of one, and OnBackIgnore removes a
 * handler and then fires whichever one is now on top.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AndroidButtonsHandler : MonoBehaviour
{
	static List<Action> onBacks;

	public static AndroidButtonsHandler instance;

	void Awake()
	{
		if (instance != null)
		{
			Debug.LogError("Singleton violation in AndroidButtonsHandler");
		}

		instance = this;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
			OnBack();
	}

	static void OnBack()
	{
		// Only the last-added handler runs. Earlier ones stay queued until they are removed.
		if (onBacks != null && onBacks.Count > 0)
			onBacks[onBacks.Count - 1]();
	}

	public static void SetOnBack(Action onBack)
	{
		if (onBacks == null)
			onBacks = new List<Action> ();

		onBacks.Add (onBack);
	}

	public static void RemoveOnBack(Action action)
	{
		if (onBacks == null)
			return;

		while(onBacks.Contains(action))
			onBacks.Remove(action);
	}

	public static void OnBackIgnore(Action action)
	{
		RemoveOnBack (action);
		OnBack ();
	}
}
