// StateUnsolvablePopup: tells that the board can no longer be solved in time; Restart restarts it.
using UnityEngine;
using System;

public class StateUnsolvablePopup : Menu
{
	public Action onRestart;

	private static StateUnsolvablePopup instance;

	public static StateUnsolvablePopup GetInstance()
	{
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static StateUnsolvablePopup MakeInstance()
	{
		GameObject popup = GameObject.Find("Popup_StateUnsolvable");
		if (popup == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return popup.AddComponent<StateUnsolvablePopup>();
	}

	public void Show(string message)
	{
		mapper.texts["Text_Body"].Text = message;
		InGameScreen.onBack += Dismiss;
		base.Show();
	}

	public override void Hide()
	{
		InGameScreen.onBack -= Dismiss;
		base.Hide();
	}

	void Button_RestartClick()
	{
		Hide();
		if (onRestart != null) onRestart();
	}

	// Closing without a restart drops the listener added for this showing.
	void Dismiss()
	{
		onRestart = null;
		Hide();
	}

	void Button_CloseClick()
	{
		Dismiss();
	}

	protected override void OnBack()
	{
		Dismiss();
	}
}
