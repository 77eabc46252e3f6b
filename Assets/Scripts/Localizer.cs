/*
 * Replaces a Label's text with its translation. Setup captures the label's current text as
 * sourceText, flattened to one line, and stores the key. The text property looks the key up in
 * LocalizerDB and falls back to sourceText when the lookup returns empty. Awake applies the result
 * unless a DontTranslate component is present, and that component also fixes language to English.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class Localizer : MonoBehaviour {
	public string key;
	public string sourceText;
	public string translatedText;
	public Label label;

	private bool dontTranslate;



	public string hash {
		get {
			return key;
		}
	}
	
	public string text {
		get {
			if(!dontTranslate) {
				string _text = LocalizerDB.GetInstance().GetText(hash);
				if(!string.IsNullOrEmpty(_text)) {
					return _text;
				}
			}

			return sourceText;
		}
	}

	void Awake() {
		DontTranslate _dontTranslate = gameObject.GetComponent<DontTranslate>();
		dontTranslate = _dontTranslate != null;
		if(!dontTranslate) {
			UpdateText();
		}
	}

	public void Setup(string key) {
		Label label = gameObject.GetComponent<Label>();
		if(label == null)
			label = gameObject.AddComponent<Label> ();

		Debug.Log("Setup " + key);

		label.localizer = this;
		label.Setup ();

		sourceText = label.Text;

		// First replaces the literal characters backslash-r-backslash-n, then real tabs and line
		// breaks. The last pass is a single non-overlapping replacement, so four spaces become two
		// rather than one.
		sourceText = sourceText.Replace ("\\r\\n", " ");

		sourceText = System.Text.RegularExpressions.Regex.Replace (sourceText, "\\t|\\n|\\r", " ");

		sourceText = System.Text.RegularExpressions.Regex.Replace (sourceText, "  ", " ");

		this.label = label;
		this.key = key;
	}

	public void UpdateText ()
	{
		string newText = text;

		label.Text = newText;

		translatedText = newText;
	}

	public SystemLanguage language
	{
		get
		{
			if(dontTranslate) {
				return SystemLanguage.English;
			}
			return LocalizerDB.GetInstance().language;
		}
	}

	/// <summary>
	/// Follows the language property, so objects marked DontTranslate always report false here.
	/// </summary>
	public bool letterWordWrap
	{
		get
		{
			if (language == SystemLanguage.Japanese)
			{
				return true;
			}
			
			if (language == SystemLanguage.Korean)
			{
				return true;
			}
			
			return false;
		}
	}
}
