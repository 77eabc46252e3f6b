/*
 * Lazily attaches a popup controller to the scene object "Popup_GetHints", fills its buttons with
 * hint packs from ServerData, and sends a tapped pack to Purchaser. Show and Hide subscribe and
 * unsubscribe Hide on InGameScreen.onBack, so the back action closes this popup only while it is
 * visible. A purchase subscribes to both purchaser events, and whichever event fires first removes
 * both subscriptions. A successful purchase then refreshes the in-game screen.
 */
using UnityEngine;
using System;

public class GetHintsPopup : Menu
{
	private static GetHintsPopup instance;
	private Purchaser purchaser;

	public static GetHintsPopup GetInstance()
	{
		if (instance == null)
		{
			instance = MakeInstance();
		}
		
		return instance;
    }

	static GetHintsPopup MakeInstance()
	{
		GameObject popup = GameObject.Find("Popup_GetHints");

		if (popup == null)
		{
			Debug.LogError("menu not found!");
			// A null result leaves instance unset, so GetInstance searches again on its next call.
			return null;
		}
		
		GetHintsPopup instance = popup.AddComponent<GetHintsPopup>();

		instance.FillList();

		return instance;
	}

	public override void Show()
	{
		InGameScreen.onBack += Hide;

		base.Show();
	}

	public override void Hide()
	{
		InGameScreen.onBack -= Hide;

		base.Hide();
	}

	void Start()
	{
		purchaser = Purchaser.GetInstance();
	}

	void FillList()
	{
		// Packs whose identifier contains "hintpack4" are skipped without advancing count, so the
		// kept packs fill Button_HintsPack_01, 02 and so on in sale order. For example, packs
		// hintpack1, hintpack4, hintpack2 fill buttons 01 and 02 only.
		int count = 0;
		foreach(DorberiaProduct product in ServerData.instance.GetHintPacksForSale()) {
			if(product.getProductIdentifier().Contains("hintpack4"))
				continue;
			count++;
			HintPurchaseButton button = mapper.buttons["Button_HintsPack_0" + count].gameObject.AddComponent<HintPurchaseButton>();
			button.LoadProduct(product, count);
			button.onClick = OnPurchase;
		}
	}

	void Button_HintsPack_01Click ()
	{
	}

	void Button_HintsPack_02Click ()
	{
	}

	void Button_HintsPack_03Click()
	{
	}

	void Button_HintsPack_04Click()
	{
	}

	void Button_CloseClick ()
	{
		Hide();
	}

	protected override void OnBack() {
		Button_CloseClick();
	}

	private void OnPurchase(DorberiaProduct product) {
		Debug.LogWarning("Handle Purchase " + product.getProductIdentifier());
		// Both handlers are attached for each purchase and removed by whichever result arrives.
		// Without that removal, a later purchase would trigger them twice.
		purchaser.onPurchaseSuceeded += OnPurchaseSucceeded;
		purchaser.onPurchaseFailed += OnPurchaseFailed;
		purchaser.PurchaseProduct(product, true);
		// The popup closes as soon as the purchase starts, without waiting for its result.
		Hide();

	}

	void OnPurchaseSucceeded(DorberiaProduct product) {
		purchaser.onPurchaseSuceeded -= OnPurchaseSucceeded;
		purchaser.onPurchaseFailed -= OnPurchaseFailed;

		InGameScreen.GetInstance().UpdateVisual();
	}
	void OnPurchaseFailed() {
		purchaser.onPurchaseSuceeded -= OnPurchaseSucceeded;
		purchaser.onPurchaseFailed -= OnPurchaseFailed;
	}
}
