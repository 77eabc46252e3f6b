/*
 * Lazily attaches a controller to "Popup_HintsTutorial". Once shown, it hides itself after 2.5
 * seconds through a coroutine that Show starts.
 */
using UnityEngine;
using System.Collections;

public class HintsPrompt : Menu
{
	private static HintsPrompt instance;

	public static HintsPrompt GetInstance()
	{
		if (instance == null)
		{
			instance = MakeInstance();
		}
		
		return instance;
    }

	static HintsPrompt MakeInstance()
	{
		GameObject popup = GameObject.Find("Popup_HintsTutorial");

		if (popup == null)
		{
			Debug.LogError("menu not found!");
			return null;
		}
		
		return popup.AddComponent<HintsPrompt>();
	}

	public override void Show()
	{
		base.Show();

		// Each Show starts its own timer, so two Shows within 2.5 seconds produce two Hide calls.
		StartCoroutine (DoHide ());
	}

	IEnumerator DoHide() {
		yield return new WaitForSeconds (2.5f);

		Hide ();
	}
}
