/*
 * Builds and animates the view of a Board. Setup sizes the view from the main camera, parks it one
 * board width to the left and starts LoadPieces, which creates a child renderer for each pawn,
 * goal, block and cell and then starts ShowBoard to slide the board to the origin. HideBoard
 * slides it off to the right and destroys it. The renderer arrays filled by LoadPieces are what
 * BoardSolved, Restart and GetGoalRendererForGoal loop over, so those calls need LoadPieces to
 * have run first.
 */
using UnityEngine;
using System.Collections;

public class BoardRenderer : MonoBehaviour {
	/// <summary>
	/// Raised once, after ShowBoard has eased the board into place and before it waits for the
	/// pawns to finish their own transitions.
	/// </summary>
	public System.Action onNewBoardTransitionEnd;

	private Board board;

	public GameObject pawnPrefab;
	public GameObject goalPrefab;
	public GameObject blockPrefab;
	public GameObject cellPrefab;
	public GameObject background;
	
	public Color[] palette;

	private PawnRenderer[] pawnRenderers;
	private GoalRenderer[] goalRenderers;
	private BlockRenderer[] blockRenderers;
	private CellRenderer[] cellRenderers;

	/// <summary>
	/// Local position of a board pushed off the right edge, one scaled board width along x; Setup
	/// uses its mirror on the left as the start point.
	/// </summary>
	private Vector3 outOfScreen;
	private Sinus sine;

	public static readonly string IMAGE_PATH = "Screenshot.png";
	public Camera cam;
	private float timeForTransition = 0.2f;

	public void Setup (Board board) {
		cam = GameObject.Find("Main Camera").GetComponent<Camera>();
		this.board = board;
		
		// Background is looked up among the children of this object's grandparent; if none has
		// that name, the serialized value is kept.
		foreach (Transform t in transform.parent.parent) {
			if (t.gameObject.name == "Background") {
				background = t.gameObject;
				break;
			}
		}
		
		board.onLoad = OnLoad;
		SetupSize();
		// Must follow SetupSize, which computes outOfScreen.
		transform.localPosition = new Vector3(outOfScreen.x * -1.0f, outOfScreen.y, outOfScreen.z);
		StartCoroutine(LoadPieces());
	}

	IEnumerator LoadPieces () {
		yield return new WaitForEndOfFrame();

		pawnRenderers = new PawnRenderer[board.numberOfPawns];
		int i = 0;

		if (board.pawns != null) {
			foreach (Pawn pawn in board.pawns) {
				GameObject go = (GameObject) Instantiate(pawnPrefab, transform.position, Quaternion.identity);
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one * 0.02250022f;
				PawnRenderer pawnRenderer = go.AddComponent<PawnRenderer>();
				
				pawnRenderer.boardRenderer = this;
				pawnRenderer.pawn = pawn;
				pawnRenderers[i++] = pawnRenderer;
			}
		}

		goalRenderers = new GoalRenderer[board.numberOfPawns];
		i = 0;
		
		if (board.goals != null) {
			foreach (Goal goal in board.goals) {
				GameObject go = (GameObject) Instantiate(goalPrefab, transform.position, Quaternion.identity);
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one * 0.02250022f;		
				GoalRenderer goalRenderer = go.AddComponent<GoalRenderer>();		
				
				goalRenderer.boardRenderer = this;
				goalRenderer.goal = goal;
				goalRenderers[i++] = goalRenderer;
			}
		}

		blockRenderers = new BlockRenderer[board.numberOfBlocks];
		i = 0;
		
		if (board.blocks != null) {
			foreach (Block block in board.blocks) {
				GameObject go = (GameObject) Instantiate(blockPrefab, transform.position, Quaternion.identity);
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one * 0.02250022f;		
				BlockRenderer blockRenderer = go.AddComponent<BlockRenderer>();		
				
				blockRenderer.boardRenderer = this;
				blockRenderer.block = block;
				blockRenderers[i++] = blockRenderer;
			}
		}
		if (cellPrefab != null) {
			// Cells are stored row by row: on a 4-wide board, cell (1, 2) lands at index 2 * 4 + 1
			// = 9.
			cellRenderers = new CellRenderer[board.width * board.height];
			for (int x = 0; x < board.width; x++) {
				for (int y = 0; y < board.height; y++) {
					GameObject go = (GameObject) Instantiate(cellPrefab);
					go.transform.parent = transform;
					go.transform.localScale = Vector3.one * 0.02250022f;
					CellRenderer cellRenderer = go.AddComponent<CellRenderer>();
					cellRenderer.boardRenderer = this;
					cellRenderer.cell = board.cells[x, y];
					cellRenderers[y * board.width + x] = cellRenderer;
				}
			}
		}
		StartCoroutine(ShowBoard());
	}

	private void OnLoad () {
		if (ServerData.debugLog)
		    Debug.Log ("Board Renderer on load");
		foreach (Transform t in gameObject.transform) {
			t.localPosition += new Vector3(0, 0, -10);
		}
	}

	public void BoardSolved () {
		foreach (PawnRenderer pawnRenderer in pawnRenderers) {
			pawnRenderer.Solved();
		}
		foreach (GoalRenderer goalRenderer in goalRenderers) {
			goalRenderer.Solved();
		}
	}

	IEnumerator ShowBoard () {

		foreach (PawnRenderer pawnRenderer in pawnRenderers) {
			pawnRenderer.ShowBoard();
		}
		foreach (GoalRenderer goalRenderer in goalRenderers) {
			goalRenderer.ShowBoard();
		}
		foreach (BlockRenderer blockRenderer in blockRenderers) {
			blockRenderer.ShowBoard();
		}

		float startTime = Time.time;
		Vector3 startPos = transform.localPosition;

		while(true) {
			// Eases from the starting offset to the local origin over timeForTransition seconds;
			// the check after the yield snaps the board exactly to zero.
			transform.localPosition = Mathfx.QuadraticEase(Time.time - startTime, startPos, Vector3.zero - startPos, timeForTransition);
			yield return true;

			if (Time.time - startTime >= timeForTransition) {
				transform.localPosition = Vector3.zero;
				break;
			}
		}

		if (onNewBoardTransitionEnd != null) {
			onNewBoardTransitionEnd();		
		}

		// Keeps the coroutine alive, checking once per frame, until every pawn renderer reports
		// finishedTransition.
		bool cont = true;
		while (cont == true) {
			cont = false;
			foreach (PawnRenderer pawnRenderer in pawnRenderers) {
				if (pawnRenderer.finishedTransition == false) {
					cont = true;
				}
			}
			yield return true;
		}
	}

	public void HideBoard () {
		StartCoroutine(CloseBoard());
	}

	IEnumerator CloseBoard () {
		float startTime = Time.time;
		Vector3 startPos = transform.localPosition;

		while(true) {
			transform.localPosition = Mathfx.QuadraticEase(Time.time - startTime, startPos, outOfScreen - startPos, timeForTransition);
			yield return true;

			if (Time.time - startTime >= timeForTransition) {
				transform.localPosition = outOfScreen;
				// The board waits off-screen for 3 seconds, then it and every piece object under
				// it are destroyed.
				yield return new WaitForSeconds(3.0f);
				Destroy (gameObject);
				break;
			}
		}
	}

	void SetupSize () {
		Camera cam = Camera.main;
		// Aspect is capped at 2/3, so wider screens size the board as a 2:3 screen would. With
		// orthographicSize 5 and aspect 0.5, the scale is 10 * 0.5 * 0.33333 ≈ 1.67; at aspect
		// 0.75 it is ≈ 2.22.
		float newAspect = Mathf.Min (cam.aspect, (2f/3f)); 
		float scaleFactor = (cam.orthographicSize * 2) * newAspect * 0.33333f;
		transform.localScale = new Vector3(1, 1, 1) * scaleFactor;
		transform.localPosition = Vector3.zero;
		// Pieces sit at local x from 0 to width, so on a 3-wide board at scale 2.22 an offset of
		// about 6.67 moves the board one full board width.
		outOfScreen = new Vector3(transform.localScale.x * board.width, transform.localPosition.y, transform.localPosition.z);
	}

	public void Restart () {
		foreach (PawnRenderer pawnRenderer in pawnRenderers) {
			pawnRenderer.Restart();
		}
		foreach(GoalRenderer goalRenderer in goalRenderers) {
			goalRenderer.Restart();
		}
	}

	/// <summary>
	/// Linear search by reference; returns null when no goal renderer holds that goal.
	/// </summary>
	public GoalRenderer GetGoalRendererForGoal (Goal goal) {
		foreach (GoalRenderer goalRenderer in goalRenderers) {
			if (goalRenderer.goal == goal) {
				return goalRenderer;
			}
		}
		return null;
	}
	// Technique required because of WaitForEndOfFrame
	public IEnumerator TakeScreenshotOfInitialPosition () {
		Debug.LogWarning("Screenshot");
		// Pawns are reset first, and the capture waits for the end of the frame, so the pixels
		// read show the initial layout.
		foreach (PawnRenderer pawnRenderer in pawnRenderers) {
			pawnRenderer.PutInInitPosition();
		}
		yield return new WaitForEndOfFrame();
		TakeScreenshot(IMAGE_PATH);
	}

	public void TakeScreenshot(string name) {
		// The background's world bounds become a screen rectangle, so only the board area is
		// captured.
		Vector2 min = Camera.main.WorldToScreenPoint(background.renderer.bounds.min);
		Vector2 max = Camera.main.WorldToScreenPoint(background.renderer.bounds.max);
	
		Rect r = new Rect(min.x, min.y, max.x - min.x, max.y - min.y - 2);
		
		// Mipmaps are on so that GetPixels(1) can read mip level 1 at half size, matching
		// halfShot. For example, a 400x600 grab becomes a 200x300 PNG.
		Texture2D shot = new Texture2D((int) r.width, (int) r.height, TextureFormat.RGB24, true);
		shot.ReadPixels(r, 0, 0);
		shot.Apply();
		Texture2D halfShot = new Texture2D(shot.width/2, shot.height/2);
		halfShot.SetPixels(shot.GetPixels(1));
		halfShot.Apply();
	
		byte[] bytes = halfShot.EncodeToPNG();
		
		// Saved under the app's persistent data path; an existing file with that name is
		// overwritten.
		string path = Application.persistentDataPath + "/" + name;
		System.IO.File.WriteAllBytes(path, bytes);
		Debug.Log(path);
	}
}
