// The play loop as a player goes through it in the Player: menus, packs, levels, boards, level ends, hints.
using UnityEngine;
using Xunit;

public class PlayTests
{
	/// <summary>
	/// Shared start of most scripts: a wait of 6 comes before any click, then the play button leads
	/// to the pack list.
	/// </summary>
	const string Start = "wait 6;click Button_PlayNow;";
	/// <summary>
	/// Five commands in all, so in a transcript split by Steps the first full screen of level 1
	/// sits at index 5.
	/// </summary>
	const string Level1 = Start + "click 01.First Steps;click Button_Level_001;wait 1;";
	/// <summary>
	/// Two moves that leave level 1's pawns where they were: RightArrow turns the bottom row R. R.
	/// .. into .. R. R. and LeftArrow turns it back, while the move counter still rises by two.
	/// </summary>
	const string Waste = "key RightArrow;key LeftArrow;";

	/// <summary>
	/// Splits at each echoed command. Index i holds the i-th command with what it printed, index 0
	/// holds what came before the first command, and the last element is the quit that Play.Run
	/// appends.
	/// </summary>
	static string[] Steps(string o) => o.Split("\n> ");

	static string Repeat(string cmds, int n) => string.Concat(Enumerable.Repeat(cmds, n));

	static string NoServer(string commands)
	{
		var old = Environment.GetEnvironmentVariable("http_proxy");
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
		try { return Play.Run("", commands, server: false); }
		finally { Environment.SetEnvironmentVariable("http_proxy", old); }
	}

	[Fact]
	public void MainMenuButtonsOpenTheirScreens()
	{
		// Indexes follow the command order: s[2] is the play button, s[6] the store, s[8] the
		// more-games button, s[9] its close and s[10] the invite.
		var s = Steps(Play.Run("", "wait 6;click Button_PlayNow;click Button_Back;click Button_Settings;click Button_Back;click Button_Store;click Button_Back;click Button_MoreGames;click Button_Close;click Button_Invite"));
		Assert.StartsWith("== Screen_LevelPacks ==", s[2].Split('\n')[1]);
		Assert.Contains("== Screen_Main ==", s[3]);
		Assert.StartsWith("== Screen_Settings ==", s[4].Split('\n')[1]);
		Assert.Contains("== Screen_Store ==", s[6]);
		Assert.Contains("10 Hints", s[6]);
		Assert.Contains("== Popup_CrossPromote ==", s[8]);
		Assert.Contains("Install and earn", s[8]);
		Assert.DoesNotContain("Popup_CrossPromote", s[9]);
		Assert.Contains("[post] invite", s[10]);
		// With no reachable server the store does not open: the alert is printed and the main
		// screen stays.
		var off = Steps(NoServer("wait 6;click Button_Store"));
		Assert.Contains("[alert] No Internet Connection", off[2]);
		Assert.Contains("== Screen_Main ==", off[2]);
		Assert.DoesNotContain("Screen_Store", off[2]);
	}

	[Fact]
	public void PackSelectListsTwelvePacksAndGuardsTheLockedOnes()
	{
		// s[3] to s[9] go through the locked second pack: its try popup, closing it, a failed
		// purchase, then the trial that opens it, back to the list, and the free first pack.
		var s = Steps(Play.Run("", Start + "click 02.Warm Up;click Button_Close;click 02.Warm Up;click Button_Buy;click 02.Warm Up;click Button_Trial;click Button_Back;click 01.First Steps;click Button_Back;click Button_Back"));
		// n occurrences of the marker split the text into n + 1 pieces, hence the minus one.
		Assert.Equal(12, s[2].Split("- Button_Pack_01").Length - 1);
		// The free first pack shows its completed count; the last pack shows Try it and a locked
		// mark.
		Assert.Contains("Text_PackName: 01.First Steps\n    Text_PackDescription: 3x3 Board, 2 Pawns, 1 Color\n    Number_Levels: 0/25\n    [Button]\n  -", s[2]);
		Assert.Contains("Text_PackName: 12.Grand Master\n    Text_PackDescription: 5x5 Board, 4 Pawns, 4 Colors\n    Number_Levels: Try it\n    [Button]\n    (locked)", s[2]);
		Assert.Contains("== Popup_TryPack_01 ==", s[3]);
		Assert.DoesNotContain("Popup_TryPack_01", s[4]);
		Assert.Contains("[purchase] failed levelpack1", s[6]);
		Assert.Contains("== Screen_Pack ==\n  Text_PackName: 02.Warm Up", s[8]);
		Assert.Contains("== Screen_LevelPacks ==", s[9]);
		Assert.Contains("== Screen_Pack ==\n  Text_PackName: 01.First Steps", s[10]);
		Assert.Contains("== Screen_Main ==", s[12]);
	}

	[Fact]
	public void LevelSelectShowsNumbersStarsAndLocks()
	{
		// Clicking locked level 2 first leaves the pack screen in place (s[4]). Solving level 1
		// with one UpArrow then earns three stars and unlocks level 2 but not level 3 (s[9]).
		var s = Steps(Play.Run("", Start + "click 01.First Steps;click Button_Level_002;click Button_Level_001;wait 1;key UpArrow;wait 2;click Button_Back;click Button_Back"));
		Assert.Contains("Text_PackName: 01.First Steps", s[3]);
		Assert.Contains("[Button_Level_001] 1 | stars ---\n", s[3]);
		Assert.Contains("[Button_Level_025] 25 | (locked)\n", s[3]);
		Assert.StartsWith("== Screen_Pack ==", s[4].Split('\n')[1]);
		Assert.Contains("== Screen_InGame ==", s[5]);
		Assert.Contains("[Button_Level_001] 1 | stars ***\n    [Button_Level_002] 2 | stars ---\n    [Button_Level_003] 3 | (locked)", s[9]);
		Assert.Contains("Number_Levels: 1/25", s[10]);
	}

	[Fact]
	public void PlayingABoardMovesCountsRestartsAndGoesBack()
	{
		// s[6] is a DownArrow that brings up the tutorial popup while the count stays 0/8, and
		// s[10] is the refresh button that resets to 0/8. The hints tutorial is absent after the
		// second R in a row (s[12]), appears after the third (s[13]), and is absent again at s[14]
		// and s[19].
		var s = Steps(Play.Run("", Level1 + "key DownArrow;swipe right;key R;swipe right;click Button_Refresh;key R;key R;key R;wait 3;key R;key R;key R;key R;key R;key UpArrow;wait 3;click Button_Back"));
		Assert.Contains("Text_LevelAndNumber: Level 1\n  Text_Best: Best 1\n  Text_Current: moves 0/8\n  Text_PackName: +10?", s[5]);
		Assert.Contains("    .. .. ..\n    .r .r ##\n    R. R. ..\n  colours: r=red", s[5]);
		Assert.Contains("== Popup_Tutorial ==", s[6]);
		Assert.Contains("moves 0/8", s[6]);
		Assert.Contains("moves 1/8", s[7]);
		Assert.Contains("    .r .r ##\n    .. R. R.", s[7]);
		Assert.DoesNotContain("Popup_Tutorial", s[7]);
		Assert.Contains("    R. R. ..", s[8]);
		Assert.Contains("moves 0/8", s[8]);
		Assert.Contains("moves 1/8", s[9]);
		Assert.Contains("moves 0/8", s[10]);
		Assert.DoesNotContain("Popup_HintsTutorial", s[12]);
		Assert.Contains("== Popup_HintsTutorial ==", s[13]);
		Assert.DoesNotContain("Popup_HintsTutorial", s[14] + s[19]);
		Assert.Contains("== Screen_Pack ==", s[22]);
		// Second session: colour-blind mode is toggled in settings, then the trial of pack 03
		// opens its first level at cb[9]. The colour legend there gains numbers and labels 1 and 2
		// appear, which the normal level view at s[5] lacks.
		var cb = Steps(Play.Run("", "wait 6;click Button_Settings;click Toggle_ColorBlind;click Button_Back;click Button_PlayNow;click 03.Getting Wider;click Button_Trial;click Button_Level_001;wait 1"));
		Assert.Contains("colours: r=red (1), b=blue (2)", cb[9]);
		Assert.Contains("Text_LevelAndNumber: 1\n  Text_LevelAndNumber: 2\n", cb[9]);
		Assert.DoesNotContain("Text_LevelAndNumber: 1\n", s[5]);
		Assert.DoesNotContain("Popup_Tutorial", cb[9]);
	}

	[Fact]
	public void FinishingALevelGivesStarsByMoves()
	{
		// s[6] is the locked next level. s[8] to s[15] are eight Waste keys, so the solving
		// UpArrow makes 9 moves against a maximum of 8 and earns no stars at s[17]. After each
		// Again, five moves give one star, three give two, and the single solving move gives three
		// and Perfect at s[32]; Next at s[33] opens level 2.
		var s = Steps(Play.Run("", Level1 + "click Button_NextLevel;click OK;" + Repeat(Waste, 4) + "key UpArrow;wait 2;click Button_Again;" + Repeat(Waste, 2) + "key UpArrow;wait 2;click Button_Again;" + Waste + "key UpArrow;wait 2;click Button_Again;key UpArrow;wait 2;click Button_Next;wait 1"));
		Assert.Contains("Text_Title: Level Locked", s[6]);
		Assert.Contains("moves 9/8", s[17]);
		Assert.Contains("Text_Title: Too Many Moves", s[17]);
		Assert.Contains("stars ---", s[17]);
		Assert.Contains("moves 0/8", s[18]);
		Assert.Contains("stars *--", s[24]);
		Assert.Contains("stars **-", s[29]);
		Assert.Contains("Text_Title: Perfect!", s[32]);
		Assert.Contains("stars ***", s[32]);
		Assert.Contains("Text_LevelAndNumber: Level 2", s[33]);
		Assert.DoesNotContain("Popup_LevelEnd", s[33]);
	}

	[Fact]
	public void TheLastLevelOfAPackEndsThePack()
	{
		// Solves every level of the first pack in this process to build a script that plays them
		// all; Reset clears in-process state first.
		UnityEngine.Host.Reset();
		var solver = new GameObject("solver").AddComponent<AStarSolver>();
		var pack = new LevelPack(0, (TextAsset)Resources.Load("LevelPacks/pack0.unity"));
		string cmds = Level1, last = "";
		for (int l = 1; l <= pack.numberOfLevels; l++)
		{
			var b = new Board();
			b.LoadHT(pack.GetLevel(l));
			solver.Solve(b);
			// last keeps the final level's moves so that level can be played again after
			// Button_ReplayPack.
			last = string.Concat(solver.solution.Select(m => "key " + m + "Arrow;")) + "wait 1;click Button_Next;";
			// After levels 9, 14, 19 and 24 (l % 5 == 4 and past 5) a close click follows Next.
			cmds += last + (l % 5 == 4 && l > 5 ? "click Button_Close;" : "");
		}
		var s = Steps(Play.Run("", cmds + "click Button_ReplayPack;click Button_Level_025;wait 1;" + last + "click Button_NextPack"));
		var end = s[Array.FindIndex(s, x => x.Contains("Popup_PackEnd"))];
		Assert.Contains("Text_LevelAndNumber: Level 25", end);
		Assert.Contains("[Button_ReplayPack]", end);
		Assert.Contains("[Button_Level_025] 25 | stars ***", s.First(x => x.StartsWith("click Button_ReplayPack\n")));
		// s[^1] is the appended quit, so s[^2] is the next-pack click, which returns to the pack
		// list with 25/25.
		Assert.Contains("== Screen_LevelPacks ==", s[^2]);
		Assert.Contains("Number_Levels: 25/25", s[^2]);
	}

	[Fact]
	public void HintsPlayTheSolverAndRunOut()
	{
		var spend = "click Button_Hints;wait 2;click Button_Again;";
		// Hints start at 10 (+10?). The first hint plays one solving move (1/8, pawns on goals,
		// +9?). After eight Waste moves a hint reports not enough moves left, and Restart clears
		// that. Nine more spends reach +0?, where the hint popup offers Invite. The invite adds 3,
		// three spends use them up, and the last hint opens the get-hints popup; s[^13] counts
		// back from the appended quit.
		var s = Steps(Play.Run("", Level1 + "click Button_Hints;wait 2;click Button_Again;" + Repeat(Waste, 4) + "click Button_Hints;click Button_Restart;" + Repeat(spend, 9) + "click Button_Hints;click Invite;" + Repeat(spend, 3) + "click Button_Hints"));
		Assert.Contains("moves 1/8", s[6]);
		Assert.Contains("Rr Rr ##", s[6]);
		Assert.Contains("+9?", s[6]);
		Assert.Contains("== Popup_StateUnsolvable ==\n  Text_Body: Not enough moves left", s[17]);
		Assert.Contains("moves 0/8", s[18]);
		Assert.DoesNotContain("Popup_StateUnsolvable", s[18]);
		Assert.Contains("+0?", s[^13]);
		Assert.Contains("[Button_0] Invite", s[^13]);
		Assert.Contains("[post] invite", s[^12]);
		Assert.Contains("+3?", s[^12]);
		Assert.Contains("== Popup_GetHints ==", s[^2]);
		// Offline, the same ten spends end at +0? and the hint button prints the no-connection
		// alert.
		var off = Steps(NoServer(Level1 + Repeat(spend, 10) + "click Button_Hints"));
		Assert.Contains("+0?", off[^2]);
		Assert.Contains("[alert] No Internet Connection", off[^2]);
	}

	[Fact]
	public void PawnsAreDrawnOnTheirCellsInTheirColours()
	{
		// Boots the Player inside this process so its objects can be inspected directly.
		Player.Host.Boot(new string[0], Play.NewData());
		foreach (var c in (Level1 + "key RightArrow;wait 1").Split(';')) Player.Host.Run(c);
		var game = Game.anInstance;
		var pawns = UnityEngine.Object.FindObjectsOfType<PawnRenderer>();
		Assert.Equal(2, pawns.Length);
		foreach (var p in pawns)
		{
			// Each pawn sits at the centre of its cell with y flipped; for example, cell (1, 2)
			// gives (1.5, -2.5). z is read back from the transform, so it is not checked.
			Assert.Equal(new Vector3(p.pawn.cell.x + 0.5f, -p.pawn.cell.y - 0.5f, p.transform.localPosition.z), p.transform.localPosition);
			Assert.Equal(Player.Scenes.Palette[p.pawn.color], p.GetComponent<PackedSprite>().Color);
			Assert.True(p.finishedTransition);
		}
		// After one RightArrow the two pawns, which start in columns 0 and 1, stand in columns 1
		// and 2.
		Assert.Equal(new[] { 1, 2 }, pawns.Select(p => p.pawn.cell.x).OrderBy(x => x));
		Player.Host.Run("quit");
	}
}
