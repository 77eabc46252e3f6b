// TrialCompleteMenu: the offer shown when a locked pack's trial levels are done: buy it, buy all, or leave.
using UnityEngine;
using System;

/// <summary>
/// Popup offered when a pack's trial ends. The caller wires the three callbacks; each button hides
/// the popup before invoking its callback.
/// </summary>
public class TrialCompleteMenu : Menu
{
	public Action<LevelPack> onBuy;
	public Action onBuyAll;
	public Action onDismiss;

	private LevelPack pack;

	private static TrialCompleteMenu instance;

	public static TrialCompleteMenu GetInstance()
	{
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static TrialCompleteMenu MakeInstance()
	{
		GameObject go = GameObject.Find("Popup_TrialComplete");
		if (go == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return go.AddComponent<TrialCompleteMenu>();
	}

	/// <summary>
	/// The pack is kept for Button_BuyClick to pass to onBuy. Each '5' character in the localized
	/// body is replaced by the price string, and the two price labels show the single-pack price
	/// and the all-packs price.
	/// </summary>
	public void Show(LevelPack pack, string price, string allPacksPrice)
	{
		this.pack = pack;
		mapper.texts["Text_Title"].Text = LocalizerDB.GetInstance().GetText("TrialCompleteTitle");
		mapper.texts["Text_Body"].Text = LocalizerDB.GetInstance().GetText("TrialCompleteBody").Replace("5", price);
		mapper.texts["Text_Right"].Text = price;
		mapper.texts["Text_AllRight"].Text = allPacksPrice;
		base.Show();
	}

	private void Button_BuyClick()
	{
		Hide();
		if (onBuy != null) onBuy(pack);
	}

	private void Button_BuyAllClick()
	{
		Hide();
		if (onBuyAll != null) onBuyAll();
	}

	private void Button_CloseClick()
	{
		Hide();
		if (onDismiss != null) onDismiss();
	}

	/// <summary>
	/// Back behaves like Close, so onDismiss runs.
	/// </summary>
	protected override void OnBack()
	{
		Button_CloseClick();
	}
}
