// AlertPopup: a titled message with up to three buttons; a button hides it and hands its text to onButton.
using UnityEngine;
using System;

public class AlertPopup : Menu
{
	public const int MAX_BUTTONS = 3;
	public Action<string> onButton;

	private static AlertPopup instance;
	private string[] buttonTexts = new string[0];

	public static AlertPopup GetInstance()
	{
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static AlertPopup MakeInstance()
	{
		GameObject popup = GameObject.Find("Popup_Alert");
		if (popup == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return popup.AddComponent<AlertPopup>();
	}

	public void Show(string title, string body, string[] buttons)
	{
		buttonTexts = buttons;
		mapper.texts["Text_Title"].Text = title;
		mapper.texts["Text_Body"].Text = body;
		for (int i = 0; i < MAX_BUTTONS; i++) {
			mapper.buttons["Button_" + i].gameObject.SetActive(i < buttons.Length);
			mapper.texts["Text_Button_" + i].Text = i < buttons.Length ? buttons[i] : string.Empty;
		}
		base.Show();
	}

	// Listeners are one-shot: each Show asks one question, so they are dropped once a button answers it.
	void Press(int index)
	{
		if (index >= buttonTexts.Length) return;
		Action<string> listeners = onButton;
		onButton = null;
		Hide();
		if (listeners != null) listeners(buttonTexts[index]);
	}

	void Button_0Click() { Press(0); }
	void Button_1Click() { Press(1); }
	void Button_2Click() { Press(2); }

	protected override void OnBack()
	{
		Press(buttonTexts.Length - 1);
	}
}
