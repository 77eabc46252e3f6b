// Tutorializer: the how-to-play popup on the first levels; it hides on the first move.
using UnityEngine;

/// <summary>
/// isShowing guards Hide, so the onMove and InGameScreen.onBack handlers are removed exactly once
/// however many times Hide is called.
/// </summary>
public class Tutorializer : Menu
{
	private static Tutorializer instance;
	private Game game;
	private bool isShowing;

	public static Tutorializer GetInstance()
	{
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static Tutorializer MakeInstance()
	{
		GameObject popup = GameObject.Find("Popup_Tutorial");
		if (popup == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return popup.AddComponent<Tutorializer>();
	}

	/// <summary>
	/// An open popup is hidden first, which unsubscribes it from the previous game before it
	/// subscribes to the new one; without that step one game could keep two handlers.
	/// </summary>
	public void Show(Game game)
	{
		if (isShowing) Hide();
		this.game = game;
		game.onMove += OnMove;
		InGameScreen.onBack += Hide;
		mapper.texts["Text_Body"].Text = LocalizerDB.GetInstance().GetText("TutorialBody");
		isShowing = true;
		base.Show();
	}

	public override void Hide()
	{
		if (!isShowing) return;
		isShowing = false;
		if (game != null) game.onMove -= OnMove;
		InGameScreen.onBack -= Hide;
		base.Hide();
	}

	/// <summary>
	/// Called with the move count, so any move after the first one closes the popup.
	/// </summary>
	void OnMove(int moves)
	{
		if (moves > 0) Hide();
	}
}
