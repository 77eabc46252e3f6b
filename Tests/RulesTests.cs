// The rules the play loop rests on: moves, solved boards, stars, locks, the shipped level packs and the solver (boards as rows of two-character cells: pawn, goal, or "##").
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;
using Mv = Board.Movement;

public class RulesTests
{
	/// <summary>
	/// The four moves Bfs tries from every state.
	/// </summary>
	static readonly Mv[] Moves = { Mv.Left, Mv.Right, Mv.Up, Mv.Down };

	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from a reset host and its
	/// own empty data folder.
	/// </summary>
	public RulesTests()
	{
		UnityEngine.Host.Reset();
		UnityEngine.Host.PersistentDataPath = Play.NewData();
	}

	/// <summary>
	/// Builds a board from rows of two-character cells: the first character is a pawn (RBGY), the
	/// second a goal (rbgy), '.' means none, and "##" is a block. Colour is the letter's position
	/// in its string. For example, "Rr .b B." gives width 3, 2 pawns, 2 colours and no blocks.
	/// </summary>
	static Board Make(params string[] rows)
	{
		var cells = new ArrayList();
		int pawns = 0, blocks = 0; var colors = new HashSet<char>();
		foreach (var row in rows)
		{
			var r = new ArrayList();
			foreach (var c in row.Split(' '))
			{
				var items = new ArrayList();
				if (c == "##") { items.Add(new Hashtable { ["itemType"] = "Block" }); blocks++; }
				else
				{
					// The goal is added before the pawn, so a cell such as "Rr" lists Goal then
					// Pawn.
					if (c[1] != '.') { items.Add(new Hashtable { ["itemType"] = "Goal", ["color"] = (long)"rbgy".IndexOf(c[1]) }); colors.Add(c[1]); }
					if (c[0] != '.') { items.Add(new Hashtable { ["itemType"] = "Pawn", ["color"] = (long)"RBGY".IndexOf(c[0]) }); pawns++; }
				}
				r.Add(items);
			}
			cells.Add(r);
		}
		var b = new Board();
		// Width comes from the first row only; numberOfColors counts distinct goal letters, not
		// pawn letters.
		b.LoadHT(new Hashtable { ["width"] = (long)cells.Cast<ArrayList>().First().Count, ["height"] = (long)rows.Length, ["numberOfPawns"] = (long)pawns, ["numberOfColors"] = (long)colors.Count, ["numberOfBlocks"] = (long)blocks, ["cells"] = cells });
		return b;
	}

	/// <summary>
	/// A new solver each call; the tests below show an empty list for a board that is already
	/// solved and null for an unsolvable one.
	/// </summary>
	static List<Mv> Solve(Board b)
	{
		var s = new GameObject("solver").AddComponent<AStarSolver>();
		s.Solve(b);
		return s.solution;
	}

	/// <summary>
	/// Breadth-first search over pawn signatures on a clone, used as the reference shortest length.
	/// It returns the depth of the first solved state, or -1 once every reachable state has been
	/// seen.
	/// </summary>
	static int Bfs(Board board)
	{
		var b = board.Clone();
		var seen = new HashSet<string> { b.ToPawnsSignature() };
		var layer = new List<string>(seen);
		for (int d = 0; layer.Count > 0; d++)
		{
			var next = new List<string>();
			foreach (var s in layer)
			{
				b.LoadPawnSignature(s);
				if (b.IsSolved()) return d;
				// The signature is reloaded before each move because Move changes the board; a
				// move that returns false adds nothing, and seen keeps states from being queued
				// twice.
				foreach (var m in Moves) { b.LoadPawnSignature(s); if (b.Move(m) && seen.Add(b.ToPawnsSignature())) next.Add(b.ToPawnsSignature()); }
			}
			layer = next;
		}
		return -1;
	}

	/// <summary>
	/// Rows are separated by '|'. A pawn stops at the wall or at a block, and pawns moving together
	/// each shift one cell, so ".. R. R." moving left becomes "R. R. ..".
	/// </summary>
	[Theory]
	[InlineData(Mv.Left, false, "R. R. .r", "R. R. .r")]
	[InlineData(Mv.Left, true, ".. R. R.", "R. R. ..")]
	[InlineData(Mv.Right, true, "R. .. ##", ".. R. ##")]
	[InlineData(Mv.Right, false, ".. R. ##", ".. R. ##")]
	[InlineData(Mv.Down, true, "R. B.|.. ##", ".. B.|R. ##")]
	[InlineData(Mv.Up, true, ".. ..|Rr Bb", "R. B.|.r .b")]
	public void MoveShiftsEveryPawnAtMostOneCell(Mv move, bool moved, string from, string to)
	{
		var b = Make(from.Split('|'));
		Assert.Equal(moved, b.Move(move));
		Assert.Equal(Make(to.Split('|')).ToPawnsSignature(), b.ToPawnsSignature());
		// The board counts as being in its initial state exactly when the move failed, and Restart
		// brings back the starting layout either way.
		Assert.Equal(!moved, b.InInitialState());
		b.Restart();
		Assert.Equal(Make(from.Split('|')).ToPawnsSignature(), b.ToPawnsSignature());
		Assert.True(b.InInitialState());
	}

	[Fact]
	public void SolvedOnlyWhenEveryGoalHoldsItsColour()
	{
		Assert.True(Make("Rr Bb ..").IsSolved());
		// Pawns standing on goals of the other colour, or one pawn off its goal, do not count as
		// solved.
		Assert.False(Make("Rb Br ..").IsSolved());
		Assert.False(Make("Rr .b B.").IsSolved());
		var b = Make("R. .r");
		b.Move(Mv.Right);
		Assert.True(b.IsSolved());
	}

	[Theory]
	[InlineData(1, 1, 3)]
	[InlineData(1, 3, 2)]
	[InlineData(1, 4, 1)]
	[InlineData(1, 8, 1)]
	[InlineData(1, 9, 0)]
	[InlineData(6, 8, 2)]
	[InlineData(6, 10, 1)]
	[InlineData(6, 11, 0)]
	public void StarsFollowBestAndMaximum(int best, int moves, int stars)
	{
		var game = new GameObject("game").AddComponent<Game>();
		// The private field and method are reached by reflection. The maximum is max(8, best + 4):
		// 8 for best 1 and 10 for best 6, and one move past it gives 0 stars.
		typeof(Game).GetField("minMovesForLevel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, best);
		Assert.Equal(Math.Max(8, best + 4), game.GetMaxMovesForLevel());
		Assert.Equal(stars, typeof(Game).GetMethod("GetStarsForLevel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { moves, best }));
	}

	/// <summary>
	/// Loads a pack's level text and its meta text by number.
	/// </summary>
	static LevelPack Pack(int n) => new LevelPack(n, (TextAsset)Resources.Load("LevelPacks/pack" + n + ".unity"), (TextAsset)Resources.Load("LevelPacks/pack" + n + ".meta"));

	[Fact]
	public void LevelAndPackLocksStarsAndCompletedCountAreKept()
	{
		var pack = Pack(1);
		Assert.True(pack.IsLocked());
		Assert.False(pack.IsLevelLocked(1));
		Assert.True(pack.IsLevelLocked(2));
		pack.UnlockLevel(2);
		pack.SetStarsForLevel(1, 2);
		// A lower star count does not replace a higher one, so level 1 keeps 2.
		pack.SetStarsForLevel(1, 1);
		pack.SetStarsForLevel(2, 3);
		pack.Unlock();
		PlayerPrefs.Save();
		UnityEngine.Host.PersistentDataPath = UnityEngine.Host.PersistentDataPath;
		var again = Pack(1);
		Assert.False(again.IsLocked());
		Assert.False(again.IsLevelLocked(2));
		Assert.True(again.IsLevelLocked(3));
		Assert.Equal(2, again.GetStarsForLevel(1));
		// Two completed levels, with 2 + 3 = 5 stars, as read back by a new pack object after
		// saving.
		Assert.Equal((2, 5), (again.GetCompletedLevels(), again.GetNumberOfStars()));
		Assert.True(Pack(2).IsLocked());
		Assert.False(Pack(0).IsLocked());
	}

	[Fact]
	public void EveryPackHoldsAButtonGridOfSolvableLevelsOfItsKind()
	{
		for (int n = 0; n < 12; n++)
		{
			var pack = Pack(n);
			Assert.Equal(Player.Scenes.LevelButtons, pack.numberOfLevels);
			Assert.Equal(n > 0, pack.IsLocked());
			if (n > 0) Assert.False(string.IsNullOrEmpty(pack.bundleIdentifier));
			var seen = new HashSet<string>();
			for (int l = 1; l <= pack.numberOfLevels; l++)
			{
				var b = new Board();
				Assert.True(b.LoadHT(pack.GetLevel(l)));
				Assert.Equal((pack.width, pack.height, pack.numberOfPawns, pack.numberOfColors), (b.width, b.height, b.pawns.Length, b.numberOfColors));
				Assert.True(seen.Add(b.HashKey()), "pack" + n + " level " + l + " repeats");
				var moves = Solve(b);
				Assert.True(moves != null && moves.Count > 0, "pack" + n + " level " + l);
			}
		}
	}

	[Fact]
	public void SolverFindsShortestSolutionsAndLeavesTheBoard()
	{
		// The fixed seed makes the 150 random boards the same on every run.
		var rnd = new System.Random(7);
		for (int i = 0; i < 150; i++)
		{
			// Width 3 or 4, height 2 or 3, 2 or 3 pawns and 1 to pawns colours.
			int w = 3 + rnd.Next(2), h = 2 + rnd.Next(2), pawns = 2 + rnd.Next(2), colors = 1 + rnd.Next(pawns);
			var cells = Enumerable.Range(0, w * h).OrderBy(_ => rnd.Next()).ToList();
			var grid = Enumerable.Repeat("..", w * h).ToArray();
			for (int p = 0; p < pawns; p++) grid[cells[p]] = "RBG"[p % colors] + grid[cells[p]].Substring(1);
			// Pawns take the first shuffled cells and goals the next ones, so no pawn starts on a
			// goal. Goal p gets the same colour index p % colors as pawn p, so each colour has as
			// many goals as pawns.
			for (int p = 0; p < pawns; p++) grid[cells[pawns + p]] = grid[cells[pawns + p]][0] + "rbg"[p % colors].ToString();
			// Up to two blocks, placed only while a free cell remains; for example, a 3x2 board
			// with 3 pawns uses all 6 cells and gets none.
			for (int k = rnd.Next(3); k > 0 && 2 * pawns + k < w * h; k--) grid[cells[2 * pawns + k - 1]] = "##";
			var b = Make(Enumerable.Range(0, h).Select(y => string.Join(" ", grid.Skip(y * w).Take(w))).ToArray());
			string before = b.HashKey();
			var moves = Solve(b);
			// The solver must leave the board as it found it, since the moves are then played on
			// this same board.
			Assert.Equal(before, b.HashKey());
			int best = Bfs(b);
			Assert.Equal(best, moves == null ? -1 : moves.Count);
			if (moves == null) continue;
			foreach (var m in moves) Assert.True(b.Move(m));
			Assert.True(b.IsSolved());
		}
	}

	[Fact]
	public void SolverIsEmptyOnSolvedAndNullOnUnsolvable()
	{
		// "R. B. .b .r" has red starting left of blue but its goal right of blue's; "R. ## .r" has
		// a block between pawn and goal.
		Assert.Empty(Solve(Make("Rr .. Bb")));
		Assert.Null(Solve(Make("R. B. .b .r")));
		Assert.Null(Solve(Make("R. ## .r")));
	}
}
