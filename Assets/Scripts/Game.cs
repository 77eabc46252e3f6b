/*
 * Runs one puzzle board at a time. NewBoard builds the board from the json string, the current
 * pack level, or a random setup, then solves it once so the solver's move count becomes the best
 * score. Move counts the player's successful moves and grades them into stars when the board
 * becomes solved. A coroutine then plays audio, reports metrics and opens the end popup, whose
 * Again and Next buttons restart the board or advance. Start must run first, because it creates
 * the solver and the audio sources that NewBoard uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The main game class. Global singleton. This will hold any information related with the current board state
/// </summary>
public class Game : MonoBehaviour {

	/// <summary>
	/// Static, and set in Start, so it points at the most recently started Game.
	/// </summary>
	public static Game anInstance;

	/// <summary>
	/// Invoked with the level number at the end of NewBoard and after the Again button.
	/// </summary>
	public System.Action<int> onNewBoard;
	public System.Action<int> onMove;
	/// <summary>
	/// Static, and invoked from BoardSolvedPart2 with the pack, the level and the star count.
	/// </summary>
	public static System.Action<LevelPack, int, int> onLevelComplete;
	
	/// <summary>
	/// Length of the solver's solution for the fresh board, or 0 when there is none. Star grading
	/// and the move limit both depend on it.
	/// </summary>
	private int minMovesForLevel;
	public LevelPack pack;
	public int level;

	public int moves;
	public Board board;

	public GameObject boardRendererPrefab;
	public BoardRenderer boardRenderer;

	public Solver solver;

	/// <summary>
	/// When this is non-empty, NewBoard decodes it as the board and ignores pack and level.
	/// </summary>
	public string json;

	/// <summary>
	/// Recomputed after every Move attempt, and blocks further moves until RestartBoard or NewBoard
	/// clears it.
	/// </summary>
	private bool solved { get; set; }
	public bool activeControls;
	
	/// <summary>
	/// Reset by NewBoard and incremented by RestartBoard, so every fifth restart of the same board
	/// prompts hints.
	/// </summary>
	private int restarts;

	public int width = 3;
	public int height = 3;
	public int numberOfColors = 3;
	public int numberOfBlocks = 4;
	public int numberOfPawns = 3;

	/// <summary>
	/// Lower bound on the move limit, whatever the best solution is.
	/// </summary>
	public static readonly int minMaxMoves = 8;
	
	private AudioClip successAudioClip;
	private AudioClip failAudioClip;
	private AudioSource successAudio;
	private AudioSource swishInAudio;
	
	// Use this for initialization
	void Start () {

		anInstance = this;
		InGameScreen.onBack += Clear;

		solver = gameObject.AddComponent<AStarSolver>();

		successAudio = gameObject.AddComponent<AudioSource>();
		successAudio.playOnAwake = false;
		
		// If audioMood matches neither value, both clips stay null.
		if (ServerData.audioMood == "MAJOR")
		{
			successAudioClip = (AudioClip)Resources.Load("Audio/SFX/Major/Success C Maj");
			failAudioClip =  (AudioClip)Resources.Load("Audio/SFX/Fail");

		}
		else if (ServerData.audioMood == "MINOR")
		{
			successAudioClip = (AudioClip)Resources.Load("Audio/SFX/Minor/Success Min");
			failAudioClip =  (AudioClip)Resources.Load("Audio/SFX/Fail");

		}


		swishInAudio = gameObject.AddComponent<AudioSource>();
		swishInAudio.playOnAwake = false;
		swishInAudio.clip = (AudioClip)Resources.Load("Audio/SFX/Swoosh");

		NewBoard();
	}

	IEnumerator DoFailAudio()
	{

		yield return new WaitForSeconds(0.5f);
		audio.PlayOneShot(failAudioClip);
		
	}

	public int GetMaxMovesForLevel()
	{
		// A 3-move best gives max(8, 7) = 8; a 6-move best gives 10.
		return Mathf.Max(minMaxMoves, minMovesForLevel + 4);
	}		

	/// <summary>
	/// Rejects input without touching the board while controls are off, there is no board, or it is
	/// already solved. Only successful moves are counted, and only a successful move that solves
	/// the board calls BoardSolved.
	/// </summary>
	public bool Move(Board.Movement movement)
	{
		if (!activeControls)
		{
			return false;
		}
		if (board == null)
		{
			return false;
		}
		if (solved)
		{
			return false;
		}
		
		bool success = board.Move(movement);
		
		if (success)
		{
			moves++;
			if (onMove != null)
			{
				onMove(moves);
			}
		}
		
		solved = board.IsSolved();
		
		if (success && solved)
		{
			BoardSolved();
		}
		
		return success;
	}
	
	public void RestartBoard()
	{
		activeControls = true;
		solved = false;
		moves = 0;
		restarts++;
		// With restarts at 5 or 10, the hint prompt runs.
		if (restarts % 5 == 0)
		{
			PromptHints();
		}
		board.Restart();
		boardRenderer.Restart();
		
		// Sends 0 so that listeners reset their move display.
		if (onMove != null)
		{
			onMove(moves);
		}
		MetricsManager.GetInstance().NotifyLevelRestart(pack, level);
	}
	
	public void NewBoard()
	{

		
		swishInAudio.Play();

		solved = false;
		moves = 0;

		// Source order is json first, then the pack level, then a random setup.
		board = new Board(width, height, numberOfPawns, numberOfColors, numberOfBlocks);
		bool success = true;

		if (string.IsNullOrEmpty(json))
		{
			Hashtable level = null;
			if (pack != null)
			{
				level = pack.GetLevel(this.level);
				if (level != null)
				{
					success = board.LoadHT(level);
				}
			}
			// level stays null when there is no pack or the pack has no decoded levels; in that
			// case a random board is used.
			if (level == null)
			{
				Debug.Log("Randomize board");
				success = board.SetupNewRandom();
			}
		}
		else
		{
			Debug.Log("Load board");
			success = board.LoadHT((Hashtable)json.jsonDecode());
			
		}
		if (success)
		{
			// The renderer is only replaced when loading succeeded.
			GameObject boardRendererGo = (GameObject)Instantiate(Resources.Load("GameItems/BoardRenderer"));
			boardRendererGo.transform.parent = transform;
			boardRenderer = boardRendererGo.GetComponent<BoardRenderer>();
			boardRenderer.Setup(board);
			boardRenderer.onNewBoardTransitionEnd+= OnNewBoardTransitionEnd;
			// Scales the board to the width: width 3 gives 1, width 6 gives 0.5.
			transform.localScale = Vector3.one * 3 / width;
		}
		else
		{
			Debug.LogWarning("I cound'nt create a borad with the current setup");
		}
		
		// Controls are enabled even when loading failed.
		activeControls = true;
		
		// Compute best solution for the board
		solver.Solve(board);
		// Solving the untouched board gives the optimal count used as the best score.
		minMovesForLevel = solver.solution != null ? solver.solution.Count : 0;
		restarts = 0;
		// The tutorial shows on levels 1 and 2 of the pack with order 0.
		if (pack != null && pack.order == 0 && level < 3)
		{
			Tutorializer.GetInstance().Show(this);
		}
		
		if (onNewBoard != null)
		{
			onNewBoard(level);
		}
		if (pack != null) User.me.SetLevel(pack, level);
		MetricsManager.GetInstance().NotifyLevelStart(pack, level);
	}
	
	private void OnNewBoardTransitionEnd()
	{
	}
	
	/// <summary>
	/// Stars are graded first and controls locked. Zero stars goes to the failure path, which saves
	/// no stars and unlocks nothing.
	/// </summary>
	public void BoardSolved()
	{
		int stars = GetStarsForLevel(moves, minMovesForLevel);
		activeControls = false;
		boardRenderer.BoardSolved();

		if (stars == 0)
		{
			BoardFailed();
			return;
		}

		
		// The pack keeps the higher of the old and new star counts.
		if (pack != null) pack.SetStarsForLevel(level, stars);
		if (pack != null) pack.UnlockLevel(level+1);
		StartCoroutine(BoardSolvedPart2(0.8f, true));



	}
	
	/// <summary>
	/// Shared tail for success and failure. Success plays the clip and reports completion after 0.3
	/// s. Failure starts the fail sound, which comes a further 0.5 s later. After another 0.5 s the
	/// popup callbacks are set and the popup shown. The solved parameter hides the property.
	/// </summary>
	IEnumerator BoardSolvedPart2(float t, bool solved)
	{
		yield return new WaitForSeconds(0.3f);
		
		if(solved)
		{
			successAudio.PlayOneShot(successAudioClip);
			MetricsManager.GetInstance().NotifyLevelCompleted(pack, level, GetStarsForLevel(moves, minMovesForLevel));
			if (onLevelComplete != null)
			{
				onLevelComplete(pack, level, GetStarsForLevel(moves, minMovesForLevel));
			}
		}
		else
		{
			StartCoroutine(DoFailAudio());
			MetricsManager.GetInstance().NotifyLevelFail(pack, level);
		}

		yield return new WaitForSeconds(0.5f);
		
		LevelEndPopup.SetOnAgain(OnButtonAgain);
		LevelEndPopup.SetOnNext(OnButtonNext);
		
		int stars = GetStarsForLevel(moves, minMovesForLevel);
		
		LevelEndPopup.GetInstance().Show(solved, moves, minMovesForLevel, GetMaxMovesForLevel(), stars, pack, level);
	}
	
	private void PromptHints()
	{
		// The hints popup appears only once per stored pref key, but the hint animation plays on
		// every call.
		if (!Prefs.HasKey("PromptHints"))
		{
			Prefs.SetInt("PromptHints", 1);
			HintsPrompt.GetInstance().Show();
		}
		InGameScreen.GetInstance().DoHintAnimation();
	}
	
	void BoardFailed()
	{
		StartCoroutine(BoardSolvedPart2(0.3f, false));
	}
	
	void OnButtonAgain()
	{
		RestartBoard();
		if (onNewBoard != null)
		{
			onNewBoard(level);
		}
	}
	void OnButtonNext()
	{
		// Unity's overloaded == is true after the object is destroyed, and the popup callback can
		// outlive this Game.
		if (this == null)
		{
			Debug.LogWarning("Game has been destroyed");
			return;
		}
		StartCoroutine(Next());
	}
	
	IEnumerator Next()
	{
		Prefs.Save();
		if (pack == null) yield break;
		// Reached the end of trial packs That means we need to request purchase
		if (pack.IsLocked() && level >= pack.trialLevels)
		{

			string allPacksPrice = string.Empty;
			DorberiaProduct allPacksProduct = ServerData.instance.GetAllPacksProduct();
			if(allPacksProduct != null)
			{
				allPacksPrice = "$" + allPacksProduct.getPrice();
			}


			// Each of the three choices calls UnregisterTrialCompleteDelegates, so handlers do not
			// pile up across visits.
			TrialCompleteMenu.GetInstance().onBuy += OnBuyPack;
			TrialCompleteMenu.GetInstance().onBuyAll += OnBuyAllPacks;
			TrialCompleteMenu.GetInstance().onDismiss += OnDismissTrialComplete;
			
			TrialCompleteMenu.GetInstance().Show(pack, "$" + pack.GetPrice(), allPacksPrice);
			
			yield break;
		}
		
		// A review is asked only from level 10 on, when the moves equal the solver's best.
		// Otherwise the first five levels of the first pack show nothing, and later levels prefer
		// cross-promotion over an interstitial ad.
		if (level >= 10 && RateUsManager.GetInstance().ShouldShowRateUs() && GetBestForLevel() == moves) 
		{
			if(ServerData.debugLog)
			{
				Debug.Log("Next ask review");
			}
			RateUsManager.GetInstance().AskForReview();
		}
		else
		{
			if(pack.order == 0 && level < 5)
			{
				//Do nothing
			}
			else if(CrossPromote.GetInstance().ShouldShowPopup())
			{
				CrossPromote.GetInstance().ShowPopup();
			}
			else if(AdManager.instance != null)
			{
				AdManager.instance.ShowInterstitialAd();
			}
		}

		// Levels are 1-based, so this holds when a further level exists.
		if (level < pack.numberOfLevels)
		{
			// Show an alert popup if level locked. THis is when downloading the game (non-demo) but has not bought it yet
			if (pack.IsLevelLocked(level + 1))
			{
				AlertPopup.GetInstance().Show(LocalizerDB.GetInstance().GetText("NextLevelLocked"),LocalizerDB.GetInstance().GetText("NextLevelLockedBody"), new string[] {LocalizerDB.GetInstance().GetText("OK")});
			}
			// Get Next level
			else
			{
				board = null;
				boardRenderer.HideBoard();
				// level must be incremented before NewBoard, which reads it to load the board.
				level++;
				NewBoard();
			}
			yield return true;
		}
		// Reached last level
		else
		{
			// The pack-complete menu shows only if the last level has stars; otherwise nothing is
			// shown.
			if (pack.GetStarsForLevel(pack.numberOfLevels) > 0)
			{
				PackCompletedMenu.SetOnNext(OnEndLevelPackNext);
				PackCompletedMenu.SetOnReplay(OnEndLevelPackReplay);
				PackCompletedMenu.GetInstance().Show();
			}
		}
		
	}
	
	private void UnregisterTrialCompleteDelegates()
	{
		TrialCompleteMenu.GetInstance().onBuy -= OnBuyPack;
		TrialCompleteMenu.GetInstance().onBuyAll -= OnBuyAllPacks;
		TrialCompleteMenu.GetInstance().onDismiss -= OnDismissTrialComplete;
	}
	
	private void OnBuyAllPacks()
	{
		UnregisterTrialCompleteDelegates();
		
		// A purchase is only attempted when ServerData is ready; otherwise a no-internet alert is
		// shown.
		if(ServerData.ready)
		{
			Purchaser.GetInstance().onPurchaseFailed += OnPurchasePackFailed;
			Purchaser.GetInstance().onPurchaseSuceeded += OnPurchasePackSucceeded;
			
			DorberiaProduct product = ServerData.instance.GetAllPacksProduct();
			Purchaser.GetInstance().PurchaseProduct(product, true);
		}
		else
		{
			UVUtil.ShowAlert(
				LocalizerDB.GetInstance().GetText("BuyPack"),
				LocalizerDB.GetInstance().GetText("BuyPackNoInternet"),
				LocalizerDB.GetInstance().GetText("OK"));
		}
	}
	
	private void OnBuyPack(LevelPack pack)
	{
		UnregisterTrialCompleteDelegates();
		
		if(ServerData.ready)
		{
			Dictionary<string, DorberiaProduct> products = ServerData.instance.GetLevelPacksForSale();
			
			Purchaser.GetInstance().onPurchaseFailed += OnPurchasePackFailed;
			Purchaser.GetInstance().onPurchaseSuceeded += OnPurchasePackSucceeded;
			
			// The product is looked up by the pack's bundleIdentifier.
			Purchaser.GetInstance().PurchaseProduct(products[pack.bundleIdentifier], true);
		}
		else
		{
			UVUtil.ShowAlert(
				LocalizerDB.GetInstance().GetText("BuyPack"),
				LocalizerDB.GetInstance().GetText("BuyPackNoInternet"),
				LocalizerDB.GetInstance().GetText("OK"));
		}
	}
	
	private void UnregisterPurchaseEvents()
	{
		Purchaser.GetInstance().onPurchaseFailed -= OnPurchasePackFailed;
		Purchaser.GetInstance().onPurchaseSuceeded -= OnPurchasePackSucceeded;
	}
	
	private void OnPurchasePackFailed()
	{
		// Both purchase outcomes unregister, so these handlers live for a single purchase.
		UnregisterPurchaseEvents();
	}
	
	private void OnPurchasePackSucceeded(DorberiaProduct product)
	{
		UnregisterPurchaseEvents();
		
		if(this != null)
		{
			// A successful purchase reruns Next for the current level.
			NextLevel();
		}
	}
	
	private void OnDismissTrialComplete()
	{
		UnregisterTrialCompleteDelegates();
		InGameScreen.GetInstance().GoToPackSelect();
	}
	
	public void OnEndLevelPackNext()
	{
		InGameScreen.GetInstance().GoToPackSelect();
	}
	
	public void OnEndLevelPackReplay()
	{
		InGameScreen.GetInstance().GoToLevelSelect(pack, 1);
	}
	
	public void Clear()
	{
		// Undoes the subscription made in Start before destroying the object.
		InGameScreen.onBack -= Clear;
		Destroy(this.gameObject);
	}
	
	public int GetBestForLevel()
	{
		return minMovesForLevel;
	}
	
	/// <summary>
	/// Solves again from the current state, not from the start. With 5 moves made, a 4-move
	/// solution and a limit of 8, 9 &gt; 8 shows the "not enough moves" popup. A hint is only spent
	/// when a move is actually applied.
	/// </summary>
	public void UseHint()
	{
		if (board.IsSolved())
		{
			return;
		}
		solver.Solve(board);
		if (solver.solution==null)
		{
			StateUnsolvablePopup.GetInstance().onRestart += StateUnsolvableRestart;
			StateUnsolvablePopup.GetInstance().Show(LocalizerDB.GetInstance().GetTextOrKey("Restart the level to try again"));
			return;
		}
		if (moves + solver.solution.Count>GetMaxMovesForLevel())
		{
			StateUnsolvablePopup.GetInstance().onRestart += StateUnsolvableRestart;
			StateUnsolvablePopup.GetInstance().Show(LocalizerDB.GetInstance().GetTextOrKey("Not enough moves left"));
			return;
		}
		if (solver.solution.Count == 0)
		{
			return;
		}
		Board.Movement movement = solver.solution[0];
		ServerData.instance.SetHints(ServerData.instance.GetHints() - 1);
		Move(movement);
		MetricsManager.GetInstance().NotifyLevelUseHint(pack, level);
	}
	
	public void NextLevel()
	{
		StartCoroutine(Next());
	}
	
	/// <summary>
	/// With best 4 and a limit of 8: 4 moves give 3 stars, 6 give 2, 8 give 1 and 9 give 0.
	/// </summary>
	private int GetStarsForLevel(int moves, int best)
	{
		if (moves <= best)
		{
			return 3;
		}
		
		if (moves - 2 <= best)
		{
			return 2;
		}
		
		if (moves <= GetMaxMovesForLevel())
		{
			return 1;
		}
		
		return 0;
	}
	
	private void StateUnsolvableRestart()
	{
		// Unsubscribes before restarting so later popups do not call this twice.
		StateUnsolvablePopup.GetInstance().onRestart -= StateUnsolvableRestart;
		RestartBoard();
	}
}
