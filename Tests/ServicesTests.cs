// Settings, first install, ads, metrics, rate-us and cross-promotion through the Player, and their rules.
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	/// <summary>
	/// Every session here opens with this wait.
	/// </summary>
	const string Boot = "wait 6;";
	static readonly string Shipped = File.ReadAllText(Path.Combine(Play.Root, "stubs", "server", "settings.json"));

	/// <summary>
	/// Solves a level of the first pack in this process and spells the solution as swipe commands;
	/// for example, Right becomes "swipe right;".
	/// </summary>
	static string Moves(int level)
	{
		Host.Reset();
		var b = new Board();
		b.LoadHT(new LevelPack(0, (TextAsset)Resources.Load("LevelPacks/pack0.unity")).GetLevel(level));
		var s = new GameObject("s").AddComponent<AStarSolver>();
		s.Solve(b);
		return string.Concat(s.solution.Select(m => "swipe " + m.ToString().ToLower() + ";"));
	}

	/// The Player with Resources whose LocalSettings point at its own server of stubs/server's files, these replaced (null: gone);
	/// between(folder) runs between |-phases. Gives the transcript and request log.
	static (string o, string log) Variant(Dictionary<string, string> files, string commands, string data = null, Action<string> between = null)
	{
		// Binding port 0 lets the system pick a free port, which is released so the server below
		// can take it.
		var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
		string dir = Directory.CreateTempSubdirectory("srv").FullName, bin = Directory.CreateTempSubdirectory("bin").FullName, src = AppContext.BaseDirectory, srv = Path.Combine(Play.Root, "stubs", "server");
		void Copy(string from, string root, string to)
		{
			to = Path.Combine(to, Path.GetRelativePath(root, from));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			// JSON files and LocalSettings.txt have the default server address rewritten to the
			// new port; all other files are copied unchanged.
			if (from.EndsWith(".json") || from.EndsWith("LocalSettings.txt")) File.WriteAllText(to, File.ReadAllText(from).Replace("127.0.0.1:8765/", $"127.0.0.1:{port}/"));
			else File.Copy(from, to);
		}
		foreach (var f in Directory.GetFiles(srv, "*", SearchOption.AllDirectories)) Copy(f, srv, dir);
		// A null value deletes the file, so the server answers that path with an error instead.
		foreach (var (k, v) in files) { if (v == null) File.Delete(Path.Combine(dir, k)); else File.WriteAllText(Path.Combine(dir, k), v); }
		// Resources are copied with the same rewrite, so the Player started with PLAYER_RESOURCES
		// talks to this server rather than the shared one.
		foreach (var f in Directory.GetFiles(Path.Combine(src, "Resources"), "*", SearchOption.AllDirectories)) Copy(f, src, bin);
		var server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory {dir}") { RedirectStandardError = true });
		// python's http.server writes a line per request to stderr, which becomes the request log
		// read by Gets.
		var log = server.StandardError.ReadToEndAsync();
		// Waits up to about 5 seconds (100 tries of 50 ms) for the server to accept connections.
		for (int i = 0; i < 100; i++) { try { using var c = new TcpClient(); c.Connect("127.0.0.1", port); break; } catch { Thread.Sleep(50); } }
		var psi = new ProcessStartInfo("dotnet", [Path.Combine(src, "Player.dll")]) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		psi.Environment["PLAYER_DATA"] = data ?? Play.NewData();
		psi.Environment["PLAYER_RESOURCES"] = Path.Combine(bin, "Resources");
		psi.Environment["LANG"] = psi.Environment["LC_ALL"] = "en_US.UTF-8";
		using var p = Process.Start(psi);
		var err = p.StandardError.ReadToEndAsync();
		var o = "";
		foreach (var phase in commands.Split('|'))
		{
			// between runs before every phase except the first.
			if (o != "") between(dir);
			p.StandardInput.Write(phase.Replace(";", "\n") + "\n#sync\n"); p.StandardInput.Flush();
			for (string line; (line = p.StandardOutput.ReadLine()) != "> #sync";) o += line + "\n";
		}
		// Closing stdin ends the session. The server is killed before its log is read, so the log
		// is complete.
		p.StandardInput.Close(); p.WaitForExit();
		server.Kill(); server.WaitForExit();
		return (o + err.Result, log.Result);
	}

	/// <summary>
	/// Counts the logged requests whose path starts with the given text; "images/" matches any file
	/// under images.
	/// </summary>
	static int Gets(string log, string file) => log.Split('\n').Count(s => s.Contains("GET /" + file));

	static string Start(int level) => "click Button_PlayNow;click 01.First Steps;click Button_Level_" + level.ToString("000") + ";";
	/// <summary>
	/// Plays levels from to to inclusive by their solutions, with Next after each; Chain(10, 10)
	/// plays level 10 alone.
	/// </summary>
	static string Chain(int from, int to) => string.Concat(Enumerable.Range(from, to - from + 1).Select(n => Moves(n) + "wait 2;click Button_Next;wait 1;"));
	/// <summary>
	/// Takes the text from the last listing of the pack name up to the next "- Button" entry, or to
	/// the end when there is none, and looks for the locked mark there.
	/// </summary>
	static bool Locked(string o, string pack)
	{
		var t = o[o.LastIndexOf("Text_PackName: " + pack)..];
		return t[..(t.IndexOf("- Button") is var j and > 0 ? j : t.Length)].Contains("(locked)");
	}
	/// <summary>
	/// Element i + 1 holds what followed the i-th echo of cmd.
	/// </summary>
	static string[] Segments(string o, string cmd) => o.Split("> " + cmd);

	[Fact]
	public void SettingsErrorRetriesEachSecondInvitesFallBack()
	{
		// With settings missing, the 10 seconds of waiting give roughly one request per second;
		// the range allows for timing. Invites fall back to built-in text.
		var (o, log) = Variant(new() { ["settings.json"] = null, ["inviteTexts.json"] = null }, Boot + "wait 4;click Button_Invite");
		Assert.InRange(Gets(log, "settings.json"), 9, 13);
		Assert.Contains("[post] invite Play this puzzle with me", o);
		Assert.Contains("Popup_Alert", Play.After(o, "wait 4"));
	}

	[Fact]
	public void SettingsInMaintenanceRetryEachMinute()
	{
		// About 124 seconds of session at one request per minute gives exactly 3 requests, and the
		// store still reports no connection.
		var (o, log) = Variant(new() { ["settings.json"] = "{\"DownForMaintenance\":1}" }, Boot + "wait 118;click Button_PlayNow;click Button_GetMoreHints");
		Assert.Equal(3, Gets(log, "settings.json"));
		Assert.Contains("No Internet", Play.After(o, "click Button_GetMoreHints"));
	}

	[Fact]
	public void SettingsArriveOnceP1P2UnlockServerInvites()
	{
		// Two keys are added to the shipped settings by cutting off the closing brace. They unlock
		// packs 02 and 03 but not 04, and the server invite text replaces the built-in one.
		var (o, log) = Variant(new() { ["settings.json"] = Shipped.TrimEnd()[..^1] + ",\"P1UL\":1,\"P2UL\":1}", ["inviteTexts.json"] = "{\"title\":\"Server invite\",\"message\":\"Hi\"}" },
			Boot + "click Button_Invite;wait 5;click Button_PlayNow");
		Assert.Equal(1, Gets(log, "settings.json"));
		Assert.Contains("[post] invite Server invite: Hi", o);
		Assert.Contains("$4.99", o);
		Assert.False(Locked(o, "02.") || Locked(o, "03."));
		Assert.True(Locked(o, "04."));
	}

	[Fact]
	public void FirstInstallRetryAlertShowsUntilSettingsCome()
	{
		// The first phase runs with no settings and shows the alert (at[2]). Between the phases
		// the shipped file is restored, so after wait 2 the alert is gone (at[3]) and the store
		// shows prices (at[5]).
		var o = Variant(new() { ["settings.json"] = null }, Boot + "wait 4|wait 2;click Button_PlayNow;click Button_GetMoreHints", null, dir => File.WriteAllText(Path.Combine(dir, "settings.json"), Shipped)).o;
		var at = o.Split("\n> ");
		Assert.Contains("No Internet Connection", at[2]);
		Assert.DoesNotContain("Popup_Alert", at[3]);
		Assert.Contains("$0.99", at[5]);
	}

	[Fact]
	public void FirstInstallGrantsNoAdsAndPacksOnce()
	{
		// Turns on both first-install grants in the settings.
		var grant = new Dictionary<string, string> { ["settings.json"] = Shipped.Replace("\"FirstInstallAndroid\":{\"NoAds\":false,\"Packs\":false}", "\"FirstInstallAndroid\":{\"NoAds\":true,\"Packs\":true}") };
		var (o, _) = Variant(grant, Boot + Start(1) + Chain(1, 1) + "click Button_Back;click Button_Back");
		Assert.False(Locked(o, "12."));
		Assert.DoesNotContain("[ad]", o);
		var data = Play.NewData();
		// A data folder that has already run once against the shared server, with grants off, does
		// not get the grant on a later run.
		Play.Run("", Boot, data);
		Assert.True(Locked(Variant(grant, Boot + "click Button_PlayNow", data).o, "12."));
	}

	[Fact]
	public void AdsOnNextAndLeavingOncePerIntervalBannerWithLevelEnd()
	{
		// Six solved levels give six Next clicks and so seven segments. A banner shows before each
		// Next and is removed after it, and an interstitial follows only the fifth Next.
		var o = Play.Run("", Boot + Start(1) + Chain(1, 6) + "click Button_Back");
		var next = Segments(o, "click Button_Next");
		Assert.Equal(7, next.Length);
		for (int i = 0; i < 6; i++)
		{
			Assert.Contains("[ad] AdMob banner SmartBanner", next[i]);
			Assert.Contains("banner removed", next[i + 1]);
			Assert.Equal(i == 4, next[i + 1].Contains("interstitial"));
		}
		// Leaving a level while offline shows no interstitial; the next leave, back online, shows
		// one.
		var off = Segments(Play.Run("", Boot + Start(1) + "network off;click Button_Back;network on;click Button_Level_001;click Button_Back"), "click Button_Back");
		Assert.DoesNotContain("interstitial", off[1]);
		Assert.Contains("[ad] Chartboost interstitial", off[2]);
		// An unknown ad system listed first is skipped in favour of the next one; the V4C entry is
		// removed as well.
		var unknown = Shipped.Replace("\"Interstitials\":[\"Chartboost\"", "\"Interstitials\":[\"Unknown\",\"Chartboost\"").Replace(",\"V4C\":[]", "");
		Assert.Contains("[ad] Chartboost interstitial", Play.After(Variant(new() { ["settings.json"] = unknown }, Boot + Start(1) + "click Button_Back").o, "click Button_Back"));
	}

	[Fact]
	public void AdManagerGuiButtonsAct()
	{
		// The +AdManagerGUI argument enables the gui commands used here.
		var o = Play.Run("+AdManagerGUI", Boot + "gui Show Interstitial;gui Show Bottom Banner;gui Hide Banner;gui Show Video;gui Show V4C");
		Assert.Contains("[ad] Chartboost interstitial", Play.After(o, "gui Show Interstitial"));
		Assert.Contains("[ad] AdMob banner SmartBanner", Play.After(o, "gui Show Bottom Banner"));
		Assert.Contains("[ad] AdMob banner removed", Play.After(o, "gui Hide Banner"));
		Assert.DoesNotContain("Exception", o);
	}

	[Fact]
	public void MetricsReachGameAnalytics()
	{
		var data = Play.NewData();
		var o = Play.Run("", Boot + "click Button_Invite;" + Start(1) + "click Button_Refresh;" + string.Concat(Enumerable.Repeat("swipe right;swipe left;", 4)) + "swipe up;wait 2;click Button_Again;wait 1;click Button_Hints;wait 2;click Button_PostFb;wait 2", data);
		foreach (var e in new[] { "Invite:Show", "Level:Start", "Level:Restart", "Level:Hint", "Level:Fail", "Level:Complete", "Post:" }) Assert.Contains("event_id=" + e, o);
		// Collects the Session:Start ids of two runs that share one data folder. Every id differs,
		// but their low 32 bits are the same.
		var ids = (o + Play.Run("", "", data)).Split('\n').Where(l => l.Contains("Session:Start")).Select(l => long.Parse(l.Split('=', ' ')[3])).ToList();
		Assert.Equal(ids.Count, ids.Distinct().Count());
		Assert.Single(ids.Select(i => i & 0xFFFFFFFF).Distinct());
	}

	[Fact]
	public void RateUsAfterLevelTenAtBestFourHoursAfterInstall()
	{
		var data = Play.NewData();
		var first = Play.Run("", Boot + Start(1) + Chain(1, 10), data);
		// Installed just now, so ten levels bring no prompt.
		Assert.DoesNotContain("Rate Us", first);
		var prefs = Path.Combine(data, "PlayerPrefs.json");
		var d = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(prefs));
		// Stored prefs are [type, value] pairs; moving FirstInstall back 5 hours makes the next
		// run eligible.
		d["FirstInstall"] = ["string", DateTime.Now.AddHours(-5).Ticks.ToString()];
		File.WriteAllText(prefs, JsonSerializer.Serialize(d));
		string Again(string answer, string then, string dir) => Play.Run("", Boot + Start(10) + Chain(10, 10) + "click " + answer + ";" + then, dir);
		// Each answer gets its own copy of the prefs, so all three start from the same state.
		string Copy() { var c = Play.NewData(); File.Copy(prefs, Path.Combine(c, "PlayerPrefs.json")); return c; }
		var yes = Again("Yes, rate it now", "", Copy());
		Assert.Contains("Rate Us", Play.After(yes, "click Button_Next"));
		Assert.Contains("[url] market://details?id=example.studio.puzzle", Play.After(yes, "click Yes"));
		Assert.Contains("[email] to support@studio.example", Again("No, send feedback", "", Copy()));
		var later = Copy();
		// After Later, neither playing level 10 again in the same session nor a new run with that
		// data shows the prompt.
		var o = Again("Later", "click Button_Back;click Button_Level_010;" + Chain(10, 10), later);
		Assert.DoesNotContain("Popup_Alert", Play.After(o, "click Later"));
		Assert.DoesNotContain("Rate Us", Play.After(o, "click Button_Back"));
		Assert.DoesNotContain("Rate Us", Again("Later", "", later));
	}

	[Fact]
	public void CrossPromotionListRewardInstallAndPopup()
	{
		// Five returns from level 1 to the pack screen are followed by the cross-promotion popup.
		// Install and earn then rewards hints, which show as +15 on the next level.
		var (o, log) = Variant(new(), Boot + "click Button_PlayNow;click 01.First Steps;" + string.Concat(Enumerable.Repeat("click Button_Level_001;click Button_Back;", 5))
			+ "click Install and earn;click Button_Close;click Button_Level_001;click Button_Back;click Button_Back;click Button_Back;click Button_MoreGames;click Install");
		Assert.Contains("Game_Description: Drift the tiles into rows of one colour.", o);
		var backs = Segments(o, "click Button_Back");
		// The popup follows the fifth Back, before the next command, and none of the four Backs
		// before it.
		Assert.Contains("== Popup_CrossPromote ==", backs[5].Split("\n> ")[0]);
		Assert.DoesNotContain("Popup_CrossPromote", string.Concat(backs.Skip(1).Take(4)));
		Assert.Contains("[url] market://details?id=example.studio.blockgarden\n[analytics] GA_Event event_id=CrossPromote:Install:blockgarden", Play.After(o, "click Install and earn"));
		Assert.Contains("+15", Play.After(o, "click Button_Level_001"));
		Assert.Contains("[url] market://details?id=example.studio.blockgarden", Play.After(o, "click Install"));
		// At least two requests under images/ reach the server.
		Assert.True(Gets(log, "images/") >= 2);
	}

	[Theory]
	[InlineData(119, false, false)]
	[InlineData(121, false, true)]
	[InlineData(121, true, false)]
	public void InterstitialOncePerAdMinNeverWithNoAds(int secondsAgo, bool noAds, bool shown)
	{
		// Runs the Player in-process against the shared server, then sets the time of the last
		// interstitial and the no-ads flag directly. An interstitial shows only past 120 seconds
		// and never with no-ads; Reset clears in-process state afterwards.
		Play.Server();
		Player.Host.Boot(["+AdManagerGUI"], Play.NewData());
		Player.Host.Run("wait 6");
		AdManager.instance.lastInterstitialDisplay = DateTime.Now.AddSeconds(-secondsAgo);
		AdManager.instance.noAds = noAds;
		Assert.Equal(shown, Player.Host.Run("gui Show Interstitial").Contains("interstitial"));
		Host.Reset();
	}

	/// <summary>
	/// Clears in-process state and gives saved prefs a new empty folder.
	/// </summary>
	static void Fresh()
	{
		Host.Reset();
		Host.PersistentDataPath = Play.NewData();
	}

	[Theory]
	[InlineData(3.9, -1, false, false)]
	[InlineData(4.1, -1, false, true)]
	[InlineData(100, 23.9, false, false)]
	[InlineData(100, 24.1, false, true)]
	[InlineData(100, -1, true, false)]
	public void RateUsTiming(double installedHoursAgo, double askedHoursAgo, bool reviewed, bool ask)
	{
		Fresh();
		Prefs.SetString("FirstInstall", DateTime.Now.AddHours(-installedHoursAgo).Ticks.ToString());
		if (askedHoursAgo >= 0) { Prefs.SetInt("showedAskForReview", 1); Prefs.SetString("RateUsLastTime", DateTime.Now.AddHours(-askedHoursAgo).Ticks.ToString()); }
		if (reviewed) Prefs.SetInt("reviewed", 1);
		new GameObject("ServerData").AddComponent<ServerData>();
		Assert.Equal(ask, RateUsManager.GetInstance().ShouldShowRateUs());
	}

	/// <summary>
	/// Makes every reward succeed so RewardGame can be tested on its own.
	/// </summary>
	class Rewarding : CrossPromote { public override bool GiveReward() => true; }

	[Fact]
	public void CrossPromotionRewardCountAndPopupEvery()
	{
		Fresh();
		Hashtable G(string n) => new() { ["name"] = n };
		var cp = new GameObject("b").AddComponent<Rewarding>();
		cp.gameSettings = new Hashtable { ["maxRewards"] = 2.0, ["popupEvery"] = 2.0 };
		cp.games = new ArrayList { G("a"), G("b"), G("c") };
		// With popupEvery 2 the popup comes on every second call.
		Assert.Equal(new[] { false, true, false, true }, Enumerable.Range(0, 4).Select(_ => cp.ShouldShowPopup()));
		Assert.True(cp.RewardGame(G("a")));
		// Each game is rewarded only once, and maxRewards 2 stops the third game. With no rewards
		// left the popup stops as well.
		Assert.False(cp.RewardGame(G("a")));
		Assert.True(cp.RewardGame(G("b")));
		Assert.False(cp.RewardGame(G("c")));
		Assert.Equal(0, cp.rewardsLeft);
		Assert.False(cp.ShouldShowPopup() || cp.ShouldShowPopup());
	}

	[Fact]
	public void ServerProductsAndAdListsParse()
	{
		var old = ServerData.settings;
		try
		{
			Fresh();
			// Parses the shipped settings into the static field, which the finally restores.
			ServerData.settings = (Hashtable)MiniJSON.jsonDecode(Shipped);
			var sd = new GameObject("ServerData").AddComponent<ServerData>();
			var hints = sd.GetHintPacksForSale();
			Assert.Equal(new long[] { 10, 25, 60, 150, 10000 }, hints.Select(h => h.getHints()));
			Assert.Equal(("hintpack1", 0.99f, "0.99"), (hints[0].getProductIdentifier(), hints[0].getFloatPrice(), hints[0].getPrice()));
			var packs = sd.GetLevelPacksForSale();
			Assert.Equal(12, packs.Count);
			Assert.Equal("levelpack11", sd.GetAllPacksProduct().getPackIds()[10]);
			Assert.Equal("removeads", sd.GetNoAdsForSale().getProductIdentifier());
			Assert.Equal(2f, sd.GetAdMinutes());
			ServerData.settings.Remove("AdMin");
			// With AdMin removed the value is still 2 minutes, the same as the shipped one.
			Assert.Equal(2f, sd.GetAdMinutes());
			var ads = new GameObject("Ads").AddComponent<ServerDataAdSettings>();
			Assert.Equal(new[] { "Chartboost", "AdMob" }, ads.GetAdSystems());
			ads.settings.Remove("V4C");
			Assert.Equal(new[] { "Chartboost", "AdMob" }, ads.GetAdSystems());
			// 120 seconds matches the 2 minutes from AdMin and the threshold in the interstitial
			// test.
			Assert.Equal(120, ads.adSeconds);
		}
		finally { ServerData.settings = old; Host.Reset(); }
	}
}
