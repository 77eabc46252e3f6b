// Store, purchases and the trial: played through the Player; the paid answer and the purchase rules in-process.
using System.Collections;
using System.Reflection;
using Prime31;
using UnityEngine;
using Xunit;
using H = UnityEngine.Host;

public class StoreTests
{
	/// <summary>
	/// Waits out the start screen, opens the pack list and lets it settle.
	/// </summary>
	const string ToPacks = "wait 6;click Button_PlayNow;wait 1";

	/// <summary>
	/// The pack file number starts at 0 and level starts at 1. The level is loaded from the pack's
	/// JSON into a Board and solved by AStarSolver, and the solver's moves are returned for use as
	/// swipes.
	/// </summary>
	static List<Board.Movement> Solve(int pack, int level)
	{
		var levels = (ArrayList)File.ReadAllText(Path.Combine(Play.Root, "Assets/Resources/LevelPacks/pack" + pack + ".unity.txt")).jsonDecode();
		var b = new Board();
		b.LoadHT((Hashtable)levels[level - 1]);
		var s = new GameObject("Solver").AddComponent<AStarSolver>();
		s.Solve(b);
		return s.solution;
	}

	/// <summary>
	/// Returns one "== name ==" block, up to the next header, the next echoed command or the end of
	/// the log, or "" if the block is absent. Where(x &gt; 0) skips the -1 of a missed IndexOf,
	/// e.g. j = -1, k = 120 and length 300 give end = 120.
	/// </summary>
	static string Panel(string o, string name)
	{
		int i = o.IndexOf("== " + name + " ==");
		if (i < 0) return "";
		int j = o.IndexOf("\n== ", i + 1), k = o.IndexOf("\n> ", i + 1);
		int end = new[] { j, k, o.Length }.Where(x => x > 0).Min();
		return o.Substring(i, end - i);
	}

	[Fact]
	public void TrialPlaysTenLevelsThenOffersThePackAndAllPacks()
	{
		var c = ToPacks + ";click 02.Warm Up;click Button_Trial;click Button_Level_001;";
		// Each of the ten trial levels is solved with the solver's moves, e.g. Up becomes "swipe
		// up", and then moved on with Next.
		for (int l = 1; l <= 10; l++) c += "wait 1;" + string.Concat(Solve(1, l).Select(m => "swipe " + m.ToString().ToLower() + ";")) + "wait 2;click Button_Next;";
		var data = Play.NewData();
		var o = Play.Run("", c + "wait 1;click Button_Close", data);
		var offer = Panel(Play.After(o, "wait 1"), "Popup_TrialComplete");
		Assert.Contains("Text_LevelAndNumber: Level 10", o);
		Assert.DoesNotContain("Level 11", o);
		Assert.Contains("Text_Right: $0.99", offer);
		Assert.Contains("Text_AllRight: $4.99", offer);
		var closed = Play.After(o, "click Button_Close");
		Assert.Contains("== Screen_LevelPacks ==", closed);
		Assert.DoesNotContain("Popup_TrialComplete", closed);
		Assert.DoesNotContain("Screen_InGame", closed);

		// A second run on the same data opens level 11, which shows the offer instead of the game;
		// both buys fail as unpaid and the pack keeps its "Try it" label.
		o = Play.Run("", ToPacks + ";click 02.Warm Up;click Button_Trial;click Button_Level_011;click Button_Buy;click Button_Level_011;click Button_BuyAll;click Button_Back", data);
		Assert.Contains("Text_AllRight: $4.99", Panel(Play.After(o, "click Button_Level_011"), "Popup_TrialComplete"));
		// The trailing newline keeps "click Button_Buy" from matching "click Button_BuyAll".
		Assert.Contains("[purchase] failed levelpack1 (unpaid)", Play.After(o, "click Button_Buy\n"));
		Assert.Contains("[purchase] failed allpacks (unpaid)", Play.After(o, "click Button_BuyAll"));
		Assert.DoesNotContain("Screen_InGame", Play.After(o, "click Button_Level_011"));
		Assert.Contains("Number_Levels: Try it", Play.After(o, "click Button_Back"));
	}

	[Fact]
	public void StoreListsHintPacksAndBuysUnpaidThroughPurchaser()
	{
		var o = Play.Run("", "wait 6;click Button_Store;click 25 Hints;click 25 Hints;click Button_Back;click Button_PlayNow;wait 1;click All Packs;click 02.Warm Up;click Button_Buy;click Button_GetMoreHints;network off;click Unlimited Hints");
		var store = Panel(Play.After(o, "click Button_Store"), "Screen_Store");
		foreach (var s in new[] { "10 Hints", "A few hints to get you going", "$0.99", "150 Hints", "Unlimited Hints", "Never run out of hints", "$9.99" }) Assert.Contains(s, store);
		// The hint pack is clicked twice, so the failure line must appear exactly twice.
		Assert.Equal(2, o.Split("[purchase] failed hintpack2 (unpaid)").Length - 1);
		Assert.Contains("== Screen_Main ==", Play.After(o, "click Button_Back"));
		Assert.Contains("[purchase] failed allpacks (unpaid)", Play.After(o, "click All Packs"));
		Assert.Contains("[purchase] failed levelpack1 (unpaid)", Play.After(o, "click Button_Buy\n"));
		Assert.Contains("Text_PackName: 02.Warm Up\n    Text_PackDescription: 3x3 Board, 3 Pawns, 1 Color\n    Number_Levels: Try it", o);
		Assert.Contains("Number_Hints: 10 Hints", Play.After(o, "click Button_GetMoreHints"));
		Assert.Contains("[alert] No Internet Connection", Play.After(o, "click Unlimited Hints"));
		// With the network off, the player gets an alert and no purchase is even attempted.
		Assert.DoesNotContain("[purchase]", Play.After(o, "click Unlimited Hints"));
	}

	[Fact]
	public void GetHintsPopupOffersHintPacksWhenHintsRunOut()
	{
		var c = ToPacks + ";click 01.First Steps;click Button_Level_001;";
		// left follows the expected hint balance, starting at 10. Each level clicks Hints once per
		// solver move, capped at left + 1, so the last click lands on an empty balance. If levels
		// need 4, 4 and 3 moves, left goes 6, 2, then -1 after three clicks.
		int left = 10;
		for (int l = 1; left >= 0; l++)
		{
			int n = Solve(0, l).Count;
			c += "wait 1;" + string.Concat(Enumerable.Repeat("click Button_Hints;", Math.Min(n, left + 1)));
			left -= n;
			// Next is clicked only while hints remain, so the script stops on the level where the
			// hints ran out.
			if (left >= 0) c += "wait 2;click Button_Next;";
		}
		var o = Play.Run("", c + "click Cancel;click Button_HintsPack_02;click Button_Hints;click Cancel;key Escape;click Button_Hints;click Cancel;click Button_Close");
		var popup = Panel(Play.After(o, "click Cancel"), "Popup_GetHints");
		foreach (var s in new[] { "_01] 10 Hints | $0.99", "_02] 25 Hints | $1.99", "_03] 60 Hints | $3.99", "_04] Unlimited | $9.99" }) Assert.Contains(s, popup);
		// The popup leaves out the 150-hint pack that the store lists.
		Assert.DoesNotContain("150", popup);
		var bought = Play.After(o, "click Button_HintsPack_02");
		Assert.Contains("[purchase] failed hintpack2 (unpaid)", bought);
		Assert.DoesNotContain("Popup_GetHints", bought.Substring(0, bought.IndexOf("\n> ")));
		Assert.Contains("Text_PackName: +0", bought);
		Assert.DoesNotContain("Popup_GetHints", Play.After(o, "key Escape").Split("\n> ")[0]);
		Assert.DoesNotContain("Popup_GetHints", Play.After(o, "click Button_Close"));
	}

	[Fact]
	public void RestorePurchasesFromSettingsRunsAsWritten()
	{
		Environment.SetEnvironmentVariable("PLAYER_LOG", "0");
		try
		{
			var o = Play.Run("", "wait 6;click Button_Settings;click Button_Restore");
			var after = Play.After(o, "click Button_Restore");
			Assert.Contains("== Screen_Settings ==", after);
			Assert.DoesNotContain("[alert]", after);
			Assert.Contains("Purchaser Restoring Transactions", o);
		}
		finally { Environment.SetEnvironmentVariable("PLAYER_LOG", null); }
	}

	static void Boot(string data)
	{
		// Clears every public static field of GoogleIABManager, which includes the purchase
		// events, so handlers from an earlier boot are dropped.
		foreach (var f in typeof(GoogleIABManager).GetFields()) f.SetValue(null, null);
		ServerData.settings = null;
		ServerData.ready = false;
		Play.Server();
		Player.Host.Boot([], data);
	}

	[Fact]
	public void PaidAnswerUnlocksAddsHintsRemovesAdsAndRefreshesPackSelect()
	{
		var data = Play.NewData();
		Boot(data);
		Player.Host.Run("wait 6");
		Player.Host.Run("click Button_PlayNow");
		Assert.Contains("Number_Levels: Try it", Player.Host.Run("wait 1"));
		// The hint balance is saved here so later purchases can be compared with it.
		int hints = ServerData.instance.GetHints();
		var packs = PackManager.GetInstance().levelPacks;

		// Raises the store's success event directly; levelpack1 unlocks only packs[1], also turns
		// on noAds and leaves hints unchanged.
		GoogleIABManager.purchaseSucceededEvent(new GooglePurchase { productId = "levelpack1" });
		var o = Player.Host.Run("wait 1");
		Assert.False(packs[1].IsLocked());
		Assert.True(packs[2].IsLocked());
		Assert.Contains("Text_PackName: 02.Warm Up\n    Text_PackDescription: 3x3 Board, 3 Pawns, 1 Color\n    Number_Levels: 0/25", o);
		Assert.True(AdManager.instance.noAds);
		Assert.Equal(hints, ServerData.instance.GetHints());
		Assert.Equal(1, Purchaser.GetNumberOfPurchases());

		GoogleIABManager.purchaseSucceededEvent(new GooglePurchase { productId = "allpacks" });
		o = Player.Host.Run("wait 1");
		Assert.All(packs, p => Assert.False(p.IsLocked()));
		Assert.DoesNotContain("Try it", o);
		Assert.DoesNotContain("All Packs", o);
		Assert.True(Purchaser.GetInstance().HasPurchased("allpacks"));

		GoogleIABManager.purchaseSucceededEvent(new GooglePurchase { productId = "hintpack2" });
		Player.Host.Run("wait 1");
		// hintpack2 adds 25 hints, while unlimitedhints sets the balance to 10000 instead of
		// adding.
		Assert.Equal(hints + 25, ServerData.instance.GetHints());
		GoogleIABManager.purchaseSucceededEvent(new GooglePurchase { productId = "unlimitedhints" });
		Player.Host.Run("wait 1");
		Assert.Equal(10000, ServerData.instance.GetHints());
		Assert.Equal(4, Purchaser.GetNumberOfPurchases());
		Player.Host.Run("quit");

		// A reboot on the same data must still show every pack unlocked.
		Boot(data);
		Player.Host.Run("wait 6");
		o = Player.Host.Run("click Button_PlayNow") + Player.Host.Run("wait 1");
		Assert.DoesNotContain("All Packs", o);
		Assert.DoesNotContain("Try it", o);
		Player.Host.Run("quit");
	}

	[Fact]
	public void BuyingBeforeSettingsArriveAlertsBuyPackNoInternet()
	{
		var local = LocalSettings.GetSettings();
		var url = local["SettingsURL"];
		// This URL never answers, so the settings never arrive, as the ready check below confirms.
		local["SettingsURL"] = "http://127.0.0.1:9/settings.json";
		try
		{
			Boot(Play.NewData());
			Player.Host.Run("wait 4");
			Player.Host.Run("click Button_PlayNow");
			Player.Host.Run("wait 4");
			Assert.False(ServerData.ready);
			Player.Host.Run("click 02.Warm Up");
			var o = Player.Host.Run("click Button_Buy");
			Assert.Contains("[alert] Buy Pack", o);
			Assert.DoesNotContain("[purchase]", o);
			Assert.Contains("[alert] No Internet Connection", Player.Host.Run("click Button_GetMoreHints"));
			Player.Host.Run("quit");
		}
		finally { local["SettingsURL"] = url; }
	}

	/// <summary>
	/// Clears the cached private product lists through reflection so they are rebuilt from the new
	/// settings, and reuses the live ServerData instance if there is one.
	/// </summary>
	static ServerData Settings(Hashtable settings, bool ready)
	{
		foreach (var n in new[] { "levelPacksForSale", "hintPacksForSale", "salePacks", "noAdsProduct" })
			typeof(ServerData).GetField(n, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		ServerData.settings = settings;
		ServerData.ready = ready;
		return ServerData.instance ? ServerData.instance : new GameObject("ServerData").AddComponent<ServerData>();
	}

	static Hashtable ServerSettings() => (Hashtable)File.ReadAllText(Path.Combine(Play.Root, "stubs/server/settings.json")).jsonDecode();

	[Fact]
	public void ServerDataProductListsAllPacksProductAndPackPrices()
	{
		H.Reset();
		H.PersistentDataPath = Play.NewData();
		var pack = new LevelPack(File.ReadAllText(Path.Combine(Play.Root, "Assets/Resources/LevelPacks/pack3.unity.txt"))) { bundleIdentifier = "levelpack3" };
		var sd = Settings(new Hashtable(), false);
		// With the settings cleared, the product lists are null and the pack's price is -1.
		ServerData.settings = null;
		Assert.Null(sd.GetLevelPacksForSale());
		Assert.Null(sd.GetAllPacksProduct());
		Assert.Equal(-1f, pack.GetPrice());

		var all = ServerSettings();
		// Without SaleAndroid the all-packs product is missing, so only 11 packs are for sale;
		// with it there are 12.
		all.Remove("SaleAndroid");
		Settings(all, true);
		Assert.Equal(11, sd.GetLevelPacksForSale().Count);
		Assert.Null(sd.GetAllPacksProduct());
		Assert.Null(sd.GetSalePacks());

		Settings(ServerSettings(), true);
		Assert.Equal(12, sd.GetLevelPacksForSale().Count);
		var allPacks = sd.GetAllPacksProduct();
		Assert.Equal("allpacks", allPacks.getProductIdentifier());
		Assert.Equal("4.99", allPacks.getPrice());
		Assert.Equal(Enumerable.Range(1, 11).Select(i => "levelpack" + i), allPacks.getPackIds());
		// The sale list must hold the very same product object, not a copy.
		Assert.Same(allPacks.product, sd.GetSalePacks()["allpacks"]);
		var hints = sd.GetHintPacksForSale();
		Assert.Equal(new long[] { 10, 25, 60, 150, 10000 }, hints.Select(h => h.getHints()));
		Assert.Equal("$1.99", hints[1].formattedPrice);
		Assert.Equal(0.99f, pack.GetPrice());
		// The price is looked up by bundleIdentifier, and an unknown or null id gives -1.
		pack.bundleIdentifier = "levelpack99";
		Assert.Equal(-1f, pack.GetPrice());
		pack.bundleIdentifier = null;
		Assert.Equal(-1f, pack.GetPrice());
	}

	[Fact]
	public void SaleOfferShowsDollarUntilSettingsArriveThenThePrice()
	{
		H.Reset();
		H.PersistentDataPath = Play.NewData();
		var sd = Settings(ServerSettings(), false);
		var item = Player.Scenes.PackItem(true).AddComponent<SalePackItem>();
		item.LoadPack(sd.GetSalePacks()["allpacks"]);
		var price = item.transform.Find("Number_Levels").GetComponent<SpriteText>();
		// Before the settings arrive the item shows only "$".
		Assert.Equal("$", price.Text);
		ServerData.ready = true;
		ServerData.onReceiveSettings();
		Assert.Equal("$4.99", price.Text);
		// Once the settings have arrived, the item must have taken itself off the callback; ?. and
		// ?? cover the case where no subscribers remain.
		Assert.DoesNotContain(item, ServerData.onReceiveSettings?.GetInvocationList().Select(d => d.Target) ?? []);
	}
}
