/*
 * Binds one hint pack to a numbered slot of the hints popup. LoadProduct maps the object's
 * children and stores the slot number. UpdateValues writes the hint count and price into
 * Text_Left_0N and Text_Right_0N and points Button_HintsPack_0N at Click, which passes the product
 * to onClick.
 */
using UnityEngine;
using System;

public class HintPurchaseButton : MonoBehaviour
{
	private DorberiaProduct product;
	private ObjectMapper mapper;
	private int ord;

	public Action<DorberiaProduct> onClick;

	public void LoadProduct(DorberiaProduct product, int ord)
	{
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);

		this.ord = ord;

		if(product == null) {
			Debug.Log("null product");
		}
		this.product = product;

		UpdateValues();
	}

	void Click() {
		if(onClick != null) {
			onClick(product);
		}
	}

	public void UpdateValues() {


		// A count of 10000 or more shows the localized "Unlimited" text alone. A count of 25 shows
		// "25" followed by the localized word for hints.
		if(product.getHints() < 10000) {
			Debug.Log("Text_Left_0" + ord);
			mapper.texts["Text_Left_0" + ord].Text = product.getHints().ToString() + " " + LocalizerDB.GetInstance().GetText("Hints");
		} else {
			mapper.texts["Text_Left_0" + ord].Text = LocalizerDB.GetInstance().GetText("Unlimited");
		}
		mapper.texts["Text_Right_0" + ord].Text = "$" + product.getPrice();
		mapper.buttons["Button_HintsPack_0" + ord].scriptWithMethodToInvoke = this;
		mapper.buttons["Button_HintsPack_0" + ord].methodToInvoke = "Click";
	}
}
