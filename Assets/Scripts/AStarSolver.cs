// AStarSolver: shortest solution by A* over pawn layouts; empty when solved, null when unsolvable.
using System.Collections.Generic;

public class AStarSolver : Solver
{
	const int UNREACHABLE = int.MaxValue / 4;
	static readonly Board.Movement[] MOVES = { Board.Movement.Left, Board.Movement.Right, Board.Movement.Up, Board.Movement.Down };

	Board work;
	int[][,] goalDistances;

	public override void Solve(Board board)
	{
		work = board.Clone();
		solution = new List<Board.Movement>();
		if (work.IsSolved()) return;
		ComputeGoalDistances();
		if (Heuristic() < 0) { solution = null; return; }

		string start = work.ToPawnsSignature();
		Dictionary<string, int> gScore = new Dictionary<string, int>();
		Dictionary<string, KeyValuePair<string, Board.Movement>> parent = new Dictionary<string, KeyValuePair<string, Board.Movement>>();
		HashSet<string> closed = new HashSet<string>();
		PriorityQueue<string, long> open = new PriorityQueue<string, long>();
		gScore[start] = 0;
		open.Enqueue(start, 0);

		while (open.Count > 0) {
			string state = open.Dequeue();
			if (!closed.Add(state)) continue;
			work.LoadPawnSignature(state);
			if (work.IsSolved()) {
				for (string s = state; s != start; s = parent[s].Key) solution.Add(parent[s].Value);
				solution.Reverse();
				return;
			}
			int g = gScore[state] + 1;
			foreach (Board.Movement movement in MOVES) {
				work.LoadPawnSignature(state);
				if (!work.Move(movement)) continue;
				string next = work.ToPawnsSignature();
				if (closed.Contains(next)) continue;
				int known;
				if (gScore.TryGetValue(next, out known) && known <= g) continue;
				int h = Heuristic();
				if (h < 0) continue;
				gScore[next] = g;
				parent[next] = new KeyValuePair<string, Board.Movement>(state, movement);
				open.Enqueue(next, ((long)(g + h) << 20) - g);
			}
		}
		solution = null;
	}

	// Grid distance (around blocks) from each goal to every cell: a pawn moves at most one free cell per move.
	void ComputeGoalDistances()
	{
		goalDistances = new int[work.goals.Length][,];
		for (int i = 0; i < work.goals.Length; i++) {
			int[,] dist = new int[work.width, work.height];
			for (int x = 0; x < work.width; x++)
				for (int y = 0; y < work.height; y++)
					dist[x, y] = UNREACHABLE;
			Queue<Cell> queue = new Queue<Cell>();
			Cell goalCell = work.goals[i].cell;
			dist[goalCell.x, goalCell.y] = 0;
			queue.Enqueue(goalCell);
			while (queue.Count > 0) {
				Cell cell = queue.Dequeue();
				foreach (Cell n in new Cell[] { work.GetNeighbourUp(cell), work.GetNeighbourDown(cell), work.GetNeighbourLeft(cell), work.GetNeighbourRight(cell) }) {
					if (n == null || n.IsBlocked() || dist[n.x, n.y] != UNREACHABLE) continue;
					dist[n.x, n.y] = dist[cell.x, cell.y] + 1;
					queue.Enqueue(n);
				}
			}
			goalDistances[i] = dist;
		}
	}

	// Lower bounds, each changing by at most one per move (a move shifts each pawn at most one cell, in one
	// direction): the farthest pawn (or goal) from its nearest match by grid distance around blocks, and the sum
	// over the four directions of the most steps any pawn (or goal) needs that way to its nearest match.
	// -1 for a dead layout.
	int Heuristic()
	{
		int h = 0;
		int[] need = new int[8];
		foreach (Pawn pawn in work.pawns) {
			int best = UNREACHABLE;
			int[] near = { UNREACHABLE, UNREACHABLE, UNREACHABLE, UNREACHABLE };
			for (int i = 0; i < work.goals.Length; i++) {
				if (work.goals[i].color != pawn.color) continue;
				best = System.Math.Min(best, goalDistances[i][pawn.cell.x, pawn.cell.y]);
				Near(near, pawn.cell, work.goals[i].cell);
			}
			if (best == UNREACHABLE) return -1;
			h = System.Math.Max(h, best);
			for (int d = 0; d < 4; d++) need[d] = System.Math.Max(need[d], near[d]);
		}
		for (int i = 0; i < work.goals.Length; i++) {
			int best = UNREACHABLE;
			int[] near = { UNREACHABLE, UNREACHABLE, UNREACHABLE, UNREACHABLE };
			foreach (Pawn pawn in work.pawns) {
				if (pawn.color != work.goals[i].color) continue;
				best = System.Math.Min(best, goalDistances[i][pawn.cell.x, pawn.cell.y]);
				Near(near, pawn.cell, work.goals[i].cell);
			}
			if (best == UNREACHABLE) return -1;
			h = System.Math.Max(h, best);
			for (int d = 0; d < 4; d++) need[4 + d] = System.Math.Max(need[4 + d], near[d]);
		}
		return System.Math.Max(h, System.Math.Max(need[0] + need[1] + need[2] + need[3], need[4] + need[5] + need[6] + need[7]));
	}

	// Steps Left, Right, Up and Down from a pawn's cell to a goal's cell, kept where smaller.
	static void Near(int[] near, Cell pawnCell, Cell goalCell)
	{
		near[0] = System.Math.Min(near[0], System.Math.Max(0, pawnCell.x - goalCell.x));
		near[1] = System.Math.Min(near[1], System.Math.Max(0, goalCell.x - pawnCell.x));
		near[2] = System.Math.Min(near[2], System.Math.Max(0, pawnCell.y - goalCell.y));
		near[3] = System.Math.Min(near[3], System.Math.Max(0, goalCell.y - pawnCell.y));
	}
}
