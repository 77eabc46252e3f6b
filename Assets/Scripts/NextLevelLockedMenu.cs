/*
 * Lazy singleton popup: GetInstance adds this component to the scene object
 * "Popup_NextLevelIsLocked" on first use, and returns null if that object is absent. While it is
 * shown, InGameScreen.onBack, the back button and a button named Button_OK all hide it.
 */
using UnityEngine;

public class NextLevelLockedMenu : Menu {

	private static NextLevelLockedMenu instance;

	public NextLevelLockedMenu () {}

	public static NextLevelLockedMenu GetInstance(){
		if ( instance == null ) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static NextLevelLockedMenu MakeInstance(){
		GameObject gObject = GameObject.Find("Popup_NextLevelIsLocked");

		if(gObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}

		return gObject.AddComponent<NextLevelLockedMenu>();
	}

    public override void Show()
    {
        InGameScreen.onBack += Hide;
        base.Show();
    }
    public override void Hide()
    {
        InGameScreen.onBack -= Hide;
        base.Hide();
    }
	
	void Button_OKClick () {
		Hide ();
	}

    protected override void OnBack()
    {
        Button_OKClick();
    }
}
