/*
 * Labels one language button with that language's localized name and, on click, hands the language
 * to the onSelect callback when one is set; the button is wired to OnClick by name in Start.
 */
using UnityEngine;
using System;
using P31RestKit;

public class LanguageSelectItem : MonoBehaviour {
	public Action<SystemLanguage> onSelect;
	public SystemLanguage language;
	ObjectMapper mapper;
	// Use this for initialization
	void Start () {
		mapper = new ObjectMapper(gameObject);
		mapper.texts["Button_1_Text"].Text = LocalizerDB.GetLocalizedLanguageName(language);
		Debug.Log(LocalizerDB.GetLocalizedLanguageName(language));
		mapper.buttons["LanguageButton"].methodToInvoke = "OnClick";
		mapper.buttons["LanguageButton"].scriptWithMethodToInvoke = this;
	}

	void OnClick() {
		if(onSelect != null) {
			onSelect(language);
		}
	}
}
