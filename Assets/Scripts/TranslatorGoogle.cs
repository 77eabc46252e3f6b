// ITranslator over the translation service: fills a language's entries still marked ToTranslate and saves the file.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Fills language tables through the external translation service and reports results through
/// onComplete.
/// </summary>
public class TranslatorGoogle : ITranslator
{
	static TranslatorGoogle instance;

	public Action<Hashtable> onComplete { get; set; }
	public bool replaceAll { get; set; }

	public static TranslatorGoogle GetInstance()
	{
		if (instance == null) instance = new TranslatorGoogle();
		return instance;
	}

	public void Translate(string sourceText, SystemLanguage fromLanguage, SystemLanguage toLanguage)
	{
		// onComplete receives a table holding the translated text and the source text it came
		// from.
		Service(sourceText, fromLanguage, toLanguage, (text) => {
			if (onComplete != null) onComplete(new Hashtable { { LocalizerDB.TEXT, text }, { LocalizerDB.SOURCE_TEXT, sourceText } });
		});
	}

	/// <summary>
	/// The texts are taken from the fromLanguage file when it has the key. If it doesn't, the
	/// entry's stored source text is used, and failing that the entry's own text with the
	/// TO_TRANSLATE marker removed. Only marked entries are sent unless replaceAll is set. An empty
	/// reply keeps the old entry. onComplete and the save run once, after every request has
	/// answered.
	/// </summary>
	public void TranslateHT(Hashtable ht, SystemLanguage fromLanguage, SystemLanguage toLanguage)
	{
		TextAsset sourceFile = (TextAsset)Resources.Load(LocalizerDB.GetInstance().GetPathForLanguage(fromLanguage));
		Hashtable source = sourceFile == null ? new Hashtable() : (Hashtable)MiniJSON.jsonDecode(sourceFile.text);
		ArrayList keys = new ArrayList(ht.Keys);
		// The counter starts at 1 so that done can't fire before the loop has issued every
		// request; the done() after the loop removes that guard. Example with two requests: 1→2→3
		// as they are issued, 2 and 1 as they answer, 0 on the final call.
		int pending = 1;
		Action done = () => {
			if (--pending > 0) return;
			if (onComplete != null) onComplete(ht);
			LocalizerDB.GetInstance().SaveHashtable(toLanguage, ht);
		};
		foreach (string key in keys)
		{
			Hashtable entry = ht[key] as Hashtable;
			if (entry == null) continue;
			string text = entry[LocalizerDB.TEXT].ToString();
			if (!replaceAll && !text.Contains(LocalizerDB.TO_TRANSLATE)) continue;
			string sourceText = source.ContainsKey(key) ? (source[key] as Hashtable)[LocalizerDB.TEXT].ToString()
				: entry.ContainsKey(LocalizerDB.SOURCE_TEXT) ? entry[LocalizerDB.SOURCE_TEXT].ToString() : text.Replace(LocalizerDB.TO_TRANSLATE, string.Empty);
			pending++;
			Service(sourceText, fromLanguage, toLanguage, (translated) => {
				if (!string.IsNullOrEmpty(translated)) { entry[LocalizerDB.TEXT] = translated; entry[LocalizerDB.SOURCE_TEXT] = sourceText; }
				done();
			});
		}
		done();
	}

	/// <summary>
	/// global:: is needed because, inside this class, the name Translate would resolve to the
	/// instance method, not to the service type.
	/// </summary>
	static void Service(string text, SystemLanguage from, SystemLanguage to, Action<string> done)
	{
		global::Translate.TranslationService.Translate(text, LocalizerDB.GetCulture(from), LocalizerDB.GetCulture(to), done);
	}
}
