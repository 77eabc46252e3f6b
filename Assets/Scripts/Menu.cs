/*
 * Base behaviour for popup menus. Awake maps the attached hierarchy and binds every button to a
 * method named after it plus "Click" on this component; Show and Hide then drive the popup panel,
 * the name-matched "_IN"/"_OUT" animations and the back-button registration.
 */
using UnityEngine;

public class Menu : MonoBehaviour {

	protected ObjectMapper mapper;

	public Menu () {}
	
	void Awake(){
		mapper = new ObjectMapper ();
		mapper.MapAll (gameObject);
		

		mapper.MapButtonsToScript(this);
	}

	public virtual void Show(){
		foreach(EZScreenPlacement placement in mapper.placements.Values){
			placement.PositionOnScreen();
		}

		mapper.popupPanel.BringIn ();
		// Names are uppercased before matching, so "panel_in" and "Panel_IN" both play on Show.
		if (animation != null) {
			foreach(AnimationState state in animation) {
				if(state.name.ToUpper().Contains("_IN"))
					animation.Play(state.name);
			}

		}
		AndroidButtonsHandler.SetOnBack(OnBack);
		if (audio != null) {
			audio.Play();
		}
	}

	public virtual void Hide(){
		AndroidButtonsHandler.RemoveOnBack (OnBack);
		mapper.popupPanel.Dismiss ();
		if (animation != null) {
			foreach(AnimationState state in animation) {
				if(state.name.ToUpper().Contains("_OUT")){
					animation.Play(state.name);
                }
            }

        }


    }

    protected virtual void OnBack()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("Abstract on Back");
        }
        AndroidButtonsHandler.OnBackIgnore(OnBack);
    }
}
