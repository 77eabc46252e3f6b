/*
 * Wraps a Hashtable describing a store product and reads typed fields from it: id, formatted
 * price, numeric price, description text, hint count and a list of pack ids. A missing "hints" key
 * gives 0 and a missing "packs" key gives null, while the other keys are read directly.
 */
using UnityEngine;
using System.Collections;
using P31RestKit;

public class DorberiaProduct
{
		public Hashtable product;

		public DorberiaProduct (Hashtable product)
		{
				this.product = product;
		}

		public string formattedPrice {
				get {
						return (string)product ["formattedPrice"];
				}
				set {
						product ["formattedPrice"] = value;
				}
		}

		public string getPrice ()
		{
				double price = UVUtil.ToDouble (product ["price"]);
				return price.ToString ();
		}

		public string getDescription ()
		{
				return product ["text"].ToString ();
		}

		public float getFloatPrice ()
		{
				double price = UVUtil.ToDouble (product ["price"]);
				return (float)price;
		}

		public long getHints ()
		{
				if (product.ContainsKey ("hints")) {
						return UVUtil.ToLong (product ["hints"]);
				}
				return 0;
		}

		public string[] getPackIds ()
		{
		
				if (product.ContainsKey ("packs")) {
						ArrayList packsArray = (ArrayList)product ["packs"];
						string[] idsArray = new string[packsArray.Count];
						int n = 0;
						// The foreach casts each element to string, so a non-string entry in
						// "packs" throws InvalidCastException.
						foreach (string val in packsArray) {
								idsArray [n++] = val;
						}
						return idsArray;
				}
				return null;
		}

		public string getProductIdentifier ()
		{
				return (string)product ["id"];
		}

		public override string ToString ()
		{
				return "[DorberiaProduct] " + getProductIdentifier () + "    $" + getPrice () + "   " + getHints () + " Hints";
		}

}
