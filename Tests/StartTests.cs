/*
 * Checks start-up and a set of helper calls. The scripted tests run the player through Play.Run
 * and read its text log: the language popup and loading slider on a first start, the
 * start-with-level options, a level loaded from inline JSON through to its end popup, and how
 * Escape walks back through screens until it quits. The last test calls the utility, hashing,
 * random and ad helpers directly and compares them with fixed values.
 */
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using Prime31.WinPhoneAds;
using Xunit;

public class StartTests
{
	/// <summary>
	/// The board holds one pawn and one goal, both of colour 0, on a 3x3 grid with no blocks.
	/// </summary>
	const string Json = "{\"cells\":[[[{\"itemType\":\"Pawn\",\"color\":0}],[],[]],[[{\"itemType\":\"Goal\",\"color\":0}],[],[]],[[],[],[]]],\"numberOfPawns\":1,\"numberOfColors\":1,\"width\":3,\"height\":3,\"numberOfBlocks\":0}";

	/// <summary>
	/// Keeps only the named command's own output by cutting at the next echoed command, "\n&gt; ".
	/// </summary>
	static string Seg(string o, string cmd) => Play.After(o, cmd).Split("\n> ")[0];
	/// <summary>
	/// Reads the first "Slider: &lt;number&gt;" in that output with the invariant culture, so "0.5"
	/// parses on any system; if there is no match the empty string makes float.Parse throw
	/// FormatException.
	/// </summary>
	static float Slider(string o, string cmd) => float.Parse(Regex.Match(Seg(o, cmd), @"Slider: ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

	[Fact]
	public void StartShowsTheMainMenu()
	{
		var o = Play.Run("", "wait 6");
		Assert.Contains("== Screen_Main ==", Play.After(o, "wait 6"));
		Assert.DoesNotContain("Popup_Language", o);
	}

	[Fact]
	public void StartSettlesTheLanguageLoadsWithASliderAndSetsTheFirstInstallState()
	{
		var data = Play.NewData();
		// The wait is split into 0.4 and 0.6 so the loading slider is read at two points and can
		// be seen to advance.
		var o = Play.Run("", "wait 0.5;click Deutsch;wait 0.4;wait 0.6;wait 4", data, "de_DE.UTF-8");
		Assert.Contains("== Popup_LanguageSelect ==", Play.After(o, "wait 0.5"));
		Assert.DoesNotContain("Splash", Seg(o, "wait 0.5"));
		float a = Slider(o, "wait 0.4"), b = Slider(o, "wait 0.6");
		Assert.True(a > 0 && b > a, o);
		Assert.Contains("== Screen_Main ==", Play.After(o, "wait 4"));
		var prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"));
		Assert.Contains("\"Language\":[\"string\",\"German\"]", prefs);
		Assert.Contains("\"StateSet\"", prefs);
		// The stored device identifier may be negative, hence -?, and the analytics user line must
		// carry the same value.
		var id = Regex.Match(prefs, "\"deviceIdentifier\":\\[\"string\",\"(-?\\d+)\"").Groups[1].Value;
		Assert.Matches("GA_User android_id=" + id + " device=Name:.* Model:Headless Player", o);
	}

	[Fact]
	public void StartWithLevelOpensThePacksFirstLevel()
	{
		// Player options go in the first argument as space-separated Name=value pairs.
		var o = Play.After(Play.Run("Loader.startWithLevel=true Loader.level=3", "wait 4"), "wait 4");
		Assert.Contains("== Screen_InGame ==", o);
		Assert.Contains("Level 1", o);
		Assert.Contains("board 4x4", o);
		Assert.DoesNotContain("Screen_Main", o);
	}

	[Fact]
	public void AJsonBoardPlaysToTheLevelEndPopupAndBackLeavesIt()
	{
		// The JSON option name is passed exactly as written, since the test depends on that
		// spelling.
		var o = Play.Run("Loader.startWithLevel=true Loader.leveJson=" + Json, "wait 4;swipe up;swipe down;wait 3;click Button_PostFb;click Button_Next;key Escape");
		Assert.Contains("board 3x3", Play.After(o, "wait 4"));
		Assert.DoesNotContain("Popup_LevelEnd", Seg(o, "swipe up"));
		var end = Play.After(o, "wait 3");
		Assert.Contains("== Popup_LevelEnd_02 ==", end);
		Assert.Contains("stars ***", end);
		Assert.Contains("I solved level 0 of pack 0 in just 1 moves", o);
		Assert.Contains("== Screen_Main ==", Play.After(o, "key Escape"));
		Assert.DoesNotContain("Exception", o);
	}

	[Fact]
	public void BackKeyRunsTheShownScreensBackAndQuitsOnTheMainMenu()
	{
		var o = Play.Run("", "wait 4;click Button_PlayNow;click 01;click 1;key Escape;key Escape;click 12;key Escape;key Escape;click Button_Settings;key Escape;key Escape;wait 1");
		// Splits the log at each Escape and keeps each piece only up to its next command. esc[0]
		// is the text before the first Escape and esc[1] to esc[6] belong to the six Escapes.
		string[] esc = o.Split("> key Escape\n").Select(p => p.Split("\n> ")[0]).ToArray();
		string First(int n) => Regex.Match(esc[n], "== (\\w+) ==").Groups[1].Value;
		Assert.Equal(new[] { "Screen_Pack", "Screen_LevelPacks", "Screen_LevelPacks", "Screen_Main", "Screen_Main" }, Enumerable.Range(1, 5).Select(First));
		Assert.Contains("== Popup_TryPack_01 ==", Play.After(o, "click 12"));
		// The third Escape follows the try-pack popup opened by "click 12" and closes it, leaving
		// the pack list.
		Assert.DoesNotContain("Popup_TryPack", esc[3]);
		Assert.Contains("* the game quit", esc[6]);
		// The sixth Escape quits the game, so the final "wait 1" is never echoed.
		Assert.DoesNotContain("> wait 1", o);
	}

	[Fact]
	public void LibraryCallsAnswer()
	{
		// The invariant culture fixes the "." and "," used in the number formats checked below.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Assert.Equal("1.23M", UVUtil.ToShortNumber(1234567));
		Assert.Equal("1.5K", UVUtil.ToShortNumber(1500));
		Assert.Equal("0", UVUtil.ToShortNumber(0));
		Assert.Equal("999", UVUtil.ToCommaMoney(999));
		Assert.Equal("1,234,567", UVUtil.ToCommaMoney(1234567));
		// Large values switch to an "M" suffix instead of commas: 1500000000 gives "1500M".
		Assert.Equal("1500M", UVUtil.ToCommaMoney(1500000000));
		Assert.Equal("12 hours ago ", UVUtil.ToRemainingTime(216000));
		Assert.Equal("2 minutes left", UVUtil.ToRemainingTime(150));
		Assert.Equal("Timeout left", UVUtil.ToRemainingTime(0));
		var c = UVUtil.CombineHashtables(new Hashtable { ["a"] = 1, ["b"] = 2 }, new Hashtable { ["b"] = 3 });
		Assert.Equal(new object[] { 1, 3 }, new[] { c["a"], c["b"] });
		// Repeated "ids[]" keys gather into a list under "ids", and the part before "?" is kept
		// under "_path".
		var uri = UVUtil.getHashtableFromURI("game://open?x=1&ids[]=2&ids[]=3");
		Assert.Equal("game://open", uri["_path"]);
		Assert.Equal("1", uri["x"]);
		Assert.Equal(new List<string> { "2", "3" }, uri["ids"]);
		Assert.Equal("1", UVUtil.getHashtableFromURI("game://open?x=1")["x"]);
		// Doubles are truncated, 2.9 giving 2, strings are parsed and null gives 0.
		Assert.Equal(new object[] { 7L, 7L, 2L, 42L, 0L }, new object[] { UVUtil.ToLong(7), UVUtil.ToLong(7L), UVUtil.ToLong(2.9), UVUtil.ToLong("42"), UVUtil.ToLong(null) });
		Assert.Equal(2.5, UVUtil.ToDouble("2.5"));
		Assert.Equal("héllo", UVUtil.GetString(UVUtil.GetBytes("héllo")));
		// The timestamp is in milliseconds, and its trailing 999 ms are dropped because the
		// expected value has none.
		Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc), UVUtil.JavaTimeStampToDateTime(1000000000999));
		Assert.Equal(10, UVUtil.AgeFromBirthday(DateTime.Today.AddYears(-10)));
		// A birthday one day short of ten years still gives 9.
		Assert.Equal(9, UVUtil.AgeFromBirthday(DateTime.Today.AddYears(-10).AddDays(1)));

		// These are the standard MD5 digests of "abc" and of the empty string, in lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Wrapper.Md5Sum("abc"));
		Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", MD5Wrapper.Md5Sum(""));

		var bytes = new byte[8];
		new Random(5).NextBytes(bytes);
		// With the same seed, NextInt64 must equal the first 8 bytes of NextBytes read in machine
		// byte order.
		Assert.Equal(BitConverter.ToInt64(bytes), RandomExt.NextInt64(new Random(5)));
		Assert.NotEqual(RandomExt.NextInt64(new Random(1)), RandomExt.NextInt64(new Random(2)));

		// These ad calls only have to finish without throwing, even when given null.
		WinPhoneAd.createAdControl(null);
		WinPhoneAd.refresh();
		WinPhoneAd.removeAd();
	}
}
