/*
 * A popup offers to try or buy a level pack. The component is attached on first use to the
 * existing scene object "Popup_TryPack_01". Show stores the pack and fills the texts. Each button
 * handler hides the popup before invoking its callback with that stored pack.
 */
using UnityEngine;
using System;



public class TryOrBuyMenu : Menu
{
	public Action<LevelPack> onTry;
	public Action<LevelPack> onBuy;
	public Action onDismiss;

	private LevelPack pack;

	private static TryOrBuyMenu instance = null;

	

	public static TryOrBuyMenu GetInstance()
	{
		if (instance == null)
		{
			instance = MakeInstance();
		}
		return instance;
	}

	/// <summary>
	/// When the object is missing this returns null, which leaves instance null so the next
	/// GetInstance call searches again.
	/// </summary>
	private static TryOrBuyMenu MakeInstance()
	{
		GameObject go =  GameObject.Find("Popup_TryPack_01");
		if(go == null)
		{
			Debug.LogError("menu not found!");
			return null;
		}
		else
		{

			TryOrBuyMenu comp = go.AddComponent<TryOrBuyMenu>();
			return comp;
		}
	}
		
	 
	public void Show(LevelPack pack, string price)
	{
		this.pack = pack;
		mapper.texts["Text_Title"].Text = LocalizerDB.GetInstance().GetText("BuyOrTryTitle");
		// Every "5" character in the localized body is replaced by the price string.
		mapper.texts["Text_Body"].Text = LocalizerDB.GetInstance().GetText("BuyOrTryBody").Replace("5", price);
		mapper.texts["Text_Right"].Text = price;
		base.Show();
	}

	public override void Hide ()
	{
		base.Hide ();
	}

	private void Button_BuyClick()
	{
		Hide();
		if (onBuy != null) onBuy(pack);
	}

	private void Button_TrialClick()
	{
		Hide();
		if (onTry != null) onTry(pack);
	}

	private void Button_CloseClick()
	{
		Hide();
		if (onDismiss != null) onDismiss();
	}

	protected override void OnBack ()
	{
		// The back action behaves exactly like the close button, so onDismiss fires.
		Button_CloseClick();
	}
}
