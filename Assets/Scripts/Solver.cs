// Solver: base of the board solvers; Solve fills solution with the moves from the board's state to solved.
using UnityEngine;
using System.Collections.Generic;

public abstract class Solver : MonoBehaviour
{
	public List<Board.Movement> solution;

	public abstract void Solve(Board board);
}
