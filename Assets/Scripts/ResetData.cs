/*
 * Asks the player to confirm a full reset and, if the localized "Yes" button is pressed, deletes
 * every Prefs key.
 */
using UnityEngine;

public class ResetData
{
	public ResetData ()
	{
	}

	public void DeleteAll ()
	{
		AlertPopup.GetInstance ().onButton += OnButton;
		AlertPopup.GetInstance ().Show (LocalizerDB.GetInstance ().GetText ("ResetGameData"), LocalizerDB.GetInstance ().GetText ("AreYouSureReset"), new string[]{LocalizerDB.GetInstance ().GetText ("Yes"), LocalizerDB.GetInstance ().GetText ("No")});
	}
	
	void  OnButton (string button)
	{
		if (button == LocalizerDB.GetInstance().GetText("Yes")) {
			Prefs.DeleteAll();
		}
	}
}
