// PawnRenderer: draws one pawn; slides in with the board, then eases to its pawn's cell after each move.
using UnityEngine;
using System.Collections;

public class PawnRenderer : MonoBehaviour
{
	public BoardRenderer boardRenderer;
	public Pawn pawn;
	/// <summary>
	/// Set once the slide-in ends; nothing here resets it.
	/// </summary>
	public bool finishedTransition;

	const float MOVE_TIME = 0.12f;
	const float SHOW_TIME = 0.3f;
	private float z = -2;
	private Transform trans;
	private PackedSprite sprite;
	private Vector3 baseScale;
	private bool isShowing;
	/// <summary>
	/// While true, Update aims at the cell the pawn started on instead of its current cell;
	/// PutInInitPosition sets it and Restart clears it.
	/// </summary>
	private bool pinnedToStart;
	private int startX, startY;
	private Vector3 target, from;
	/// <summary>
	/// Far in the past, so an ease that has not started returns its end position at once.
	/// </summary>
	private float moveStart = -1000;

	public void Start()
	{
		trans = transform;
		baseScale = trans.localScale;
		startX = pawn.cell.x;
		startY = pawn.cell.y;
		sprite = gameObject.GetComponent<PackedSprite>();
		if (sprite != null) sprite.SetColor(boardRenderer.palette[pawn.color]);
		// Numbers appear only in colour-blind mode on boards with more than one colour; the number
		// is the colour index plus one, e.g. colour 0 shows 1.
		bool cBlind = ServerData.instance.IsColorBlind() && pawn.cell.board.numberOfColors != 1;
		foreach (Transform t in transform) {
			if (t.name == "Text_LevelAndNumber") {
				SpriteText sText = t.gameObject.GetComponent<SpriteText>();
				sText.Hide(!cBlind);
				if (cBlind) sText.Text = (pawn.color + 1).ToString();
			}
		}
	}

	public void Update()
	{
		// Nothing moves until the slide-in has set isShowing.
		if (pawn == null || pawn.cell == null || !isShowing) return;
		Vector3 cellPosition = pinnedToStart ? CellPosition(startX, startY) : CellPosition(pawn.cell.x, pawn.cell.y);
		// A new target restarts the ease from the current position, so a move made during an ease
		// turns smoothly toward the new cell.
		if (cellPosition != target) {
			from = trans.localPosition;
			target = cellPosition;
			moveStart = Time.time;
		}
		trans.localPosition = Mathfx.QuadraticEase(Time.time - moveStart, from, target - from, MOVE_TIME);
	}

	Vector3 CellPosition(int x, int y)
	{
		// The cell centre, with grid y growing downward: cell (2,3) maps to (2.5, -3.5).
		return new Vector3(x + 0.5f, -y - 0.5f, z);
	}

	public void ShowBoard()
	{
		StartCoroutine(DoShowBoard());
	}

	IEnumerator DoShowBoard()
	{
		while (pawn == null || trans == null) {
			yield return true;
		}
		yield return new WaitForSeconds(0.2f);
		Vector3 end = CellPosition(pawn.cell.x, pawn.cell.y);
		// The slide starts one board width to the left of the pawn's cell.
		Vector3 start = end - new Vector3(pawn.cell.board.width, 0, 0);
		float startTime = Time.time;
		while (Time.time - startTime < SHOW_TIME) {
			trans.localPosition = Mathfx.QuadraticEase(Time.time - startTime, start, end - start, SHOW_TIME);
			yield return true;
		}
		// Setting from and target to the end keeps Update from starting another ease on its first
		// frame.
		trans.localPosition = from = target = end;
		isShowing = true;
		finishedTransition = true;
	}

	public void Solved()
	{
		StartCoroutine(Bounce());
	}

	IEnumerator Bounce()
	{
		float startTime = Time.time;
		while (Time.time - startTime < 1f) {
			// Scale starts at 0.8 of base and wobbles toward base, measured against a 0.5 s
			// duration; after 1 s it snaps to base.
			trans.localScale = Mathfx.Overshoot(1.5f, baseScale * 0.8f, baseScale, Time.time - startTime, 0.5f, 2, 4);
			yield return true;
		}
		trans.localScale = baseScale;
	}

	public void Restart()
	{
		pinnedToStart = false;
		if (trans != null) trans.localScale = baseScale;
	}

	public void PutInInitPosition()
	{
		pinnedToStart = true;
		trans.localPosition = from = target = CellPosition(startX, startY);
	}
}
