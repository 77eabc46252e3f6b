/*
 * Holds the translation tables: one JSON asset per language under Resources/Localizations, decoded
 * by MiniJSON into a Hashtable. Each key in that table maps to an entry with a "text" field and
 * optionally a "sourceText" field. Setting language loads that language's table, and GetText reads
 * from it. The static arrays give culture codes and display names by language. Other methods
 * export the English table as Android strings.xml and Apple .strings files, write tables back to
 * disk, or hand a table to TranslatorGoogle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System;

[ExecuteInEditMode]
public class LocalizerDB
{
	public static readonly string PATH = "path";
	public static readonly string TEXT = "text";
	public static readonly string TO_TRANSLATE = "ToTranslate:";
	public static readonly string SOURCE_TEXT = "sourceText";

	/// <summary>
	/// These four arrays are parallel: index i in each one belongs to supportedLanguages[i], so
	/// they must be edited together. For example, Japanese at index 4 maps to culture "ja".
	/// </summary>
	public static SystemLanguage[] supportedLanguages = new SystemLanguage[]{SystemLanguage.English, SystemLanguage.Russian, SystemLanguage.German, SystemLanguage.French, SystemLanguage.Japanese, SystemLanguage.Korean, SystemLanguage.Portuguese, SystemLanguage.Italian, SystemLanguage.Spanish, SystemLanguage.Turkish};
	static string[] localizedLanguageName = new string[]{"english", "русский", "deutsch", "français", "日本の", "한국의", "português", "italiano", "español", "Türk"};
	static string[] automaticTranslationStrings = new string[]{"automatic translation", "автоматический перевод", "automatische Übersetzung", "traduction automatique", "自動翻訳", "자동 번역", "tradução automática", "traduzione automatica", "traducción automática", "otomatik çeviri"};
	public static string[] culture = new string[]{"en", "ru", "de", "fr", "ja", "ko", "pt", "it", "es", "tr"};

	private static LocalizerDB instance;
	private Hashtable selectedLanguage;
	private SystemLanguage _language;

	public static LocalizerDB GetInstance()
	{
		if (instance == null) {
			instance = new LocalizerDB ();
		}
		return instance;
	}

	public SystemLanguage language
	{
		get
		{
			return _language;
		}
		// Loads and decodes the language's file immediately, so later GetText calls read only that
		// table.
		set {
			_language = value;
			selectedLanguage = GetHashtable(language);
		}
	}

	public string GetPathForLanguage (SystemLanguage language)
	{
		return "Localizations/" + language;
	}

	public void SaveHashtable(SystemLanguage language, Hashtable ht) {
		string file = Application.dataPath + "/Resources/" + GetPathForLanguage(language);
		// Keeps the extension of an existing .json file and otherwise writes .txt, for example
		// Resources/Localizations/French.txt. Resources.Load finds either one because it takes the
		// path without an extension.
		file += File.Exists(file + ".json") ? ".json" : ".txt";
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, MiniJSON.jsonEncode(ht));
	}

	TextAsset GetLanguageFile (SystemLanguage language) {
		TextAsset textAsset = (TextAsset)Resources.Load(GetPathForLanguage(language));
		// Resources.Load gives null for a missing asset. The message is logged and null is passed
		// back to the caller.
		if (textAsset == null) {
			Debug.Log("Missing language file for " + language + " Creating a new one");

		}

		return textAsset;
	}

	Hashtable GetHashtable(SystemLanguage language)
	{
		string json = GetLanguageFile(language).text;

		return (Hashtable)MiniJSON.jsonDecode(json);
	}
	
	Dictionary<SystemLanguage,Hashtable> GetDictionaryHT() {
		Dictionary<SystemLanguage,Hashtable> hashtables = new Dictionary<SystemLanguage,Hashtable>();
		foreach(SystemLanguage language in supportedLanguages) {
			hashtables[language] = GetHashtable(language);
		}
		return hashtables;
	}

	public int DBKey (string key)
	{
		return key.GetHashCode();
	}

	public void SaveLocalizers(Localizer[] localizers)
	{
	}

	/// <summary>
	/// Loads the target language's current table and passes it to the translator with English as
	/// the source. replaceAll is set on the translator before the call.
	/// </summary>
	public void TranslateLanguage(SystemLanguage language, bool replaceAll) {
		ITranslator tr = TranslatorGoogle.GetInstance();
		tr.replaceAll = replaceAll;
		tr.TranslateHT(GetHashtable(language), SystemLanguage.English, language);
	}

	/// <summary>
	/// A language not in supportedLanguages falls back to index 0, English; for example, Chinese
	/// yields "en". The two lookups below follow the same rule.
	/// </summary>
	public static string GetCulture(SystemLanguage language) {
		for(int i = 0; i < supportedLanguages.Length; i++) {
			if(supportedLanguages[i] == language) {
				return culture[i];
			}
		}

		return culture[0];
	}

	public static string GetLocalizedLanguageName(SystemLanguage language)
	{
		for(int i = 0; i < supportedLanguages.Length; i++) {
			if(supportedLanguages[i] == language) {
				return localizedLanguageName[i];
			}
		}

		return localizedLanguageName[0];
	}

	public static string GetAutomaticTranslationString(SystemLanguage language)
	{
		for(int i = 0; i < supportedLanguages.Length; i++) {
			if(supportedLanguages[i] == language) {
				return automaticTranslationStrings[i];
			}
		}
		
		return automaticTranslationStrings[0];
	}

	public string GetText(string hash)
	{
		// Only the table is replaced here; the language property keeps whatever value it had.
		if(selectedLanguage == null) {
			selectedLanguage = GetHashtable(SystemLanguage.English);
			Debug.LogWarning("Defaulting to English since no language was set");
		}

		if(selectedLanguage.ContainsKey(hash)) {
			string res = (selectedLanguage[hash] as Hashtable)[TEXT].ToString();
			// Text still carrying the "ToTranslate:" marker counts as untranslated. In that case
			// sourceText is returned if the entry has it, otherwise the text with the marker
			// removed, so "ToTranslate:Play" gives "Play". A missing key returns an empty string,
			// which Localizer and GetTextOrKey treat as having no translation.
			if(!res.Contains(TO_TRANSLATE))
				return res;
			if((selectedLanguage[hash] as Hashtable).ContainsKey(SOURCE_TEXT))
				return (selectedLanguage[hash] as Hashtable)[SOURCE_TEXT].ToString();
			else
				return (selectedLanguage[hash] as Hashtable)[TEXT].ToString().Replace(TO_TRANSLATE, String.Empty);
		} else {
			Debug.LogWarning("Missing Key " + hash);
		}

		return string.Empty;
    }

	public string GetTextOrKey(string hash) {
		string res = GetText(hash);
		if(!string.IsNullOrEmpty(res)) {
			return res;
		}
		return hash;
	}

	public void AppendHashtable(Hashtable hashtable)
	{
	}

	/// <summary>
	/// Writes the English table to Resources/strings.xml as one string element per key. Backslashes
	/// are doubled and apostrophes are backslash-escaped, so don't becomes don\'t. XmlWriter itself
	/// escapes &lt;, &gt; and &amp;.
	/// </summary>
	public void ExportForTranslation()
	{
		Hashtable hashtable = GetHashtable(SystemLanguage.English);

		using (XmlWriter writer = new XmlTextWriter (Application.dataPath + "/Resources/strings.xml", System.Text.Encoding.UTF8)) {
			
			writer.WriteStartDocument();
			
			writer.WriteStartElement("resources");
			
			foreach (string key in hashtable.Keys) {
				
				Hashtable value = (Hashtable)hashtable[key];
				string _text = value["text"].ToString();
				
				writer.WriteStartElement("string");
				writer.WriteAttributeString("name", key);
				writer.WriteString(_text.Replace("\\", "\\\\").Replace("'", "\\'"));
				writer.WriteEndElement();
				
			}
			
			writer.WriteEndElement();
			
			writer.WriteEndDocument();
		}
	}

	public void ExportForAppleStrings()
	{
		Hashtable hashtable = GetHashtable(SystemLanguage.English);

		string fileName = Application.dataPath + "/Resources/text.strings";

		string content = string.Empty;

		// Each entry becomes a line such as "key" = "text";. Backslashes, double quotes and
		// newlines are escaped so every entry stays on one line. Lines appear in Hashtable key
		// order.
		foreach (string key in hashtable.Keys)
		{
			Hashtable value = (Hashtable)hashtable[key];
			string _text = value["text"].ToString().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n");

			content += "\"" + key + "\" = \"" + _text + "\";\n";
		}

		File.WriteAllText(fileName, content);
	}
}
