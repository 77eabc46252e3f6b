/*
 * Main menu screen reached through a lazily found Screen_Main object; its buttons hand off to pack
 * select, settings, store, invites or cross-promotion, and back calls Quitter.Quit.
 */
using P31RestKit;
using UnityEngine;

public class MainMenu : Menu {
	
	private static MainMenu instance;
	
	public static MainMenu GetInstance() {
		if(instance == null) {
			instance = MakeInstance();
		}
		
		return instance;
	}
	
	private static MainMenu MakeInstance() {
		
		string objectName = "Screen_Main";
		GameObject screenObject = GameObject.Find(objectName);
		
		if(screenObject == null) {
			Debug.LogError("menu not found! " + objectName);
			return null;
		}
		
		return screenObject.AddComponent<MainMenu>();
		
	}
	
	void Button_PlayNowClick() {

		// The static showing flag, set in Show and cleared in Hide, makes these handlers ignore
		// clicks that arrive while the menu is hidden.
		if(!showing) {
			return;
		}
		Hide();
		PackSelectMenu.GetInstance().Show();
		
	}
	
	void Button_SettingsClick() {
		if(!showing) {
			return;
		}
		Hide();
		SettingsMenu.GetInstance().Show();
		
	}

	public static bool showing = false;

	public override void Show ()
	{
		showing = true;
		base.Show ();
	}

	public override void Hide ()
	{
		showing = false;
		base.Hide ();
	}
	
	void Button_StoreClick() {
		if(!showing) {
			return;
		}
		// The store opens only once server data is loaded; otherwise the menu stays and a
		// no-internet alert is shown.
		if(ServerData.ready) {
			Hide();
			Store.GetInstance().Show();
		} else {
			if(ServerData.debugLog) {
				Debug.Log("Settings not loaded");
			}
			UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("NoInternetTitle"), LocalizerDB.GetInstance().GetText("NoInternetBody"), LocalizerDB.GetInstance().GetText("OK"));
		}
		
	}

	void Button_InviteFriendsClick() {
		Button_InviteClick();
	}

	void Button_MoreGamesClick() {
		// Without a CrossPromote instance, an external page is opened in the browser instead.
		if(CrossPromote.GetInstance() != null) {
			CrossPromoteMenu.GetInstance().Show();
		} else {
			Application.OpenURL("http://gamestudio.example");
		}
	}

	void Button_InviteClick() {
		
		Debug.Log("Invite Clicked");
		
		InvitesManager.GetInstance().ShowInviteWindow();
	}

	void Sphere_BlueClick() {
		Button_PlayNowClick();
	}

	protected override void OnBack ()
	{
		Quitter.Quit();
	}
}
