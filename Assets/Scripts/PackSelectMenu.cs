/*
 * Shows a scrolling menu of level packs and, when any pack is still locked, of sale packs not yet
 * bought. The single instance is made by finding a scene object and adding this component to it,
 * which starts a coroutine that builds the list over several frames. Show waits until that build
 * has finished (isReady). isShowing makes the button handlers do nothing while the menu is hidden.
 * Clicking a locked pack opens the try-or-buy menu, and a successful purchase refreshes the items.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PackSelectMenu : Menu
{
	private static PackSelectMenu instance = null;
	private List<LevelPackItem> levelPackItems;
	private List<SalePackItem> salePackItems;
	
	private Purchaser purchaser;
	
	public static bool isReady = false;
	public static bool isShowing = false;

    public static PackSelectMenu GetInstance()
    {
        if( instance == null )
        {
            // MakeInstance returns null when the scene object is missing, so a later call tries
            // again.
            instance = MakeInstance();
        }
        
        return instance;
    }
	
	private static PackSelectMenu MakeInstance()
	{
		GameObject menu = GameObject.Find("Screen_LevelPacks");
		
		if( menu == null )
		{
			Debug.LogError( "menu not found!" );
			return null;
		}
		
		// FillPackList starts its coroutine on the new component, so the list is built after this
		// method returns.
		PackSelectMenu script = menu.AddComponent<PackSelectMenu>();
		script.FillPackList();
		return script;
	}
    // Use this for initialization
    void Start ()
	{
		purchaser = Purchaser.GetInstance();
		// Successful purchases refresh the list through OnPurchasePack.
		purchaser.onPurchaseSuceeded += OnPurchasePack;
		purchaser.onPurchaseFailed += OnPurchaseFailed;
	}
	
	void Button_GetMoreHintsClick()
	{
		if( isShowing == false )
			return;
		
		if( ServerData.ready )
		{
			Hide();
			Store.GetInstance().Show();
		}
		else
		{
			UVUtil.ShowAlert( LocalizerDB.GetInstance().GetText( "NoInternetTitle" ),
							LocalizerDB.GetInstance().GetText( "NoInternetBody" ),
							LocalizerDB.GetInstance().GetText( "OK" ) );
		}
	}
	
	void Button_GetMoreLevelsClick()
	{
		Button_GetMoreHintsClick();
	}
	
	public override void Show()
	{
		StartCoroutine( AsyncShow() );
	}
	
	IEnumerator AsyncShow()
	{
		// Yields once per frame until FillPackListAsync sets isReady.
		while( isReady == false )
		{
			yield return true;
		}
		
		isShowing = true;

		// Runs before base.Show so that sale items bought since the last visit are removed first.
		UpdateItems();
		base.Show();
	}
	
	public override void Hide()
	{
		isShowing = false;
		base.Hide();
	}
	
	void Button_BackClick()
	{
		if( isShowing == false )
			return;
		
		Hide();
		MainMenu.GetInstance().Show();		
	}
	
	protected override void OnBack()
	{
		Button_BackClick();
	}
	
	private void FillPackList()
	{
		StartCoroutine( FillPackListAsync() );
	}
	
	private IEnumerator FillPackListAsync()
	{
		levelPackItems = new List<LevelPackItem>();
		salePackItems = new List<SalePackItem>();
		
		PackManager packManager = PackManager.GetInstance();
		
		mapper.scrollList.ClearList( true );
		
		foreach( LevelPack levelPack in packManager.levelPacks )
		{
			// Yields once per pack, so list items are created one per frame.
			yield return true;

			IUIListObject listObject = mapper.scrollList.CreateItem( (GameObject)Resources.Load( "MenuItems/Button_Pack_01" ) );
			GameObject go = listObject.gameObject;
			LevelPackItem newItem = go.AddComponent<LevelPackItem>();
			newItem.LoadPack( levelPack );
			newItem.onClick += OnLoadPack;
			levelPackItems.Add( newItem );
		}
		
		float start = Time.time;
		
		// Checks every 0.1 seconds and stops when server data is ready, when there is no internet,
		// or after more than 3 seconds. For example, data ready at 0.45 seconds ends the wait
		// after about five checks.
		while( ServerData.ready == false && Application.internetReachability != NetworkReachability.NotReachable )
		{
			yield return new WaitForSeconds(0.1f);
			if( Time.time - start > 3 ) // waiting for more than 3 seconds
				break;
		}
		
		
		// Purchased sale packs are skipped. The locked check gives the same answer for every sale
		// pack, so if no level pack is locked the loop breaks and no sale items are added.
		if( ServerData.GetInstance().GetSalePacks() != null )
		{
			foreach( Hashtable salePack in ServerData.GetInstance().GetSalePacks().Values )
			{
				if( Purchaser.GetInstance().HasPurchased( salePack[ "id" ].ToString() ) )
					continue;
				
				bool locked = false;
				foreach( LevelPack levelPack in packManager.levelPacks )
				{
					if( levelPack.IsLocked() )
					{					
						locked = true;
						break;
					}
				}
				
				if( locked == false )
					break;
				
				yield return true;

				IUIListObject listObject = mapper.scrollList.CreateItem( (GameObject)Resources.Load( "MenuItems/Button_Pack_Sale" ) );
				GameObject go = listObject.gameObject;
				SalePackItem newItem = (SalePackItem)go.AddComponent<SalePackItem>();
				newItem.LoadPack( salePack );
				// Kept so that UpdateItems can later remove this row from the scroll list.
				newItem.listObject = listObject;
				newItem.onClick += OnBuySaleClick;
				salePackItems.Add( newItem );
			}
		}
		
		// Set even when server data never arrived, so the menu can still show the level packs.
		isReady = true;
	}
	
	private void OnBuySaleClick( Hashtable salePack )
	{
		if( isShowing == false )
			return;
		
		Debug.Log( "Buy Sale Pack " + salePack[ "id" ].ToString() );
		
		if( ServerData.ready )
		{
			Dictionary<string,DorberiaProduct> products = ServerData.instance.GetLevelPacksForSale();
			// The sale pack id is used as the key into the dictionary of products for sale.
			purchaser.PurchaseProduct( products[ salePack[ "id" ].ToString() ], true );
		}
		else
		{
			UVUtil.ShowAlert( LocalizerDB.GetInstance().GetText( "BuyPack" ),
							LocalizerDB.GetInstance().GetText( "BuyPackNoInternet" ),
							LocalizerDB.GetInstance().GetText( "OK" ) );
		}
						
	}
	
	private void OnLoadPack( LevelPack pack )
	{
		if( isShowing == false )
			return;
		
		if( pack.IsLocked() == false )
		{
			Hide();
			LevelSelectMenu.GetInstance().Show( pack, 1 );
		}
		else
		{			
			// These handlers are added each time a locked pack is clicked. The buy, try and
			// dismiss handlers each remove all three, so they do not pile up.
			TryOrBuyMenu.GetInstance().onBuy += OnBuyPackClick;
			TryOrBuyMenu.GetInstance().onTry += OnTryPackClick;
			TryOrBuyMenu.GetInstance().onDismiss += OnDismissPackClick;
			
			// A price above zero is shown as "$" followed by the price. Zero or less shows an
			// empty label.
			if( pack.GetPrice() > 0 )
            {
				TryOrBuyMenu.GetInstance().Show( pack, "$" + pack.GetPrice().ToString() );
            }
			else
			{
				TryOrBuyMenu.GetInstance().Show( pack, string.Empty );
			}
		}
	}
	
	private void DismissTryBuyDelegates()
	{
		TryOrBuyMenu.GetInstance().onBuy -= OnBuyPackClick;
		TryOrBuyMenu.GetInstance().onTry -= OnTryPackClick;
		TryOrBuyMenu.GetInstance().onDismiss -= OnDismissPackClick;
	}
	
	private void OnBuyPackClick( LevelPack pack )
	{
		DismissTryBuyDelegates();
        
        if (ServerData.ready)
        {
            Dictionary<string, DorberiaProduct> products = ServerData.instance.GetLevelPacksForSale();
            // For a level pack, the product is looked up by its bundle identifier instead of a
            // sale id.
            purchaser.PurchaseProduct(products[pack.bundleIdentifier], true);
        }
        else
        {
            UVUtil.ShowAlert(LocalizerDB.GetInstance().GetText("BuyPack"),
                LocalizerDB.GetInstance().GetText("BuyPackNoInternet"),
                LocalizerDB.GetInstance().GetText("OK"));
        }
        
	}
	
	private void OnTryPackClick( LevelPack pack )
	{
		DismissTryBuyDelegates();
		Hide();
		// Trying a locked pack opens its level select at level 1 without buying it.
		LevelSelectMenu.GetInstance().Show( pack, 1 );
	}
	
	private void OnDismissPackClick()
	{
		DismissTryBuyDelegates();
	}
	
	private void UpdateItems()
	{
		foreach( LevelPackItem item in levelPackItems )
		{
			item.UpdateValues();
		}
		
		foreach( SalePackItem pack in salePackItems )
		{
			// Sale rows for packs bought since the last refresh are taken out of the scroll list.
			if( Purchaser.GetInstance().HasPurchased( pack.pack[ "id" ].ToString() ) )
			{
				mapper.scrollList.RemoveItem( pack.listObject, true );
			}
		}
	}
	
	private void OnPurchasePack( DorberiaProduct product )
	{
		// The product passed in is not used. Every item is refreshed instead.
		UpdateItems();
	}
	
	private void OnPurchaseFailed()
	{
		Debug.LogWarning( "Purchase Failed" );
	}
}
