/*
 * Indexes a GameObject hierarchy by object name for UI lookup. MapAll recreates the dictionaries
 * and reads the root's list and panel components. DoMapping then walks the tree depth-first,
 * recording each object and each known UI component under its object's name. Options set before
 * mapping change the walk: blocking stops at nested panels, and flat maps only the root.
 * MapButtonsToScript works on the buttons already collected, so it must run after mapping.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectMapper {
	
	public Dictionary<string, Label> texts;
	public Dictionary<string, TextMesh> textItems;
	public Dictionary<string, SpriteText> spriteTexts;
	public Dictionary<string, UIButton> buttons;
	public Dictionary<string, UISlider> sliders;
	public Dictionary<string, PackedSprite> sprites;
	public Dictionary<string, EZScreenPlacement> placements;
	public Dictionary<string, UITextField> textFields;
	public Dictionary<string, UIStateToggleBtn> toggleButtons;
	public Dictionary<string, GameObject> gameObjects;

	public UIPanel panel;
	public UIBistateInteractivePanel popupPanel;
	public UIScrollList scrollList;
	public UIProgressBar progressBar;

    public IUIListObject listObject;
	/// <summary>
	/// When true, a nested object (not the root) carrying a UIPanel or UIBistateInteractivePanel is
	/// recorded in gameObjects, but neither its components nor its children are mapped.
	/// </summary>
	private bool blockingPanels;
	/// <summary>
	/// When true, only the root's components are mapped and children are never visited.
	/// </summary>
	private bool flat;
	/// <summary>
	/// Root of the current mapping; DoMapping compares against it so the blocking rule never skips
	/// the root itself.
	/// </summary>
	private GameObject origin;
	
	public ObjectMapper () {
	}

	public ObjectMapper (GameObject gameObject) {
		MapAll (gameObject);
	}

	public ObjectMapper (GameObject gameObject, bool blocking) {
		blockingPanels = blocking;
		MapAll (gameObject);
	}

	public ObjectMapper (GameObject gameObject, bool blocking, bool flat) {
		this.blockingPanels = blocking;
		this.flat = flat;
		MapAll (gameObject);
	}

	
	/// <summary>
	/// Sets blocking on for this call and for any later MapAll on the same instance, since nothing
	/// resets it.
	/// </summary>
	public virtual void BlockingMapAll(GameObject gameObject){
		this.blockingPanels = true;
		MapAll (gameObject);
	}
	
	public virtual void MapAll(GameObject gameObject){
		this.origin = gameObject;
        // A UIListItemContainer takes priority; UIListItem is tried only when the container is
        // absent.
        listObject = gameObject.GetComponent<UIListItemContainer>();
        if (listObject == null)
        {
            listObject = gameObject.GetComponent<UIListItem>();
        }
		popupPanel = gameObject.GetComponent<UIBistateInteractivePanel>();
		panel = gameObject.GetComponent<UIPanel>();
		texts = new Dictionary<string, Label>();
		textItems = new Dictionary<string, TextMesh>();
		spriteTexts = new Dictionary<string, SpriteText>();
        buttons = new Dictionary<string, UIButton>();
		sliders = new Dictionary<string, UISlider>();
		sprites = new Dictionary<string, PackedSprite>();
		placements = new Dictionary<string, EZScreenPlacement>();
		textFields = new Dictionary<string, UITextField>();
		toggleButtons = new Dictionary<string, UIStateToggleBtn>();
		gameObjects = new Dictionary<string, GameObject>();
		DoMapping (gameObject);
	}
	
	private void DoMapping(GameObject gameObject){
		// Recorded before the blocking check, so a skipped nested panel can still be found by name
		// in gameObjects.
		this.gameObjects[gameObject.name] = gameObject;
		if(this.blockingPanels && gameObject != origin){
			if(gameObject.GetComponent<UIBistateInteractivePanel>() != null || gameObject.GetComponent<UIPanel>() != null){
				return;
			}
		}
		UIButton button = gameObject.GetComponent<UIButton>();
		Label text = gameObject.GetComponent<Label>();
		TextMesh textItem = gameObject.GetComponent<TextMesh>();
		SpriteText spriteText = gameObject.GetComponent<SpriteText>();
        
		UISlider slider = gameObject.GetComponent<UISlider>();
		PackedSprite packedSprite = gameObject.GetComponent<PackedSprite>();
		UIScrollList sList = gameObject.GetComponent<UIScrollList>();
		UIProgressBar pBar = gameObject.GetComponent<UIProgressBar>();
		EZScreenPlacement screenPlacement = gameObject.GetComponent<EZScreenPlacement>();
		UITextField uiTextField = gameObject.GetComponent<UITextField>();
		UIStateToggleBtn uiToggleButton = gameObject.GetComponent<UIStateToggleBtn>();

		// Only one scroll list and one progress bar are kept, and the last one found in visit
		// order wins.
		if(sList != null){
			scrollList = sList;
		}
		if(pBar != null){
			progressBar = pBar;
		}
		// Keys are object names, so a later object with the same name overwrites an earlier one;
		// for example, two objects named Button leave only the second in buttons.
		if(button != null){
            buttons[button.gameObject.name] = button;
		}
		
		if(text != null){
			texts[text.gameObject.name] = text;
		}
		
		if(textItem != null){
			textItems[textItem.gameObject.name] = textItem;
		}
		
		if(spriteText != null){
			spriteTexts[spriteText.gameObject.name] = spriteText;
		}

		if(slider != null) {
			sliders [slider.gameObject.name] = slider;
		}

		if(packedSprite != null){
			sprites[packedSprite.gameObject.name] = packedSprite;
		}

		if(screenPlacement != null){
			placements[screenPlacement.gameObject.name] = screenPlacement;
		}

		if(uiTextField != null){
			textFields[uiTextField.gameObject.name] = uiTextField;
		}

		if(uiToggleButton != null){
			toggleButtons[uiToggleButton.gameObject.name] = uiToggleButton;
		}

		if(flat){
			return;
		}

		// Children are visited in transform order, each subtree in full before the next sibling.
		foreach(Transform g in gameObject.transform) {
			DoMapping(g.gameObject);
		}

	}

	/// <summary>
	/// Points each mapped button at script and at a method named after the button's object plus
	/// Click; for example, an object Button_OK calls Button_OKClick.
	/// </summary>
	public void MapButtonsToScript (MonoBehaviour script) {
        foreach (UIButton button in this.buttons.Values)
        {
			button.scriptWithMethodToInvoke = script;
			button.methodToInvoke = button.gameObject.name + "Click";
		}
		
	}
}
