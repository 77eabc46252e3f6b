/*
 * Edits a JSON level pack and prints the result to the log. Switch either swaps two levels or
 * replaces one with a random board whose A* solution is exactly moves long. The random board's
 * size and its pawn and color counts come from the pack, and so does the range its block count is
 * drawn from. Any board whose hash key matches a level in the pack or an earlier try is rejected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelSwitcher : MonoBehaviour {
	public int switchLevel = -1;
	public int withLevel = -1;
	public int moves = 10;

	public TextAsset originalPack;

	private int width, height, numberOfColors, numberOfPawns, maxNumberOfBlocks;
	private int minNumberOfBlocks = 1000;

	public ArrayList levelPackAL;
	private List<string> levelBoards;

	private AStarSolver solver;

	void Start () {
		solver = gameObject.AddComponent <AStarSolver>();
		StartCoroutine(Switch());
	}

	/// <summary>
	/// Level numbers are 1-based. With switchLevel at -1 the pack is only decoded. Otherwise the
	/// edited pack goes to the log as JSON and is not saved; a level that can't be generated is
	/// logged as an error instead.
	/// </summary>
	IEnumerator Switch () {
		levelPackAL = (ArrayList) MiniJSON.jsonDecode(originalPack.text);

		if (switchLevel == -1) {
			yield break;
		}

		if (withLevel != -1) {
			Hashtable level = (Hashtable) levelPackAL[switchLevel - 1];
			levelPackAL[switchLevel - 1] = levelPackAL[withLevel - 1];
			levelPackAL[withLevel - 1] = level;
		} else {
			levelBoards = new List<string>();
			// Size, pawn and color counts come from the last level read. Block counts keep the
			// smallest and largest seen; min starts at 1000 so that the first level sets it.
			foreach (Hashtable ht in levelPackAL) {
				Board tempBoard = new Board();
				tempBoard.LoadHT(ht);
				width = tempBoard.width;
				height = tempBoard.height;
				numberOfColors = tempBoard.numberOfColors;
				numberOfPawns = tempBoard.numberOfPawns;
				minNumberOfBlocks = Mathf.Min(minNumberOfBlocks, tempBoard.numberOfBlocks);
				maxNumberOfBlocks = Mathf.Max(maxNumberOfBlocks, tempBoard.numberOfBlocks);
				levelBoards.Add(tempBoard.HashKey ());
			}

			int attempts = 1000;
			// Up to 1000 rounds of MakeLevel, each trying up to 1000 boards; a failed round
			// yields, which spreads the search over frames.
			while(attempts-- > 0) {
				Board board = MakeLevel(moves, moves);
				if (board != null) {
					levelPackAL[switchLevel - 1] = board.ToHashtable();
					break;
				} else {
					yield return true;
				}
			}
			// attempts ends at -1 only when every round failed, because a success breaks out with
			// attempts at 0 or more.
			if (attempts < 0) {
				Debug.LogError("No level of " + moves + " moves found");
				yield break;
			}
		}
		
		yield return true;

		string data = MiniJSON.jsonEncode(levelPackAL);
		Debug.Log(data);
	}

	private Board MakeLevel (int minSteps, int maxSteps) {		
		int attempts = 1000;
		while (attempts-- > 0) {
			// Random.Range with int arguments excludes its upper bound, so the block count runs
			// from min to max - 1, or is exactly min when the two are equal.
			Board board = new Board(width, height, numberOfPawns, numberOfColors, Random.Range(minNumberOfBlocks, maxNumberOfBlocks));
			board.SetupNewRandom();
			string key = board.HashKey();
			if (levelBoards.Contains(key)) {
				continue;
			}
			levelBoards.Add(key);
			
			solver.Solve(board);
			board.minMoves = solver.solution.Count;
			
			// Switch passes moves as both bounds, so only a solution of exactly that many steps is
			// kept.
			if (Mathf.Clamp(solver.solution.Count, minSteps, maxSteps) != solver.solution.Count) {
				continue;
			}				
			return board;
		}
		return null;
	}
}
