/*
 * Builds and shows the level grid for one pack. GetInstance adds the component to "Screen_Pack"
 * and fills the list across frames, setting isReady at the end. Show waits for isReady, titles the
 * screen with the pack, refreshes every button's stars and locks, then shows the menu. A click
 * plays an allowed level or, for a locked pack past its trial, opens the trial menu, whose buy and
 * dismiss callbacks unregister themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class LevelSelectMenu : Menu
{
	List<LevelSelectButton> levelSelectButtons;
	
	static LevelSelectMenu instance = null;		
	
	Purchaser purchaser;
	
	
	/// <summary>
	/// These are static: Show waits on isReady, and the parameterless Show reuses the last pack.
	/// </summary>
	public static bool isReady;
	public static LevelPack pack;
	
	int count;
	
	public static LevelSelectMenu GetInstance()
	{
		if(instance == null)
		{
			instance = MakeInstance();
		}
		return instance;
	}
	
	/// <summary>
	/// Subscribes to the purchaser's success and failure events once, when the component starts.
	/// </summary>
	void Start()
	{
		purchaser = Purchaser.GetInstance();
		purchaser.onPurchaseSuceeded += OnPurchasePack;
		purchaser.onPurchaseFailed += OnPurchaseFailed;
	}
	
	static LevelSelectMenu MakeInstance()
	{
		GameObject menuGo = GameObject.Find("Screen_Pack");
		if(menuGo == null)
		{
			Debug.LogError("menu not found!");
			return null;
		}
		else
		{
			LevelSelectMenu thisInstance = menuGo.AddComponent<LevelSelectMenu>();
			
			thisInstance.FillLevelList();
			
			return thisInstance;
		}
	}
			
	void FillLevelList()
	{
		StartCoroutine(FillLevelListAsync());		
	}
	
	
	/// <summary>
	/// Walks four scroll items of 25 levels each. For a child named like a level button, it drops
	/// the first 14 characters and parses the rest. Group 2 with number 3 becomes level 2*25+3 =
	/// 53.
	/// </summary>
	IEnumerator FillLevelListAsync()
	{
		levelSelectButtons = new List<LevelSelectButton>();
		
		for(int i = 0; i < 4; ++i)
		{
			IUIListObject levelGroupListItem = mapper.scrollList.GetItem(i);
			
			foreach(Transform child in levelGroupListItem.transform)
			{
				// count is a field that never resets, so the coroutine yields on every second
				// child across all groups, spreading the work over frames.
				if(++count % 2 == 0) yield return true;
				
				if(child.name.Contains("Button_Level_"))
				{
					LevelSelectButton lsButton = child.gameObject.AddComponent<LevelSelectButton>();
					int level = int.Parse(child.name.Remove(0, 14));
					lsButton.level = i * 25 + level;
					lsButton.onClick = LevelClick;
					levelSelectButtons.Add(lsButton);
				}
				else if(child.name == "Text_1-25")
				{
					SpriteText text = child.GetComponent<SpriteText>();
					// Labels each group's range, for example "26-50" when i is 1.
					text.Text = (i * 25 + 1).ToString() + "-" + ((i + 1) * 25).ToString();
				}
			}			
		}
		
		isReady = true;
	}
	
	override public void Show()
	{
		Show(pack);
	}
	
	public void Show(LevelPack _pack)
	{
		StartCoroutine(ShowAsync(_pack));
	}
	
	public void Show(LevelPack pack, int level)
	{
		Show(pack);
		// Each scroll item holds 25 levels, so level 60 scrolls to item 2.
		mapper.scrollList.ScrollToItem(level / 25, 0.1f);
	}
	
	IEnumerator ShowAsync(LevelPack _pack)
	{
		while(!isReady) yield return true;

		pack = _pack;
		
		// The pack number is order+1 padded to two digits, so order 4 shows "05." followed by the
		// name.
		mapper.texts["Text_PackName"].Text = (pack.order + 1).ToString("00") + "." + pack.name;

		UpdateStarsAndLocks();
		
		base.Show();
	}

	void UpdateStarsAndLocks()
	{
		foreach(LevelSelectButton lsb in levelSelectButtons)
		{
			lsb.stars = pack.GetStarsForLevel(lsb.level);
			lsb.isLocked = pack.IsLevelLocked(lsb.level);
			lsb.Refresh();
		}		
	}
	
	void LevelClick(int level)
	{				
		// Locked levels ignore the click. An unlocked pack, or a level within trialLevels, starts
		// play.
		if(pack.IsLevelLocked(level)) return;
		
		if(! pack.IsLocked() || level <= pack.trialLevels)
		{
			Hide();
			InGameScreen.GetInstance().Show(pack, level);
		}
		else
		{			
			string packAllPrice = string.Empty;
			
			DorberiaProduct allPacks = ServerData.instance.GetAllPacksProduct();
			if(allPacks != null)
			{
				// This stays empty when the server offers no all-packs product.
				packAllPrice = "$" + allPacks.getPrice();
			}
			
			// All three handlers are attached before the menu opens, and each of them calls
			// UnreigisterDelegatesTrial to detach all three.
			TrialCompleteMenu.GetInstance().onBuy += OnBuyPack;
			TrialCompleteMenu.GetInstance().onDismiss += OnDismissPack;
			TrialCompleteMenu.GetInstance().onBuyAll += OnBuyAllPacks;
			TrialCompleteMenu.GetInstance().Show(pack, 
											 "$" + pack.GetPrice(),
										    packAllPrice);
		}		
	}
	
	void UnreigisterDelegatesTrial()
	{
		TrialCompleteMenu.GetInstance().onBuy -= OnBuyPack;
		TrialCompleteMenu.GetInstance().onDismiss -= OnDismissPack;
		TrialCompleteMenu.GetInstance().onBuyAll -= OnBuyAllPacks;
	}
	
	void OnBuyPack(LevelPack pack)
	{		
		UnreigisterDelegatesTrial();
		if(ServerData.ready)
		{
			Dictionary<string, DorberiaProduct> levelPacksForSale = ServerData.instance.GetLevelPacksForSale();
			// The product is looked up by the pack's bundleIdentifier. When server data isn't
			// ready, a no-internet alert is shown instead.
			purchaser.PurchaseProduct(levelPacksForSale[pack.bundleIdentifier], true);
		}
		else
		{			
			UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("BuyPack"), LocalizerDB.GetInstance().GetText("BuyPackNoInternet"), LocalizerDB.GetInstance().GetText("OK"));
		}
	}
	
	void OnBuyAllPacks()
	{
		UnreigisterDelegatesTrial();
		
		DorberiaProduct allPacks = ServerData.instance.GetAllPacksProduct();		
		// A missing all-packs product also leads to the no-internet alert.
		if(ServerData.ready && allPacks != null)
		{
			Purchaser.GetInstance().PurchaseProduct(allPacks, true);
		}
		else
		{
			UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("BuyPack"), LocalizerDB.GetInstance().GetText("BuyPackNoInternet"), LocalizerDB.GetInstance().GetText("OK"));
		}
	}
	
	void OnDismissPack()
	{
		UnreigisterDelegatesTrial();
	}
	
	void Button_BackClick()
	{
		Hide();
		
		PackSelectMenu.GetInstance().Show();
	}
	
	override protected void OnBack()
	{
		Button_BackClick();
	}
	
	void OnPurchasePack(DorberiaProduct product)
	{
	}
	
	void OnPurchaseFailed()
	{
	}
}
