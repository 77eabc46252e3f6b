/*
 * Lazy singleton popup, added on first GetInstance to the scene object "Popup_PackEnd", or null
 * when that object is missing. The next-pack and replay buttons forward to static callbacks that
 * callers install through SetOnNext and SetOnReplay. A button pressed before its callback is set
 * does nothing. While shown, InGameScreen.onBack hides it.
 */
using UnityEngine;

public class PackCompletedMenu : Menu {

	private static PackCompletedMenu instance;
	/// <summary>
	/// The callbacks are static, so one set before the instance exists is kept.
	/// </summary>
	private static System.Action onNext;
	private static System.Action onReplay;

	public PackCompletedMenu () {}

	public static PackCompletedMenu GetInstance(){
		if ( instance == null ) {
			instance = MakeInstance();
		}
		return instance;
	}
	
	private static PackCompletedMenu MakeInstance(){
		GameObject gObject = GameObject.Find("Popup_PackEnd");
		
		if(gObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		
		return gObject.AddComponent<PackCompletedMenu>();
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
	
	public static void SetOnNext(System.Action _onNext){
		onNext = _onNext;
	}

	public static void SetOnReplay(System.Action _onReplay){
		onReplay = _onReplay;
	}
	
	void Button_NextPackClick () {
		if (onNext != null) {
			onNext.Invoke();
		}
	}

	void Button_ReplayPackClick () {
		if (onReplay != null) {
			onReplay.Invoke();
		}
	}
}
