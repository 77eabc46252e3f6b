/*
 * Drives the end-of-level popup. GetInstance lazily adds one component to the scene object
 * "Popup_LevelEnd_02", and Awake maps its children and records where the three buttons start. Show
 * with results fills the title and body text and lays out the buttons for a perfect, ordinary or
 * failed result, then stores those results. The parameterless Show then brings the panel in, plays
 * its "_IN" animations and hooks Hide to the back event. The Again and Next buttons hide the popup
 * and run static callbacks, while the share button logs in if needed and posts either a local
 * screenshot or a feed link.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class LevelEndPopup : MonoBehaviour
{
	/// <summary>
	/// Cached by GetInstance. If the scene object is missing, MakeInstance returns null, so this
	/// stays null and the next call searches again.
	/// </summary>
	static LevelEndPopup instance;
	/// <summary>
	/// Static, so the callbacks outlive the popup. When one is null, its button only hides the
	/// popup.
	/// </summary>
	static Action onAgain;
	static Action onNext;
	
	Stars starsComponent;
	
	ObjectMapper mapper;
	
	/// <summary>
	/// Captured once in Awake, so every Show can restore the layout after a failed-result Show has
	/// moved the buttons.
	/// </summary>
	Vector3 nextButtonPosition, againButtonPosition, rateButtonPosition;
	
	/// <summary>
	/// The stars, moves, best, level and pack fields are copied by the results Show, and
	/// ScreenshotPost later reads them to build the share caption.
	/// </summary>
	int stars;
	int moves;
	int best;
	int level;
	LevelPack pack;
	
	public static bool isShowing = false;
	
	public static void SetOnAgain(Action _onAgain)
	{
		onAgain = _onAgain;
	}
	
	public static void SetOnNext(Action _onNext)
	{
		onNext = _onNext;
	}
	
	void Awake()
	{
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);
		
		mapper.MapButtonsToScript(this);
				
		nextButtonPosition = mapper.buttons["Button_Next"].transform.localPosition;
		againButtonPosition = mapper.buttons["Button_Again"].transform.localPosition;
		rateButtonPosition = mapper.buttons["Button_Review"].transform.localPosition;
		
		// The Stars component is added at runtime to the "Stars" child, and the results Show fills
		// it.
		starsComponent = mapper.gameObjects["Stars"].AddComponent<Stars>();
	}
	
	public static LevelEndPopup GetInstance()
	{
		if(instance == null)
		{
			instance = MakeInstance();
		}
		return instance;
	}
	
	static LevelEndPopup MakeInstance()
	{
		GameObject menuGo = GameObject.Find("Popup_LevelEnd_02");
		if(menuGo == null)
		{
			Debug.LogError("menu not found!");
			return null;
		}
		else
		{
			return menuGo.AddComponent<LevelEndPopup>();
		}
	}

	void Button_AgainClick()
	{
		Hide();
		
		if(onAgain != null) onAgain();
	}
	
	void Button_NextClick()
	{
		Hide();
		
		if(onNext != null) onNext();
	}
	
	void Button_ReviewClick()
	{
		RateUsManager.GetInstance().GoToReview();
	}
	
	void AfterRate()
	{		
		Show();
	}
	
	/// <summary>
	/// A solved level gets the perfect text when stars is 3 and the ordinary solved text (which
	/// includes best) otherwise. Both solved branches restore the saved button positions.
	/// </summary>
	public void Show(bool solved, int moves, int best, int maxMoves, int stars, LevelPack pack, int level)
	{
		if(solved)
		{		
			if(stars == 3)
			{
				mapper.texts["Text_Title"].Text = LocalizerDB.GetInstance().GetText("LevelEndPerfect");
				mapper.texts["Text_body"].Text = LocalizerDB.GetInstance().GetText("LevelEndWellPlayed").Replace("_moves_", moves.ToString());
				
				mapper.buttons["Button_Next"].transform.localPosition = nextButtonPosition;
				mapper.buttons["Button_Again"].transform.localPosition = againButtonPosition;

				mapper.buttons["Button_Review"].transform.localPosition = rateButtonPosition;
			}
			else
			{
				mapper.texts["Text_Title"].Text = LocalizerDB.GetInstance().GetText("LevelEndSolved");
				mapper.texts["Text_body"].Text = LocalizerDB.GetInstance().GetText("LevelEndSolvedBody").Replace("_moves_", moves.ToString()).Replace("_best_", best.ToString());
				
				mapper.buttons["Button_Next"].transform.localPosition = nextButtonPosition;
				mapper.buttons["Button_Again"].transform.localPosition = againButtonPosition;
				
				mapper.buttons["Button_Review"].transform.localPosition = rateButtonPosition;
			}
		}
		else
		{
			// This overwrites the parameter, so a failed level shows zero stars and is later
			// stored with zero, which selects the no-stars share caption.
			stars = 0;
			mapper.texts["Text_Title"].Text = LocalizerDB.GetInstance().GetText("LevelEndFailed");
			mapper.texts["Text_body"].Text = LocalizerDB.GetInstance().GetText("LevelEndFailedBody").Replace("_max_moves_", maxMoves.ToString());
	
			
			// The Next button is pushed 100 units along local z. Again is centred between the
			// original Next and Again spots: with Next at x=100 and Again at x=-100, Again lands
			// at x=0.
			mapper.buttons["Button_Next"].transform.localPosition = nextButtonPosition + Vector3.forward * 100f;
			mapper.buttons["Button_Again"].transform.localPosition = Vector3.Lerp(nextButtonPosition, againButtonPosition, 0.5f);
		
			mapper.buttons["Button_Review"].transform.localPosition = rateButtonPosition;
		}
		
		starsComponent.ShowStars(stars, new Color(0.765625f, 0.796875f, 0.12890625f), new Color(0.4f, 0.4f, 0.4f), true);

		this.stars = stars;
		this.moves = moves;
		this.best = best;
		this.level = level;
		this.pack = pack;

		
		Show();
	}
	
	/// <summary>
	/// AfterRate and LocalScreenshot call this directly, which redisplays the last results without
	/// rewriting any text.
	/// </summary>
	public void Show()
	{
		foreach(EZScreenPlacement sp in mapper.placements.Values)
		{
			sp.PositionOnScreen();
		}
		mapper.popupPanel.BringIn();
		
		foreach(AnimationState anims in gameObject.animation)
		{
			if(anims.name.ToUpper().Contains("_IN"))
			{
				animation.Play(anims.name);
			}
		}
		
		AdManager.instance.ShowBottomBanner();
		
		// Hide removes this subscription, so the back event closes the popup only while it is
		// showing.
		InGameScreen.onBack += Hide;
		isShowing = true;
	}
	
		
	public void Hide()
	{
		// The guard covers Hide being called before Awake has created the mapper.
		if(mapper != null) mapper.popupPanel.Dismiss();
		
		foreach(AnimationState anims in gameObject.animation)
		{
			if(anims.name.ToUpper().Contains("_OUT"))
			{
				animation.Play(anims.name);
			}
		}
		
		InGameScreen.onBack -= Hide;
		AdManager.instance.HideBanner();
		isShowing = false;
	}
	
	/// <summary>
	/// If the player is not logged in, both login handlers are attached before Login is called.
	/// Each handler detaches both, so either outcome leaves no subscription behind.
	/// </summary>
	void Button_PostFbClick()
	{
		if(!LoginManager.GetInstance().IsLoggedIn())
		{
			LoginManager.GetInstance().onLogin += OnFBLogin;
			LoginManager.GetInstance().onLoginFailed += OnLoginFailed;
			LoginManager.GetInstance().Login();
		}
		else
		{
			OnFBLogin();
		}
	}
	
	void OnFBLogin()
	{
		LoginManager.GetInstance().onLogin -= OnFBLogin;
		LoginManager.GetInstance().onLoginFailed -= OnLoginFailed;
		
		StartCoroutine(ScreenshotPost());
	}
	
	
	
		
	/// <summary>
	/// Picks a caption by stars: 0, 1 to 2, or 3. With level 7, pack order 1, 12 moves and best 9,
	/// the placeholders become 7, 2, 12 and 9. A null pack yields 0 for %PACK.
	/// </summary>
	IEnumerator ScreenshotPost()
	{
		Hashtable postHT = ServerData.instance.GetFBPostHT();
		
		string text = string.Empty;
		if(this.stars == 0)
		{
			text = postHT["captionNoStars"].ToString();
		}
		else if(this.stars < 3)
		{
			text = postHT["caption1or2Stars"].ToString();
		}
		else
		{
			text = postHT["caption3Stars"].ToString();
		}
		
		text = text.Replace("%LEVEL", this.level.ToString()).Replace("%PACK", (this.pack == null ? 0 : this.pack.order + 1).ToString()).Replace("%MOVES", this.moves.ToString()).Replace("%BEST", this.best.ToString());

		// Written back into the hashtable because the feed path passes the whole table rather than
		// the text.
		postHT["caption"] = text;
		
		// When postMethod matches neither value, nothing is posted.
		if(postHT["postMethod"].ToString() == "postPhoto")
		{
			StartCoroutine(LocalScreenshot(text));
		}
		else if(postHT["postMethod"].ToString() == "postToFeed")
		{
			RemoteScreenshot(postHT);	
		}
		
		
		yield break;
	}
	
	void RemoteScreenshot(Hashtable ht)
	{
		// The board is restarted before its URL is built, so the link describes its initial
		// position.
		Game.anInstance.board.Restart();
		FacebookUtil.onPostFeedFinished += OnPostFeedFinished;
		FacebookUtil.showPostToFeed(ht, ScreenshotsMaker.GetURLForBoard(Game.anInstance.board));			
	}
	
	/// <summary>
	/// Unsubscribes first so that a later post does not report twice. Only success is sent to
	/// metrics.
	/// </summary>
	void OnPostFeedFinished(bool success)
	{
		FacebookUtil.onPostFeedFinished -= OnPostFeedFinished;
		
		if(success)
		{
			Debug.Log("Post to feed completed successfully");
			MetricsManager.GetInstance().NotifyPostFBFeed(pack, level);
		}
	}
	
	void OnPostPhotoFinished(bool success)
	{
		FacebookUtil.onPostPhotoFinished -= OnPostPhotoFinished;
		
		if(success)
		{
			Debug.Log("Post Photo completed successfully");
			MetricsManager.GetInstance().NotifyPostFBPhoto(pack, level);
		}
	}
	
	/// <summary>
	/// Hides the popup and waits 0.1 s. It then waits for the board screenshot, posts the image
	/// from the path that BoardRenderer exposes, and re-shows the popup after 0.2 s.
	/// </summary>
	IEnumerator LocalScreenshot(string text)
	{
		Hide();
		
		yield return new WaitForSeconds(0.1f);
		
		yield return StartCoroutine(Game.anInstance.boardRenderer.TakeScreenshotOfInitialPosition());
		Debug.Log("ScreenshotPost");
		string imagePath = BoardRenderer.IMAGE_PATH;
		FacebookUtil.onPostPhotoFinished += OnPostPhotoFinished;
		FacebookUtil.showPostImage(text, 
									imagePath, 
									ServerData.instance.GetFBPostHT()["link"].ToString());
		yield return new WaitForSeconds(0.2f);
		Show ();
	}
	
	void OnLoginFailed()
	{
		LoginManager.GetInstance().onLogin -= OnFBLogin;
		LoginManager.GetInstance().onLoginFailed -= OnLoginFailed;
	}
	
	void Button_AchievementsClick()
	{
		AchievementManager.instance.ShowAchievements();
	}
}
