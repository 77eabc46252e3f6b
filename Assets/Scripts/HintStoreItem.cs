/*
 * Fills a single store entry that uses fixed child names: hint count, localized description and
 * the store-formatted price. Clicks on Button_HintsPack_01 are routed to onClick with the loaded
 * product.
 */
using UnityEngine;
using System;

public class HintStoreItem : MonoBehaviour
{
	private DorberiaProduct product;
	private ObjectMapper mapper;

	public Action<DorberiaProduct> onClick;

	public void LoadProduct(DorberiaProduct product)
	{
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);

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

		// Unlike the popup button, the hints suffix is also appended after "Unlimited", giving
		// text such as "Unlimited Hints".
		mapper.texts["Number_Hints"].Text = ((product.getHints() < 10000) ? (product.getHints().ToString()) : (LocalizerDB.GetInstance().GetText("Unlimited")))
			+ " " + LocalizerDB.GetInstance().GetText("Hints");

		// A description that has no entry in the table is shown as written.
		mapper.texts["Text_Description"].Text = LocalizerDB.GetInstance().GetTextOrKey(product.getDescription());
		mapper.texts["Number_Price"].Text = product.formattedPrice;
		mapper.buttons["Button_HintsPack_01"].scriptWithMethodToInvoke = this;
		mapper.buttons["Button_HintsPack_01"].methodToInvoke = "Click";
	}
}
