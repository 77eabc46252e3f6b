// Settles the game's language at boot: a saved choice, English, or the player's pick in a language popup.
using System;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
	static readonly string LANGUAGE_KEY = "Language";
	static LocalizationManager instance;

	/// <summary>
	/// Becomes true once a language is set, and stays false while a language popup waits for the
	/// player.
	/// </summary>
	public bool ready;
	SystemLanguage _language = SystemLanguage.English;

	public static LocalizationManager GetInstance()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("LocalizationManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<LocalizationManager>();
		}
		return instance;
	}

	public SystemLanguage language
	{
		get { return _language; }
	}

	public bool canTranslate
	{
		// True only when the device language is supported and is not English.
		get { return IsSupported(Application.systemLanguage) && Application.systemLanguage != SystemLanguage.English; }
	}

	static bool IsSupported(SystemLanguage language)
	{
		return Array.IndexOf(LocalizerDB.supportedLanguages, language) >= 0;
	}

	void Awake()
	{
		// GetInstance's AddComponent runs Awake right away, so instance is already set when
		// AddComponent returns.
		instance = this;
		SystemLanguage saved;
		// A saved choice is used only if it still parses to a SystemLanguage and is still
		// supported; otherwise the device language decides.
		if (Prefs.HasKey(LANGUAGE_KEY) && Enum.TryParse(Prefs.GetString(LANGUAGE_KEY), out saved) && IsSupported(saved))
		{
			SetLanguage(saved, false);
			return;
		}
		SystemLanguage system = Application.systemLanguage;
		if (system == SystemLanguage.English)
		{
			// English from the device is not saved, so each boot checks the device language again.
			SetLanguage(system, false);
		}
		else if (IsSupported(system))
		{
			LanguageSelectPopup.GetInstance().onSelectedLanguage += OnSelected;
			LanguageSelectPopup.GetInstance().Show(system);
		}
		else
		{
			LanguageSelectAllPopup.GetInstance().onSelectedLanguage += OnSelected;
			// For an unsupported device language the popup of all languages opens with English
			// preselected.
			LanguageSelectAllPopup.GetInstance().Show(SystemLanguage.English);
		}
	}

	void OnSelected(SystemLanguage language)
	{
		// Only a choice made in a popup is saved.
		SetLanguage(language, true);
	}

	void SetLanguage(SystemLanguage language, bool save)
	{
		_language = language;
		LocalizerDB.GetInstance().language = language;
		if (save)
		{
			Prefs.SetString(LANGUAGE_KEY, language.ToString());
			Prefs.Save();
		}
		ready = true;
	}

	public void RemoveLanguageSelect()
	{
		// Only removes the saved choice, so the next boot asks again; the current language stays
		// until then.
		Prefs.DeleteKey(LANGUAGE_KEY);
		Prefs.Save();
	}
}
