/*
 * Runs the in-game screen: it creates or reuses a Game under the board, configures it from a level
 * pack and level number or from a level JSON string, and refreshes the level, best, moves and hint
 * texts when the game reports a new board or a move. Restart, skip and hint requests are ignored
 * once the board is solved. Hiding fires the static onBack callback; going back also offers an ad
 * or promotion before returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;
using UnityEngine;

public class InGameScreen : Menu {

	public static System.Action onBack;

	private static InGameScreen instance;
	
	/// <summary>
	/// If the scene object is missing, the error is logged and null is returned, so the next call
	/// searches again.
	/// </summary>
	public static InGameScreen GetInstance() {
		if(instance == null) {
			instance = MakeInstance();
		}

		return instance;
	}
	
	private static InGameScreen MakeInstance() {
		GameObject screenObject = GameObject.Find("Screen_InGame");
		
		if(screenObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		
		return screenObject.AddComponent<InGameScreen>();
		
	}

	int level = 0;
	int moves = 0;

	LevelPack pack;

	Game game;

	Color hintsButtonColor;
	Color hintsButtonOffColor;

	public void Show(LevelPack pack, int level) {
		this.pack = pack;
		this.level = level;
		
		CreateGame();
		
		UpdateVisual();
		
		Show();
	}

	/// <summary>
	/// Starts at -1 so the first UpdateVisual always counts as a change of moves.
	/// </summary>
	int lastMoves = -1;

	Transform movesTextTransform;

	Vector3 startScaleMoves;
	Vector3 endScaleMoves;

	int serialAnimateMoves = 0;

	public void UpdateVisual() {

		// Every "5" in the localized template is replaced by the level number; the same
		// substitution fills in the best score below.
		mapper.texts["Text_LevelAndNumber"].Text = LocalizerDB.GetInstance().GetText("Level").Replace("5", level.ToString());

		mapper.texts["Text_Best"].Text = LocalizerDB.GetInstance().GetText("Best").Replace("5", game.GetBestForLevel().ToString());

		mapper.texts["Text_Current"].Text = "moves " + moves + "/" + game.GetMaxMovesForLevel();

		// Runs once to capture the moves text's resting scale and the hint button's base color
		// that AnimateHintButton restores.
		if(movesTextTransform == null) {
			movesTextTransform = mapper.texts["Text_Current"].transform;
			startScaleMoves = movesTextTransform.localScale * 0.8f;
			endScaleMoves = movesTextTransform.localScale;

			hintsButtonColor = mapper.buttons["Button_Hints"].Color;
			hintsButtonOffColor = new Color(1f, 197.0f/256.0f, 214.0f / 256.0f, 1.0f);
		}

		// The bounce plays only when the count changed and is not zero, so a reset board updates
		// silently.
		if(lastMoves != moves) {
			if(moves != 0) {
				StartCoroutine(AnimateMoves());
			}
			lastMoves = game.moves;
		}

		// At 10000 or more hints the count is dropped and only the question mark is shown.
		if(ServerData.instance.GetHints() < 10000) {
			mapper.texts["Text_PackName"].Text = "[#fe7474]+" + ServerData.instance.GetHints() + "[#ffffff]?";
		} else {
			mapper.texts["Text_PackName"].Text = "[#ffffff]?";
		}
	}
	
	IEnumerator AnimateMoves() {
		// Bumping the shared serial makes any earlier AnimateMoves loop see a mismatch and stop,
		// so only the newest animation drives the scale.
		int serial = ++serialAnimateMoves;
		
		float amp = 0.8f;
		int frq = 2;
		int decay = 3;
		
		float dur = 0.5f;
		
		float startTime = Time.time;
		
		while(true) {
			if(serial != serialAnimateMoves) {
				break;
			}
			
			float t = Time.time - startTime;
			
			if(t > 2.0f) {
				break;
			}
			
			Vector3 scale = Mathfx.Overshoot(amp, startScaleMoves, endScaleMoves, t, dur, frq, decay);
			
			if(scale.x < 0.0f) {
				scale *= -1.0f;
			}
			
			movesTextTransform.localScale = scale;
			
			yield return true;
		}
	}
	
	string levelJson;

	public void Show(string levelJson) {
		this.pack = null;
		this.levelJson = levelJson;

		CreateGame();
		
		Show();
	}
	
	void LevelChange(int level) {
		this.level = level;

		lastMoves = -1;
		moves = 0;

		UpdateVisual();
	}
	
	void onMove(int moves) {
		this.moves = moves;
		
		UpdateVisual();
		
	}
	
	GameObject gameGO;
	
	/// <summary>
	/// Game is created once under the Board and reused after Clear; JSON levels only get width and
	/// height here.
	/// </summary>
	void CreateGame() {
		if(game == null) {
			gameGO = new GameObject("game");
			gameGO.transform.position = mapper.gameObjects["Board"].transform.position;
			gameGO.transform.parent = mapper.gameObjects["Board"].transform;
			game = gameGO.AddComponent<Game>();

		} else {
			game.Clear();
		}
		
		if(pack != null) {
			game.width = pack.width;
			game.height = pack.height;
			game.onNewBoard += LevelChange;
			game.onMove += onMove;
			game.numberOfPawns = pack.numberOfPawns;
			// Unity's integer Random.Range excludes the upper bound, so min 3 and max 6 gives 3, 4
			// or 5 blocks.
			game.numberOfBlocks = UnityEngine.Random.Range(pack.numberOfBlocksMin, pack.numberOfBlocksMax);
			game.numberOfColors = pack.numberOfColors;
			
			game.pack = pack;
			game.level = level;
			
		} else {
			Hashtable table = (Hashtable) MiniJSON.jsonDecode(levelJson);
			game.width = (int) UVUtil.ToLong(table["width"]);
			game.height = (int) UVUtil.ToLong(table["height"]);
		}
		
		game.json = levelJson;
		
		BoardKeyboardControls controls = gameGO.AddComponent<BoardKeyboardControls>();
		BoardTouchControls touchControls = gameGO.AddComponent<BoardTouchControls>();
		
		controls.game = game;
		touchControls.game = game;
	}
	
	public void GoBack() {
		Hide();

		// A cross-promotion popup takes precedence; the interstitial ad is shown only when no
		// popup is due and an AdManager exists.
		if(CrossPromote.GetInstance().ShouldShowPopup()) {
			CrossPromote.GetInstance().ShowPopup();
		} else if(AdManager.instance != null) {
			AdManager.instance.ShowInterstitialAd();
		}

		if (pack != null) LevelSelectMenu.GetInstance().Show(pack, level - 1); else MainMenu.GetInstance().Show();
	}
	
	void Button_BackClick() {
		GoBack();
	}

	protected override void OnBack ()
	{
		Button_BackClick();
	}

	public override void Hide() {

		if(onBack != null) {
			onBack();
		}
		base.Hide();
	}
	
	void Button_NextLevelClick() {
		if(game.board.IsSolved()) {
			return;
		}
		game.NextLevel();		
	}
	
	
	void Button_RefreshClick() {
		if(game.board.IsSolved()) {
			return;
		}

		game.RestartBoard();
		UpdateVisual();
	}
	
	void Button_HintsClick() {
		if(game.board.IsSolved()) {
			return;
		}
	
		int hints = ServerData.instance.GetHints();
		
		// With no hints left and server data loaded, players who already got free hints see the
		// hints popup; others see the invite popup with handlers waiting for its outcome.
		if(hints > 0) {
			game.UseHint();
		} else if(ServerData.ready) {
			if(InvitesManager.GetInstance().receivedFreeHints) {
				GetHintsPopup.GetInstance().Show();
			} else {
				InvitesManager.GetInstance().onInvited += OnInvited;
				InvitesManager.GetInstance().onCanceled += OnDidntInvite;
				InvitesManager.GetInstance().ShowInvitesPopupNew();
			}
		} else {
			UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("NoInternetTitle"), LocalizerDB.GetInstance().GetText("NoInternetBody"), LocalizerDB.GetInstance().GetText("OK"));
		}
		
	}
	
	void OnInvited() {
		// Both handlers are removed in either outcome so they run only once.
		InvitesManager.GetInstance().onInvited -= OnInvited;
		InvitesManager.GetInstance().onCanceled -= OnDidntInvite;
		
		UpdateVisual();
	}
	
	void OnDidntInvite() {
		Debug.Log("Didnt Invite");
		InvitesManager.GetInstance().onInvited -= OnInvited;
		InvitesManager.GetInstance().onCanceled -= OnDidntInvite;
		
		GetHintsPopup.GetInstance().Show();
	}

	public void DoHintAnimation() {
		StartCoroutine(AnimateHintButton());
	}

	int serialAnimateHints = 0;

	IEnumerator AnimateHintButton() {
		int serial = ++serialAnimateHints;
		
		float startTime = Time.time;
		int iterations = 4;
		float rate = 3f;
		while(true) {
			if(serial != serialAnimateHints) {
				yield break;
			}
			float t = Time.time - startTime;
			float f = Mathf.PingPong(t * rate, 1f);

			mapper.buttons["Button_Hints"].SetColor(Color.Lerp(hintsButtonColor, hintsButtonOffColor, f));

			// PingPong covers one full out-and-back every 2 units of t*rate, so with rate 3 and 4
			// iterations the flash ends after about 2.67 seconds.
			if((t * rate) / 2f >= iterations) {
				break;
			}

			yield return true;
		}

		mapper.buttons["Button_Hints"].SetColor(hintsButtonColor);
	}

	public void GoToPackSelect() {
		Hide();
		
		PackSelectMenu.GetInstance().Show();
	}

	public void GoToLevelSelect(LevelPack pack, int level) {
		Hide();

		LevelSelectMenu.GetInstance().Show(pack, level);
	}

	public bool isShowing {
		get {
			return mapper.popupPanel.IsShowing;
		}
	}
}
