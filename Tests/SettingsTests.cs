// Settings screen, promo codes, data reset, achievements, level-end sharing and invites, as a player meets them.
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	const string Level1 = "wait 6;click Button_PlayNow;click Button;click Button_Level_001";

	/// <summary>
	/// Runs a script with PLAYER_LOG set to "0" and clears the variable in finally, so later runs
	/// in the same process don't inherit it even if Play.Run throws; the other arguments pass
	/// straight through.
	/// </summary>
	static string Logged(string commands, string data = null, string lang = "en_US.UTF-8")
	{
		Environment.SetEnvironmentVariable("PLAYER_LOG", "0");
		try { return Play.Run("", commands, data, lang); }
		finally { Environment.SetEnvironmentVariable("PLAYER_LOG", null); }
	}

	/// <summary>
	/// Counts non-overlapping occurrences from the length lost when every occurrence is removed,
	/// e.g. s = "abab", part = "ab": (4 - 0) / 2 = 2; an empty part divides by zero.
	/// </summary>
	static int Count(string s, string part) => (s.Length - s.Replace(part, "").Length) / part.Length;

	[Fact]
	public void TogglesSetColourBlindNumbersSoundAndMood()
	{
		// The mood toggle is clicked twice with the audio toggle between them, so the two success
		// sounds are played under different audio settings.
		var o = Play.Run("", "wait 6;click Button_Settings;click Toggle_ColorBlind;click Toggle_AudioMood;click Toggle_Audio;click Toggle_AudioMood;"
			+ "click Button_Back;click Button_PlayNow;click 03.Getting Wider;click Button_Trial;click Button_Level_001");
		Assert.Contains("[Toggle_ColorBlind] state 0", Play.After(o, "click Toggle_ColorBlind"));
		// Judging by the later asserts, Play.After returns everything from the first match onward,
		// so this span also holds the audio toggle and the second mood click.
		var minor = Play.After(o, "click Toggle_AudioMood");
		Assert.Contains("[sound] Success Min\n", o);
		Assert.Contains("[Toggle_Audio] state 1", minor);
		Assert.Contains("[sound] Success C Maj (muted)", minor);
		Assert.Contains("[Toggle_AudioMood] state 0", minor);
		Assert.StartsWith("> click Button_Back\n== Screen_Main ==", Play.After(o, "click Button_Back"));
		// The level is reached through the trial of the third pack, so it runs with colour-blind
		// mode still on from the settings screen.
		var game = Play.After(o, "click Button_Level_001");
		Assert.Contains("r=red (1), b=blue (2)", game);
		Assert.Contains("Text_LevelAndNumber: 2", game);
	}

	[Fact]
	public void ButtonsOpenPagesMailStoreAndSignIns()
	{
		// GooglePlus and FBConnect are each clicked once on the first settings visit and again
		// after leaving and reopening the screen, so every sign-in is toggled twice.
		var o = Logged("wait 6;click Button_Settings;click Button_Restore;click Button_Email;click Button_Facebook;click Button_LikeUs;click Button_FBConnect;"
			+ "click Button_GooglePlus;click Button_Back;click Button_Settings;click Button_GooglePlus;click Button_FBConnect");
		var s = Play.After(o, "click Button_Settings");
		Assert.Contains("- Item_PromoCode", s);
		Assert.DoesNotContain("Item_Translate", s);
		Assert.Contains("Purchaser Restoring Transactions", Play.After(o, "click Button_Restore"));
		Assert.Contains("[email] to support@studio.example", o);
		// The page link must show exactly twice across the whole run, no more.
		Assert.Equal(2, Count(o, "[url] https://www.facebook.com/gamestudio.example"));
		var fb = Play.After(o, "click Button_FBConnect");
		Assert.Contains("Text_Body_FBConnect: Login", fb);
		// Only the log before the last FBConnect click is searched, so this sees the signed-in
		// label left by the first click and not the final state.
		Assert.Contains("Text_Body_FBConnect: Logout Local Player", o.Substring(0, o.LastIndexOf("> click Button_FBConnect")));
		Assert.Contains("[signin] Facebook: signed out", fb);
		Assert.Contains("Text_Body_GooglePLus: Login", s);
		Assert.Contains("Text_Body_GooglePLus: Logout Local Player", Play.After(o, "click Button_GooglePlus"));
	}

	[Fact]
	public void LanguageToggleForgetsTheChoiceAndQuits()
	{
		// The same data folder is used by both runs so that the second run sees what the first one
		// stored.
		var data = Play.NewData();
		// Under a French locale the first run picks a language with Button_1, then the language
		// toggle asks for a restart and OK quits the game.
		var o = Play.Run("", "wait 3;click Button_1;wait 6;click Button_Settings;click Toggle_Language;click OK", data, "fr_FR.UTF-8");
		Assert.Contains("[Toggle_Language] state 1", Play.After(o, "click Button_Settings"));
		Assert.Contains("Please restart the game.", Play.After(o, "click Toggle_Language"));
		Assert.Contains("* the game quit", Play.After(o, "click OK"));
		// A fresh start on the same data shows the language popup again, which shows the stored
		// choice was dropped.
		Assert.Contains("== Popup_LanguageSelect ==", Play.After(Play.Run("", "wait 3", data, "fr_FR.UTF-8"), "wait 3"));
	}

	[Fact]
	public void PromoPromptAcceptsActiveCodesOnly()
	{
		// In order, the script cancels the prompt, enters an unknown code, enters an accepted
		// code, then enters a code with the network off, turning it back on before opening the
		// pack list.
		var o = Logged("wait 6;click Button_Settings;click Button_Promo;cancel;click Button_Promo;answer summer20;answer OK;click Button_Promo;answer MovePromo;answer Great!;"
			+ "click Button_Promo;network off;answer NOADS;answer OK;network on;click Button_Back;click Button_PlayNow");
		Assert.Contains("Turbo On", o);
		Assert.Contains("No turbo", o);
		Assert.DoesNotContain("App of the Day", o);
		Assert.Contains("[prompt] Promo Code", Play.After(o, "click Button_Promo"));
		// Only the text up to the next echoed click is checked, so alerts raised by later answers
		// don't count against the cancel.
		Assert.DoesNotContain("[alert]", Play.After(o, "cancel").Split("> click")[0]);
		Assert.Contains("[alert] Invalid Code", Play.After(o, "answer summer20"));
		Assert.Contains("[alert] Promo code accepted: All packs unlocked and ads removed. Enjoy! [Great!]", Play.After(o, "answer MovePromo"));
		Assert.Contains("[alert] No Internet Connection", Play.After(o, "answer NOADS"));
		// After the accepted code the pack list shows no locks.
		Assert.DoesNotContain("(locked)", Play.After(o, "click Button_PlayNow"));
	}

	[Fact]
	public void RemoveDataAsksThenDeletesOnlyOnYes()
	{
		var data = Play.NewData();
		// The first run unlocks everything with a promo code and then declines the removal, so
		// nothing may be wiped.
		var o = Play.Run("", "wait 6;click Button_Settings;click Button_Promo;answer MOVEPROMO;answer Great!;click Button_RemoveData;click No", data);
		Assert.Contains("Text_Body: Are you sure? All your progress will be lost.", Play.After(o, "click Button_RemoveData"));
		// Unlocks are checked before the removal is confirmed, proving the declined run kept them;
		// Yes then wipes the data folder's progress.
		o = Play.Run("", "wait 6;click Button_PlayNow;click Button_Back;click Button_Settings;click Button_RemoveData;click Yes", data);
		Assert.DoesNotContain("(locked)", Play.After(o, "click Button_PlayNow"));
		// A third start on the same data shows locked packs again.
		Assert.Contains("(locked)", Play.After(Play.Run("", "wait 6;click Button_PlayNow", data), "click Button_PlayNow"));
	}

	[Fact]
	public void AchievementsUnlockOnceShowAfterSignInAndSync()
	{
		var data = Play.NewData();
		// The script signs in first, then solves level 1 with one swipe, opens the achievement
		// list, replays with Button_Again and solves it a second time.
		var o = Logged("wait 6;click Button_Settings;click Button_GooglePlus;click Button_Back;click Button_PlayNow;click Button;click Button_Level_001;swipe up;wait 2;"
			+ "click Button_Achievements;click Button_Again;swipe up;wait 2", data);
		Assert.Contains("[achievement] unlocked ach_first_level", o);
		// The completion banner must appear once even though the level is solved twice.
		Assert.Equal(1, Count(o, "Achievement Complete ! ach_first_level"));
		var show = Play.After(o, "click Button_Achievements");
		Assert.Matches(@"(?s)\[signin\] Play Games: Local Player.*\[achievement\] list: ach_first_level", show);
		// A new run on the same data signs in again, and the stored unlock is reported to the
		// service once more.
		o = Play.Run("", "wait 6;click Button_Settings;click Button_GooglePlus;click Button_Back;click Button_Settings;click Button_GooglePlus", data);
		Assert.Contains("[achievement] unlocked ach_first_level", Play.After(o, "click Button_GooglePlus"));
	}

	[Fact]
	public void ShareLogsInAndPostsTheStartPositionPhoto()
	{
		var data = Play.NewData();
		// One upward swipe solves level 1, which the caption below reports as a one-move perfect
		// score.
		var o = Play.Run("", Level1 + ";swipe up;wait 2;click Button_PostFb;wait 1", data);
		var post = Play.After(o, "click Button_PostFb");
		Assert.Matches(@"(?s)\[signin\] Facebook.*\[post\] /me/photos: I solved level 1 of pack 1 in just 1 moves, a perfect score! https://play\.google\.com", post);
		Assert.Contains("event_id=Post:Photo", post);
		var png = File.ReadAllBytes(Path.Combine(data, "Screenshot.png"));
		// Bytes 1 to 3 of a PNG file are the ASCII letters "PNG", following the non-ASCII first
		// byte of the signature.
		Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
	}

	/// <summary>
	/// Each right and left pair returns the pawn to its start, so the first case solves in 3 moves
	/// and the second in 9.
	/// </summary>
	[Theory]
	[InlineData("swipe right;swipe left;swipe up", "I solved level 1 of pack 1 in 3 moves. Can you do it in 1?")]
	[InlineData("swipe right;swipe left;swipe right;swipe left;swipe right;swipe left;swipe right;swipe left;swipe up", "I'm stuck on level 1 of pack 1. Can you solve it?")]
	public void ShareCaptionFollowsStars(string moves, string caption)
	{
		var o = Play.Run("", Level1 + ";" + moves + ";wait 2;click Button_PostFb;wait 1");
		Assert.Contains("[post] /me/photos: " + caption, Play.After(o, "click Button_PostFb"));
	}

	[Fact]
	public void InviteWindowAndTheFreeHintsOfferOnce()
	{
		var o = Play.Run("", "wait 6;click Button_Invite");
		Assert.Contains("[post] invite Play this puzzle with me: Slide every pawn onto its goal.", o);
		Assert.Contains("event_id=Invite:Sent", Play.After(o, "click Button_Invite"));
		var data = Play.NewData();
		// The hint count is stored as a typed pair, ["int", "0"], so the game starts with no hints
		// and the Hints button opens the get-hints popup.
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"Hints\":[\"int\",\"0\"]}");
		o = Play.Run("", Level1 + ";click Button_Hints;click Cancel;click Button_Close;click Button_Hints;click Invite", data);
		Assert.Contains("== Popup_GetHints ==", Play.After(o, "click Cancel"));
		var invited = Play.After(o, "click Invite");
		Assert.Contains("[post] invite", invited);
		// Sending the invite from the popup grants hints, shown as "+3".
		Assert.Contains("+3", invited);
		// The stored balance is reset by a plain text replace, which only matches if the file
		// holds exactly "Hints":["int","3"]; any other spacing or count leaves it unchanged.
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")).Replace("\"Hints\":[\"int\",\"3\"]", "\"Hints\":[\"int\",\"0\"]"));
		o = Play.Run("", Level1 + ";click Button_Hints", data);
		Assert.Contains("== Popup_GetHints ==", Play.After(o, "click Button_Hints"));
		// With the invite already used, the popup no longer offers it.
		Assert.DoesNotContain("Invite", Play.After(o, "click Button_Hints"));
	}

	[Fact]
	public void ServerWithoutActivePromosAndFeedPosting()
	{
		var dir = Play.NewData();
		// The stub server settings are copied with the promo list replaced by one code whose
		// window is 1 to 2, long closed, and with the post method set to the feed.
		var s = JsonNode.Parse(File.ReadAllText(Path.Combine(Play.Root, "stubs", "server", "settings.json")));
		s["PromoAndroid"] = new JsonArray(new JsonObject { ["Code"] = "OLD", ["Start"] = 1, ["End"] = 2, ["Title"] = "t", ["Body"] = "b", ["Button"] = "k" });
		s["AndroidPost"]["postMethod"] = "postToFeed";
		File.WriteAllText(Path.Combine(dir, "settings.json"), s.ToJsonString());
		// Binding port 0 lets the system choose a free port, which is then released for the Python
		// server to bind.
		var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
		using var server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1") { WorkingDirectory = dir, RedirectStandardError = true, RedirectStandardOutput = true });
		var local = LocalSettings.GetSettings();
		var url = local["SettingsURL"];
		try
		{
			// Polls the server up to 100 times, 50 ms apart, about five seconds in all, then
			// carries on even if it never answered.
			for (int i = 0; i < 100; i++) { try { using var c = new TcpClient("127.0.0.1", port); break; } catch { Thread.Sleep(50); } }
			local["SettingsURL"] = $"http://127.0.0.1:{port}/settings.json";
			// Clears the cached server settings so the boot below fetches them again from the new
			// URL.
			ServerData.settings = null; ServerData.ready = false;
			// The player is booted in this process, so it reads the edited LocalSettings
			// dictionary, and is then driven one command at a time.
			Player.Host.Boot([], Play.NewData());
			string o = "";
			// Rebuilds a log in which each command's output follows a "> command" line, the layout
			// Play.After searches.
			foreach (var c in (Level1 + ";swipe up;wait 2;click Button_PostFb;click Button_Next;click Button_Back;click Button_Back;click Button_Back;click Button_Settings").Split(';')) o += "> " + c + "\n" + Player.Host.Run(c);
			Assert.Contains("[post] feed : I solved level 1 of pack 1 in just 1 moves, a perfect score! Slide every pawn onto the goal of its colour. https://play.google.com/store/apps/details?id=example.studio.puzzle http://levelstore.example/Levels/", o);
			Assert.Contains("event_id=Post:Feed", Play.After(o, "click Button_PostFb"));
			var settings = Play.After(o, "click Button_Settings");
			Assert.Contains("- Item_RemoveData", settings);
			// With no promo inside its window, the settings screen drops the promo item but keeps
			// data removal.
			Assert.DoesNotContain("Item_PromoCode", settings);
		}
		finally
		{
			// The URL and the cache are restored because LocalSettings and ServerData are static
			// and shared with later tests.
			local["SettingsURL"] = url; ServerData.settings = null; ServerData.ready = false;
			server.Kill();
		}
	}

	/// <summary>
	/// Starts from a reset host, installs the given settings and readiness, and opens the promo
	/// prompt. It then answers with code and returns the captured console output followed by
	/// "active" and hasActivePromos. The console and the settings are restored in finally.
	/// </summary>
	static string Promo(Hashtable settings, string code, bool ready = true, bool online = true)
	{
		UnityEngine.Host.Reset();
		UnityEngine.Host.PersistentDataPath = Play.NewData();
		ServerData.settings = settings; ServerData.ready = ready;
		new GameObject("ServerData").AddComponent<ServerData>();
		var pm = new GameObject("PromoManager").AddComponent<PromoManager>();
		UnityEngine.Host.NetworkReachable = online;
		var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
		try { pm.GetPromoCode(); EtceteraAndroid.HostAnswerPrompt(code); return sw + "active " + pm.hasActivePromos; }
		finally { Console.SetOut(old); ServerData.settings = null; ServerData.ready = false; }
	}

	/// <summary>
	/// Reads the arguments in triples of code, start and end, and gives each entry its code as
	/// title, body "ok" and button "OK"; a count that isn't a multiple of 3 throws
	/// IndexOutOfRangeException.
	/// </summary>
	static Hashtable Promos(params object[] windows)
	{
		var list = new ArrayList();
		for (int i = 0; i < windows.Length; i += 3) list.Add(new Hashtable { { "Code", windows[i] }, { "Start", windows[i + 1] }, { "End", windows[i + 2] }, { "Title", windows[i] }, { "Body", "ok" }, { "Button", "OK" } });
		return new Hashtable { { "PromoAndroid", list } };
	}

	[Fact]
	public void PromoCodesCountOnlyInsideTheirWindow()
	{
		double now = UVUtil.Epoch(), later = now + 1e6;
		// An empty start or end appears to leave that side open, since OPEN and UNTIL are
		// accepted. TEXT gives both bounds as numeric strings.
		var all = Promos("PAST", 1.0, 2.0, "SOON", later, "", "OPEN", "", "", "UNTIL", "", later, "TEXT", "1590969600", later.ToString("F0"));
		Assert.Contains("[alert] Invalid Code", Promo(all, "past"));
		Assert.Contains("[alert] Invalid Code", Promo(all, "soon"));
		Assert.Contains("[alert] Invalid Code", Promo(all, "nothing"));
		// Codes match whatever case is typed; the alert reads "title: body [button]", and the
		// title is the code as stored, e.g. "open" gives "OPEN: ok [OK]".
		foreach (var code in new[] { "open", "Until", "TEXT" }) Assert.Contains("[alert] " + code.ToUpper() + ": ok [OK]\nactive True", Promo(all, code));
		// A list with only a closed window and a future window leaves hasActivePromos false.
		Assert.EndsWith("active False", Promo(Promos("PAST", 1.0, 2.0, "SOON", later, ""), "x"));
		Assert.Contains("[alert] No Internet Connection", Promo(all, "OPEN", online: false));
		// When settings aren't ready, or hold no promo list, any code gets the "Oops" alert and no
		// promo counts as active.
		Assert.Contains("[alert] Oops", Promo(all, "OPEN", ready: false));
		Assert.Contains("[alert] Oops", Promo(new Hashtable(), "OPEN"));
		Assert.EndsWith("active False", Promo(new Hashtable(), "OPEN"));
	}

	[Fact]
	public void AchievementsCompleteAtTheirThresholdOnce()
	{
		UnityEngine.Host.Reset();
		UnityEngine.Host.PersistentDataPath = Play.NewData();
		var f = new AchievementFactory();
		// The id joins type, level and stars, e.g. "LevelComplete" with 10 and 2 gives
		// "LevelComplete102".
		Achievement Make(string type, double level, double stars) => f.MakeAchievement(new Hashtable { { "GooglePlayId", type + level + stars },
			{ "Event", new Hashtable { { "Type", type }, { "Pack", "pack0" }, { "Level", level }, { "Stars", stars } } } });
		var fired = new List<string>();
		foreach (var a in new[] { Make("LevelComplete", 10, 2), Make("PackStars", 0, 30), Make("PackComplete", 0, 0) }) a.onCompleted += x => fired.Add(x.id);
		var pack = PackManager.GetInstance().GetPack("pack0");
		// Setting level 10 to 2 stars, or level 9 to 3, fires nothing yet.
		pack.SetStarsForLevel(10, 2);
		pack.SetStarsForLevel(9, 3);
		Assert.Empty(fired);
		// Raising level 10 to 3 stars fires LevelComplete, and setting the same value again must
		// not fire it a second time.
		pack.SetStarsForLevel(10, 3);
		pack.SetStarsForLevel(10, 3);
		Assert.Equal(["LevelComplete102"], fired);
		// Levels 1 to 7 at 3 stars, plus levels 9 and 10 at 3, make 27 stars, below the 30 that
		// PackStars needs.
		for (int i = 1; i <= 7; i++) pack.SetStarsForLevel(i, 3);
		Assert.Single(fired);
		// Level 8 adds 3 more stars, reaching 30, so PackStars fires.
		pack.SetStarsForLevel(8, 3);
		Assert.Equal(["LevelComplete102", "PackStars030"], fired);
		pack.SetStarsForLevel(25, 1);
		Assert.Equal(["LevelComplete102", "PackStars030", "PackComplete00"], fired);
		// A newly made achievement works out its state from the stars already stored.
		Assert.True(Make("LevelComplete", 10, 2).Completed());
		Assert.False(Make("LevelComplete", 11, 0).Completed());
		Assert.Null(Make("Other", 0, 0));
		// An unknown type or an unknown pack gives null.
		Assert.Null(f.MakeAchievement(new Hashtable { { "GooglePlayId", "x" }, { "Event", new Hashtable { { "Type", "PackComplete" }, { "Pack", "pack99" } } } }));
		var list = (ArrayList)((Hashtable)LocalSettings.GetSettings()["AchievementsManager"])["Achievements"];
		// Adds an entry of unknown type to the shared settings list and takes it out again in
		// finally, so other tests see the list unchanged.
		list.Add(new Hashtable { { "GooglePlayId", "x" }, { "Event", new Hashtable { { "Type", "Other" } } } });
		try { Assert.Equal(6, new GameObject("a").AddComponent<AchievementSettings>().GetAchievements().Count); }
		finally { list.RemoveAt(list.Count - 1); }
	}
}
