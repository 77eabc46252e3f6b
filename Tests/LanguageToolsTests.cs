// Languages at first start, the translation and export tools, the level tools and screenshots; LocalizerDB, Label and culture rules.
using System.Collections;
using System.Xml.Linq;
using UnityEngine;
using Xunit;
using H = UnityEngine.Host;

/// <summary>
/// Runs the Player as the game would, over copies of the shipped Resources, and checks the
/// language, level and screenshot tools by the files and output they produce.
/// </summary>
public class LanguageToolsTests
{
	/// <summary>
	/// The Resources copied beside the test binaries; tests read it but write only to temporary
	/// copies.
	/// </summary>
	static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Resources");

	/// A temp copy of the game's Resources (the language tools write under it, never into the repo); edit adds Russian texts.
	static string Res(bool edit = false)
	{
		// Each call gets a fresh temporary directory with every file copied under the same
		// relative path, so tests can't see each other's edits.
		var dir = Path.Combine(Directory.CreateTempSubdirectory("res").FullName, "Resources");
		foreach (var f in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
		{
			var to = Path.Combine(dir, Path.GetRelativePath(Shipped, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		if (edit) Edit(dir, "Russian", "\"Settings\":{\"text\":\"ToTranslate:Settings\"}", "\"Settings\":{\"text\":\"Настройки\"}");
		return dir;
	}

	/// <summary>
	/// The assertion makes the test fail if the expected text is no longer in the file, instead of
	/// the replacement silently doing nothing.
	/// </summary>
	static void Edit(string res, string lang, string from, string to)
	{
		var f = Path.Combine(res, "Localizations", lang + ".txt");
		var s = File.ReadAllText(f);
		Assert.Contains(from, s);
		File.WriteAllText(f, s.Replace(from, to));
	}

	/// <summary>
	/// The environment variables point the Player at the copy and quiet its log for this run only;
	/// finally clears them even if the run throws.
	/// </summary>
	static string Run(string args, string cmds, string res, string data = null, string lang = "en_US.UTF-8")
	{
		Environment.SetEnvironmentVariable("PLAYER_RESOURCES", res);
		Environment.SetEnvironmentVariable("PLAYER_LOG", "0");
		try { return Play.Run(args, cmds, data, lang); }
		finally { Environment.SetEnvironmentVariable("PLAYER_RESOURCES", null); Environment.SetEnvironmentVariable("PLAYER_LOG", null); }
	}

	static Hashtable Lang(string res, string lang) => (Hashtable)MiniJSON.jsonDecode(File.ReadAllText(Path.Combine(res, "Localizations", lang + ".txt")));
	static string Text(Hashtable db, string key) => ((Hashtable)db[key])[LocalizerDB.TEXT].ToString();
	/// <summary>
	/// The last output line starting with "[{" is taken as the logged pack, a JSON array of boards.
	/// </summary>
	static ArrayList LoggedPack(string o) => (ArrayList)MiniJSON.jsonDecode(o.Split('\n').Last(l => l.StartsWith("[{")));
	static Board Load(object ht) { var b = new Board(); Assert.True(b.LoadHT((Hashtable)ht)); return b; }
	static ArrayList ShippedPack(int n) => (ArrayList)MiniJSON.jsonDecode(File.ReadAllText(Path.Combine(Shipped, "LevelPacks", "pack" + n + ".unity.txt")));

	/// <summary>
	/// The length of the A* solution serves as the board's shortest move count.
	/// </summary>
	static int Shortest(Board b)
	{
		H.Reset();
		var s = new GameObject("Solver").AddComponent<AStarSolver>();
		s.Solve(b);
		return s.solution.Count;
	}

	/// <summary>
	/// An English system shows no language popup. Russian offers English and русский, and the
	/// choice is kept on the next start with the same data. Chinese, which isn't offered there,
	/// gets the full language list, and that choice is kept too.
	/// </summary>
	[Fact]
	public void FirstStartAsksByTheSystemLanguageAndKeepsTheChoice()
	{
		var res = Res(true);
		var en = Run("", "wait 6;click Button_Settings", res);
		Assert.DoesNotContain("LanguageSelect", en);
		Assert.Contains("Text_Title: Settings", Play.After(en, "click Button_Settings"));

		string ru = Play.NewData(), zh = Play.NewData();
		var o = Run("", "click русский;wait 6;click Button_Settings", res, ru, "ru_RU.UTF-8");
		Assert.Contains("== Popup_LanguageSelect ==\n  [Button_1] English\n  [Button_2] русский", o);
		var settings = Play.After(o, "click Button_Settings");
		Assert.Contains("Text_Title: Настройки", settings);
		// Keys still marked for translation show their text without the marker.
		Assert.Contains("Text_Body_FBConnect: Login", settings);
		o = Run("", "wait 6;click Button_Settings", res, ru, "ru_RU.UTF-8");
		Assert.DoesNotContain("LanguageSelect", o);
		Assert.Contains("Text_Title: Настройки", Play.After(o, "click Button_Settings"));

		o = Run("", "click русский;wait 6;click Button_Settings", res, zh, "zh_CN.UTF-8");
		Assert.Contains("== Popup_AllLanguageSelect ==", o);
		Assert.Contains("[LanguageButton] Türk", o);
		Assert.Contains("Text_Title: Настройки", Play.After(o, "click Button_Settings"));
		Assert.DoesNotContain("AllLanguageSelect", Run("", "wait 6", res, zh, "zh_CN.UTF-8"));
	}

	/// <summary>
	/// The first run translates only marked Russian entries: the edited one stays, German keeps its
	/// markers and the repository file is untouched. The second run's replaceAll retranslates
	/// finished entries, so Settings comes back as "Settings". Each export holds one entry per
	/// English key.
	/// </summary>
	[Fact]
	public void TranslationToolWritesTheLanguageFilesAndExports()
	{
		var res = Res(true);
		Run("TranslateAction.toLanguage=Russian", "wait 1", res);
		var ru = Lang(res, "Russian");
		Assert.DoesNotContain(LocalizerDB.TO_TRANSLATE, MiniJSON.jsonEncode(ru));
		Assert.Equal("Настройки", Text(ru, "Settings"));
		Assert.Equal("Login", Text(ru, "Login"));
		Assert.Contains(LocalizerDB.TO_TRANSLATE, Text(Lang(res, "German"), "Login"));
		Assert.Contains(LocalizerDB.TO_TRANSLATE, File.ReadAllText(Path.Combine(Play.Root, "Assets", "Resources", "Localizations", "Russian.txt")));

		Run("TranslateAction.translateAll=true TranslateAction.replaceAll=true LocalizerDB.ExportForTranslation() LocalizerDB.ExportForAppleStrings()", "wait 1", res);
		foreach (var l in LocalizerDB.supportedLanguages)
			Assert.DoesNotContain(LocalizerDB.TO_TRANSLATE, File.ReadAllText(Path.Combine(res, "Localizations", l + ".txt")));
		Assert.Equal("Settings", Text(Lang(res, "Russian"), "Settings"));

		var english = Lang(res, "English");
		var xml = XDocument.Load(Path.Combine(res, "strings.xml")).Root.Elements("string").ToList();
		Assert.Equal(english.Count, xml.Count);
		Assert.Equal("Best 5", xml.Single(e => (string)e.Attribute("name") == "Best").Value);
		var apple = File.ReadAllLines(Path.Combine(res, "text.strings"));
		Assert.Equal(english.Count, apple.Length);
		Assert.Contains("\"Settings\" = \"Settings\";", apple);
	}

	/// <summary>
	/// Example: moves 3,6,4,3 must give four boards whose shortest solutions are 3, 6, 4 and 3, all
	/// distinct by HashKey.
	/// </summary>
	[Fact]
	public void PackMakerLogsBoardsOfExactlyTheGivenMoves()
	{
		int[] moves = { 3, 6, 4, 3 };
		var o = Run("PackMaker.loadFormMovesArray=true PackMaker.moves=" + string.Join(",", moves), "wait 3", Res());
		Assert.Contains("Generated 4 boards", o);
		var pack = LoggedPack(o);
		Assert.Equal(moves, pack.Cast<object>().Select(ht => Shortest(Load(ht))).ToArray());
		Assert.Equal(4, pack.Cast<object>().Select(ht => Load(ht).HashKey()).Distinct().Count());
	}

	/// <summary>
	/// Level numbers count from 1, so switchLevel=1 with withLevel=3 swaps indexes 0 and 2. With
	/// moves=5, level 2 (index 1) becomes a new board solved in 5 moves while every other level
	/// stays.
	/// </summary>
	[Fact]
	public void LevelSwitcherSwapsOrReplacesALevel()
	{
		var keys = ShippedPack(0).Cast<object>().Select(ht => Load(ht).HashKey()).ToList();
		var swapped = LoggedPack(Run("LevelSwitcher.originalPack=LevelPacks/pack0.unity LevelSwitcher.switchLevel=1 LevelSwitcher.withLevel=3", "wait 1", Res()));
		var expect = keys.ToList(); (expect[0], expect[2]) = (expect[2], expect[0]);
		Assert.Equal(expect, swapped.Cast<object>().Select(ht => Load(ht).HashKey()));

		var replaced = LoggedPack(Run("LevelSwitcher.originalPack=LevelPacks/pack0.unity LevelSwitcher.switchLevel=2 LevelSwitcher.moves=5", "wait 2", Res()));
		var got = replaced.Cast<object>().Select(ht => Load(ht)).ToList();
		Assert.Equal(keys.Count, got.Count);
		Assert.DoesNotContain(got[1].HashKey(), keys);
		Assert.Equal(5, Shortest(got[1]));
		Assert.Equal(keys.Where((k, i) => i != 1), got.Where((b, i) => i != 1).Select(b => b.HashKey()));
	}

	[Fact]
	public void ScreenshotToolsWritePngs()
	{
		string data = Play.NewData(), png = ScreenshotsMaker.GetFileNameForBoard(Load(ShippedPack(2)[1]));
		Run("+ScreenshotsMaker", "wait 9", Res(), data);
		// The first four bytes of a PNG file are its fixed signature, which shows the file is a
		// PNG.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(data, png)).Take(4));

		string shot = Play.NewData();
		Run("+Screenshot", "wait 1", Res(), shot);
		// Screenshot writes nothing until the S key is pressed.
		Assert.False(File.Exists(Path.Combine(shot, "screenshot.png")));
		Run("+Screenshot", "key S", Res(), shot);
		Assert.True(File.Exists(Path.Combine(shot, "screenshot.png")));
	}

	/// In-process: the engine over a temp Resources copy holding the given Russian and Japanese files.
	static string InProcess(string russian, string japanese)
	{
		// The engine runs in this process with a fresh data directory, and the Resources root
		// points at a copy whose Russian and Japanese files are replaced.
		H.Reset();
		H.PersistentDataPath = Play.NewData();
		var res = Res();
		File.WriteAllText(Path.Combine(res, "Localizations", "Russian.txt"), russian);
		File.WriteAllText(Path.Combine(res, "Localizations", "Japanese.txt"), japanese);
		H.ResourcesRoot = res;
		return res;
	}

	/// <summary>
	/// Plain text is returned as is, a marked entry without its marker, and a stored sourceText in
	/// preference to the marked text. A missing key gives an empty string from GetText and the key
	/// from GetTextOrKey. A save lands in the temporary copy, which is Application.dataPath +
	/// "/Resources", so the shipped file keeps its marker.
	/// </summary>
	[Fact]
	public void LocalizerDBFallsBackAndSavesUnderTheDataPath()
	{
		var res = InProcess("{\"A\":{\"text\":\"Ы\"},\"B\":{\"text\":\"ToTranslate:Bee\"},\"C\":{\"text\":\"ToTranslate:x\",\"sourceText\":\"Sea\"}}", "{}");
		try
		{
			var db = LocalizerDB.GetInstance();
			db.language = SystemLanguage.Russian;
			Assert.Equal(new[] { "Ы", "Bee", "Sea", "" }, new[] { "A", "B", "C", "Settings" }.Select(db.GetText));
			Assert.Equal("Settings", db.GetTextOrKey("Settings"));

			db.SaveHashtable(SystemLanguage.Russian, new Hashtable { { "Settings", new Hashtable { { "text", "Настройки" } } } });
			db.language = SystemLanguage.Russian;
			Assert.Equal("Настройки", db.GetText("Settings"));
			Assert.Equal(Path.Combine(Path.GetDirectoryName(res), "Resources"), Application.dataPath + "/Resources");
			Assert.Contains(LocalizerDB.TO_TRANSLATE, File.ReadAllText(Path.Combine(Shipped, "Localizations", "Russian.txt")));
		}
		finally { H.ResourcesRoot = Shipped; LocalizerDB.GetInstance().language = SystemLanguage.English; }
	}

	/// <summary>
	/// Width 5 wraps English by words: "Hi a" fits, but adding " big" would not, giving "Hi
	/// a\nbig\nday". Japanese wraps by letters. Under English the label keeps its source text. A
	/// DontTranslate object keeps its own text with letter wrapping off, and later assignments
	/// still wrap.
	/// </summary>
	[Theory]
	[InlineData(SystemLanguage.English, "Hi a big day", "Hi a\nbig\nday")]
	[InlineData(SystemLanguage.Japanese, "あいうえおかきくけこ", "あいうえ\nおかきく\nけこ")]
	public void LabelsWrapWordsOrLettersAndDontTranslateKeepsItsText(SystemLanguage language, string text, string wrapped)
	{
		InProcess("{}", "{\"K\":{\"text\":\"" + text + "\"}}");
		try
		{
			LocalizerDB.GetInstance().language = language;
			Localizer loc = null, kept = null;
			H.BuildScene(() =>
			{
				loc = Labelled("K", "fallback", false);
				kept = Labelled("K", "own text", true);
			});
			Assert.Equal(language == SystemLanguage.English ? "fallback" : wrapped, loc.label.textMesh.text);
			Assert.Equal("own text", kept.label.textMesh.text);
			Assert.False(kept.letterWordWrap);
			loc.label.Text = text;
			Assert.Equal(wrapped, loc.label.textMesh.text);
		}
		finally { H.ResourcesRoot = Shipped; LocalizerDB.GetInstance().language = SystemLanguage.English; }
	}

	static Localizer Labelled(string key, string source, bool dontTranslate)
	{
		var go = new GameObject(key);
		var label = go.AddComponent<Label>();
		label.textMesh = go.AddComponent<TextMesh>();
		label.multiline = true;
		label.maxWidth = 5;
		label.textMesh.text = source;
		if (dontTranslate) go.AddComponent<DontTranslate>();
		var l = go.AddComponent<Localizer>();
		l.key = key; l.sourceText = source; l.label = label;
		label.localizer = l;
		return l;
	}

	/// <summary>
	/// Chinese Simplified falls back to the English culture, name and phrase. canTranslate holds
	/// for Russian and Turkish when English is the saved language, but not for English itself or
	/// Chinese.
	/// </summary>
	[Theory]
	[InlineData(SystemLanguage.Russian, "ru", "русский", "автоматический перевод", true)]
	[InlineData(SystemLanguage.Turkish, "tr", "Türk", "otomatik çeviri", true)]
	[InlineData(SystemLanguage.English, "en", "english", "automatic translation", false)]
	[InlineData(SystemLanguage.ChineseSimplified, "en", "english", "automatic translation", false)]
	public void CultureLookups(SystemLanguage language, string culture, string name, string automatic, bool canTranslate)
	{
		Assert.Equal(culture, LocalizerDB.GetCulture(language));
		Assert.Equal(name, LocalizerDB.GetLocalizedLanguageName(language));
		Assert.Equal(automatic, LocalizerDB.GetAutomaticTranslationString(language));
		H.Reset();
		H.PersistentDataPath = Play.NewData();
		Prefs.SetString("Language", "English");
		H.Language = language;
		try { Assert.Equal(canTranslate, LocalizationManager.GetInstance().canTranslate); }
		finally { H.Language = null; }
	}
}
