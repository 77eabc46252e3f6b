// Server settings, first install, ads, metrics, rate-us and cross-promotion, run through the Player and their rules.
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	const string Boot = "wait 6;";
	static readonly string Shipped = File.ReadAllText(Path.Combine(Play.Root, "stubs", "server", "settings.json"));

	static string Moves(int pack, int level)
	{
		Host.Reset();
		var b = new Board();
		b.LoadHT(new LevelPack(0, (TextAsset)Resources.Load("LevelPacks/pack" + pack + ".unity")).GetLevel(level));
		var s = new GameObject("s").AddComponent<AStarSolver>();
		s.Solve(b);
		Host.Reset();
		return string.Concat(s.solution.Select(m => "swipe " + m.ToString().ToLower() + ";"));
	}

	static string Level(int n) => $"click Button_Level_{n:000};" + Moves(0, n) + "wait 2;";
	static string Levels(int to) => "click Button_PlayNow;click 01.First Steps;" + string.Concat(Enumerable.Range(1, to).Select(n => Level(n) + (n < to ? "click Button_Next;wait 1;click Button_Back;" : "")));

	/// Runs a copy of the Player whose bundled LocalSettings point at a server of its own over stubs/server's files with these
	/// replaced (null: left out); returns the transcript and that server's request log.
	static (string o, string log) Variant(Dictionary<string, string> files, string commands, string data = null, Action<string> between = null)
	{
		var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
		string dir = Directory.CreateTempSubdirectory("srv").FullName, bin = Directory.CreateTempSubdirectory("bin").FullName, src = AppContext.BaseDirectory;
		foreach (var f in Directory.GetFiles(Path.Combine(Play.Root, "stubs", "server"), "*", SearchOption.AllDirectories))
			Copy(f, Path.Combine(dir, Path.GetRelativePath(Path.Combine(Play.Root, "stubs", "server"), f)), port);
		foreach (var (k, v) in files) { if (v == null) File.Delete(Path.Combine(dir, k)); else File.WriteAllText(Path.Combine(dir, k), v); }
		foreach (var f in Directory.GetFiles(src, "Player.*").Concat(new[] { "Game.dll", "Stubs.dll", "System.IO.Hashing.dll" }.Select(n => Path.Combine(src, n))))
			File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
		foreach (var f in Directory.GetFiles(Path.Combine(src, "Resources"), "*", SearchOption.AllDirectories))
			Copy(f, Path.Combine(bin, Path.GetRelativePath(src, f)), port);
		var server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory {dir}") { RedirectStandardOutput = true, RedirectStandardError = true });
		var log = server.StandardError.ReadToEndAsync();
		for (int i = 0; i < 100; i++) { try { using var c = new TcpClient(); c.Connect("127.0.0.1", port); break; } catch { Thread.Sleep(50); } }
		var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		psi.ArgumentList.Add(Path.Combine(bin, "Player.dll"));
		psi.Environment["PLAYER_DATA"] = data ?? Play.NewData();
		psi.Environment["LANG"] = psi.Environment["LC_ALL"] = "en_US.UTF-8";
		using var p = Process.Start(psi);
		var err = p.StandardError.ReadToEndAsync();
		var o = "";
		foreach (var phase in commands.Split('|').SkipLast(1))
		{
			p.StandardInput.Write(phase.Replace(";", "\n") + "\n#sync\n");
			p.StandardInput.Flush();
			for (string line; (line = p.StandardOutput.ReadLine()) != "> #sync";) o += line + "\n";
			between(dir);
		}
		p.StandardInput.Write(commands.Split('|').Last().Replace(";", "\n") + "\nquit\n");
		p.StandardInput.Close();
		o += p.StandardOutput.ReadToEnd();
		p.WaitForExit();
		server.Kill();
		server.WaitForExit();
		return (o + err.Result, log.Result);
	}

	static void Copy(string from, string to, int port)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(to));
		if (from.EndsWith(".json") || from.EndsWith("LocalSettings.txt")) File.WriteAllText(to, File.ReadAllText(from).Replace("127.0.0.1:8765/", $"127.0.0.1:{port}/"));
		else File.Copy(from, to);
	}

	static int Gets(string log, string file) => log.Split('\n').Count(s => s.Contains("GET /" + file));
	static int Count(string o, string s) => o.Split(s).Length - 1;

	static string With(string extra) => Shipped.TrimEnd()[..^1] + "," + extra + "}";
	static string Start(int level) => "click Button_PlayNow;click 01.First Steps;click Button_Level_" + level.ToString("000") + ";";
	static string Chain(int from, int to) => string.Concat(Enumerable.Range(from, to - from + 1).Select(n => Moves(0, n) + "wait 2;click Button_Next;wait 1;"));
	static bool Locked(string o, string pack)
	{
		int i = o.LastIndexOf("Text_PackName: " + pack), j = o.IndexOf("- Button", i);
		return o.Substring(i, (j < 0 ? o.Length : j) - i).Contains("(locked)");
	}
	static string[] Segments(string o, string cmd) => o.Split("> " + cmd);

	[Fact]
	public void SettingsErrorRetriesEachSecondAndInviteTextsFallBack()
	{
		var (o, log) = Variant(new() { ["settings.json"] = null, ["inviteTexts.json"] = null }, Boot + "wait 4;click Button_Invite");
		Assert.InRange(Gets(log, "settings.json"), 9, 13);
		Assert.Equal(10, Gets(log, "inviteTexts.json"));
		Assert.Contains("[post] invite Play this puzzle with me", o);
		Assert.Contains("Popup_Alert", Play.After(o, "wait 4"));
	}

	[Fact]
	public void SettingsInMaintenanceRetryEachMinute()
	{
		var (o, log) = Variant(new() { ["settings.json"] = "{\"DownForMaintenance\":1}" }, Boot + "wait 118;click Button_PlayNow;click Button_GetMoreHints");
		Assert.Equal(3, Gets(log, "settings.json"));
		Assert.Contains("No Internet", Play.After(o, "click Button_GetMoreHints"));
	}

	[Fact]
	public void SettingsArriveOnceUnlockP1P2AndServerInviteTexts()
	{
		var (o, log) = Variant(new() { ["settings.json"] = With("\"P1UL\":1,\"P2UL\":1"), ["inviteTexts.json"] = "{\"title\":\"Server invite\",\"message\":\"Hi\"}" },
			Boot + "click Button_Invite;wait 5;click Button_PlayNow");
		Assert.Equal(1, Gets(log, "settings.json"));
		Assert.Contains("[post] invite Server invite: Hi", o);
		Assert.Contains("$4.99", o);
		Assert.False(Locked(o, "02.") || Locked(o, "03."));
		Assert.True(Locked(o, "04."));
		Assert.True(Locked(Play.Run("", Boot + "click Button_PlayNow"), "02."));
	}

	[Fact]
	public void FirstInstallRetryAlertShowsUntilSettingsCome()
	{
		var o = Variant(new() { ["settings.json"] = null }, Boot + "wait 4|wait 2;click Button_PlayNow;click Button_GetMoreHints", null, dir => File.WriteAllText(Path.Combine(dir, "settings.json"), Shipped)).o;
		var at = o.Split("\n> ");
		Assert.DoesNotContain("Popup_Alert", at[1]);
		Assert.Contains("No Internet Connection", at[2]);
		Assert.DoesNotContain("Popup_Alert", at[3]);
		Assert.Contains("$0.99", at[5]);
	}

	[Fact]
	public void FirstInstallGrantsNoAdsAndPacksOnce()
	{
		var grant = new Dictionary<string, string> { ["settings.json"] = Shipped.Replace("\"FirstInstallAndroid\":{\"NoAds\":false,\"Packs\":false}", "\"FirstInstallAndroid\":{\"NoAds\":true,\"Packs\":true}") };
		var (o, _) = Variant(grant, Boot + Start(1) + Chain(1, 1) + "click Button_Back;click Button_Back");
		Assert.False(Locked(o, "12."));
		Assert.DoesNotContain("[ad]", o);
		var data = Play.NewData();
		Play.Run("", Boot, data);
		Assert.True(Locked(Variant(grant, Boot + "click Button_PlayNow", data).o, "12."));
	}

	[Fact]
	public void InterstitialsOnNextAndLeavingAtMostOncePerIntervalBannerWithLevelEnd()
	{
		var o = Play.Run("", Boot + Start(1) + Chain(1, 6) + "click Button_Back");
		var next = Segments(o, "click Button_Next");
		Assert.Equal(7, next.Length);
		for (int i = 0; i < 6; i++)
		{
			Assert.Contains("[ad] AdMob banner SmartBanner", next[i]);
			Assert.Equal(i == 4 ? 1 : 0, Count(next[i + 1], "interstitial"));
		}
		Assert.True(Count(next[1], "banner removed") > 0);
		var off = Play.Run("", Boot + Start(1) + "network off;click Button_Back;network on;click Button_Level_001;click Button_Back");
		Assert.DoesNotContain("interstitial", Segments(off, "click Button_Back")[1]);
		Assert.Contains("[ad] Chartboost interstitial", Segments(off, "click Button_Back")[2]);
	}

	[Fact]
	public void AdManagerGuiButtonsAct()
	{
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
		var ids = (o + Play.Run("", "", data)).Split('\n').Where(l => l.Contains("Session:Start")).Select(l => long.Parse(l.Split("area=")[1].Split(' ')[0])).ToList();
		Assert.True(ids.Count >= 3 && ids.Distinct().Count() == ids.Count);
		Assert.Single(ids.Select(i => i & 0xFFFFFFFF).Distinct());
		Assert.Contains("GA_User android_id=", o);
	}

	[Fact]
	public void RateUsAfterLevelTenAtBestFourHoursAfterInstall()
	{
		var data = Play.NewData();
		var first = Play.Run("", Boot + Start(1) + Chain(1, 10), data);
		Assert.DoesNotContain("Rate Us", first);
		var prefs = Path.Combine(data, "PlayerPrefs.json");
		var d = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(prefs));
		d["FirstInstall"] = ["string", DateTime.Now.AddHours(-5).Ticks.ToString()];
		File.WriteAllText(prefs, JsonSerializer.Serialize(d));
		string Again(string answer, string then, string dir) => Play.Run("", Boot + Start(10) + Chain(10, 10) + "click " + answer + ";" + then, dir);
		string Copy() { var c = Play.NewData(); File.Copy(prefs, Path.Combine(c, "PlayerPrefs.json")); return c; }
		var yes = Again("Yes, rate it now", "", Copy());
		Assert.Contains("Rate Us", Play.After(yes, "click Button_Next"));
		Assert.Contains("[url] market://details?id=example.studio.puzzle", Play.After(yes, "click Yes"));
		Assert.Contains("[email] to support@studio.example", Again("No, send feedback", "", Copy()));
		var later = Copy();
		var o = Again("Later", "click Button_Back;click Button_Level_010;" + Chain(10, 10), later);
		Assert.DoesNotContain("Popup_Alert", Play.After(o, "click Later"));
		Assert.DoesNotContain("Rate Us", Play.After(o, "click Button_Back"));
		Assert.DoesNotContain("Rate Us", Again("Later", "", later));
	}

	[Fact]
	public void CrossPromotionListRewardInstallAndPopup()
	{
		var (o, log) = Variant(new(), Boot + "click Button_PlayNow;click 01.First Steps;" + string.Concat(Enumerable.Repeat("click Button_Level_001;click Button_Back;", 5))
			+ "click Install and earn;click Button_Close;click Button_Level_001;click Button_Back;click Button_Back;click Button_Back;click Button_MoreGames;click Install");
		Assert.Contains("Block Garden", o);
		Assert.Contains("Drift the tiles into rows of one colour.", o);
		var backs = Segments(o, "click Button_Back");
		Assert.Contains("== Popup_CrossPromote ==", backs[5].Split("\n> ")[0]);
		Assert.DoesNotContain("Popup_CrossPromote", string.Concat(backs.Skip(1).Take(4)));
		var reward = Play.After(o, "click Install and earn");
		Assert.Contains("[url] market://details?id=example.studio.blockgarden", reward);
		Assert.Contains("event_id=CrossPromote:Install:blockgarden", reward);
		Assert.Contains("+15", Play.After(o, "click Button_Level_001"));
		Assert.Contains("[url] market://details?id=example.studio.blockgarden", Play.After(o, "click Install"));
		Assert.True(Gets(log, "images/") >= 2);
	}
}
