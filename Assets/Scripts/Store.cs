// Store: the hint store screen; each hint pack for sale is a row that buys it through Purchaser.
using UnityEngine;

/// <summary>
/// Lazily created singleton on the existing Screen_Store object; if that object is missing,
/// GetInstance logs an error and returns null, and the next call searches again.
/// </summary>
public class Store : Menu
{
	private static Store instance;

	public static Store GetInstance()
	{
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static Store MakeInstance()
	{
		GameObject screen = GameObject.Find("Screen_Store");
		if (screen == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return screen.AddComponent<Store>();
	}

	/// <summary>
	/// The list is rebuilt on every Show so that it reflects the hint packs ServerData offers at
	/// that moment.
	/// </summary>
	public override void Show()
	{
		FillList();
		base.Show();
	}

	/// <summary>
	/// Each product becomes one row built from the MenuItems/Item_HintsPack prefab, with a
	/// HintStoreItem added; that item's onClick sends the product to OnBuy. A null product array
	/// leaves the list empty.
	/// </summary>
	void FillList()
	{
		mapper.scrollList.ClearList(true);
		DorberiaProduct[] products = ServerData.instance.GetHintPacksForSale();
		if (products == null) return;
		foreach (DorberiaProduct product in products) {
			IUIListObject listObject = mapper.scrollList.CreateItem((GameObject)Resources.Load("MenuItems/Item_HintsPack"));
			HintStoreItem item = listObject.gameObject.AddComponent<HintStoreItem>();
			item.LoadProduct(product);
			item.onClick = OnBuy;
		}
	}

	void OnBuy(DorberiaProduct product)
	{
		Purchaser.GetInstance().PurchaseProduct(product, true);
	}

	void Button_BackClick()
	{
		Hide();
		MainMenu.GetInstance().Show();
	}

	/// <summary>
	/// The device back key does the same as the Back button: hide this screen, then show the main
	/// menu.
	/// </summary>
	protected override void OnBack()
	{
		Button_BackClick();
	}
}
