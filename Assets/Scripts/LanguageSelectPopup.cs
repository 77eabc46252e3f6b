/*
 * Singleton two-choice popup. Show stores the offered language, labels Button_2 with its localized
 * name and fills the auto-translate notice. Button_1 and the close button both report English;
 * Button_2 reports the stored language. Every handler hides the popup before notifying
 * onSelectedLanguage.
 */
using UnityEngine;

public class LanguageSelectPopup : Menu
{
    public System.Action<SystemLanguage> onSelectedLanguage;

    private static LanguageSelectPopup instance;
	SystemLanguage optionalLanguage;

    public static LanguageSelectPopup GetInstance()
    {
        if (instance == null)
        {
            instance = MakeInstance();
        }

        return instance;
    }

	public void Show(SystemLanguage optionalLanguage)
	{
		if(ServerData.debugLog)
			Debug.Log("Show Language Select".Colored(Colors.cyan));

		// Stored for Button_2Click, which reports this value later.
		this.optionalLanguage = optionalLanguage;
		mapper.texts["Button_2_Text"].Text = LocalizerDB.GetLocalizedLanguageName(optionalLanguage);

		mapper.texts["AutoTranslateText"].Text = LocalizerDB.GetAutomaticTranslationString(optionalLanguage);


        base.Show();
	}

	public override void Hide ()
	{
		base.Hide ();
	}

	void Button_1Click()
	{
		Hide();

		if(onSelectedLanguage!=null)
			onSelectedLanguage(SystemLanguage.English);	
	}

	void Button_2Click()
	{
		Hide();
		
		if(onSelectedLanguage!=null)
			onSelectedLanguage(optionalLanguage);	
	}

	void Button_CloseClick()
	{
		// Closing counts as choosing English, not as cancelling.
		Hide();
		
		if(onSelectedLanguage!=null)
			onSelectedLanguage(SystemLanguage.English);	
	}



	/// <summary>
	/// Returns null with an error log when Popup_LanguageSelect is absent; GetInstance then retries
	/// on its next call.
	/// </summary>
	static LanguageSelectPopup MakeInstance()
    {
        GameObject go = GameObject.Find("Popup_LanguageSelect");
		
		if(go==null)
		{
			Debug.LogError("menu not found!");
			return null;
		}

		LanguageSelectPopup menu = go.AddComponent<LanguageSelectPopup>();


        return menu;
    }
}
