/*
 * On Start, machine-translates either the chosen toLanguage or, with translateAll set, every
 * supported language except English, which is the source. replaceAll is passed through to
 * LocalizerDB in both cases.
 */
using UnityEngine;

public class TranslateAction : MonoBehaviour
{
	public SystemLanguage toLanguage;
	public bool replaceAll;
	public bool translateAll;

	void Start()
	{
		if (!translateAll)
		{
			LocalizerDB.GetInstance().TranslateLanguage(toLanguage, replaceAll);
		}
		else
		{
			foreach (SystemLanguage language in LocalizerDB.supportedLanguages)
			{
				if (language == SystemLanguage.English)
				{
					continue;
				}
				
				LocalizerDB.GetInstance().TranslateLanguage(language, replaceAll);
			}
		}
	}
}
