/*
 * Lazily located singleton popup listing every supported language. Show clears the scroll list,
 * then instantiates a Button_Language prefab per language from LocalizerDB.supportedLanguages.
 * Each prefab gets a LanguageSelectItem whose onSelect goes to OnSelect. Selecting hides the
 * popup, then reports the language through onSelectedLanguage.
 */
using UnityEngine;

public class LanguageSelectAllPopup : Menu
{
    public System.Action<SystemLanguage> onSelectedLanguage;

    private static LanguageSelectAllPopup instance;

    public static LanguageSelectAllPopup GetInstance()
    {
        if (instance == null)
        {
            // If the scene object is missing, instance stays null, so later calls search again.
            instance = MakeInstance();
        }

        return instance;
    }

	public void Show(SystemLanguage optionalLanguage)
	{
		if(ServerData.debugLog)
			Debug.Log("Show Language Select".Colored(Colors.aqua));

		// The list is cleared before filling, so every Show rebuilds it from scratch.
		mapper.scrollList.ClearList(true);

		foreach(SystemLanguage language in LocalizerDB.supportedLanguages)
		{
            GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("MenuItems/Button_Language"));
			LanguageSelectItem lsi = go.AddComponent<LanguageSelectItem>();
			lsi.language = language;
			lsi.onSelect += OnSelect;

			mapper.scrollList.AddItem(go);
		}


        base.Show();
	}

	public override void Hide ()
	{
		base.Hide ();
	}

	void OnSelect(SystemLanguage language)
	{
		// The popup hides before the listener is notified.
		Hide();

		if(onSelectedLanguage!=null)
			onSelectedLanguage(language);	
	}
	
	static LanguageSelectAllPopup MakeInstance()
    {
        // The popup is found by its scene name, and the component is added at runtime.
        GameObject go = GameObject.Find("Popup_AllLanguageSelect");
		
		if(go==null)
		{
			Debug.LogError("menu not found!");
			return null;
		}

		LanguageSelectAllPopup menu = go.AddComponent<LanguageSelectAllPopup>();


        return menu;
    }
}
