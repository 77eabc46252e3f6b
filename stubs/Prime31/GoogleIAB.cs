// Stand-in for Prime31's Google Play billing plugin: billing is supported, inventory is empty, every purchase fails unpaid; a test may raise the manager's events itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GooglePurchase
	{
		public string orderId, productId, purchaseToken, developerPayload;
		public override string ToString() => "<GooglePurchase> productId: " + productId + ", orderId: " + orderId;
	}

	public class GoogleSkuInfo
	{
		public string productId, title, price, description;
		public override string ToString() => "<GoogleSkuInfo> productId: " + productId + ", price: " + price;
	}

	public static class GoogleIABManager
	{
		public static Action billingSupportedEvent;
		public static Action<string> billingNotSupportedEvent;
		public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static Action<string> queryInventoryFailedEvent;
		public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static Action<GooglePurchase> purchaseSucceededEvent;
		public static Action<string, int> purchaseFailedEvent;
		public static Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static Action<string> consumePurchaseFailedEvent;
	}

	public static class GoogleIAB
	{
		public static void init(string publicKey) => NativeCallbacks.Post(() => GoogleIABManager.billingSupportedEvent?.Invoke());

		/// <summary>
		/// Answers at once with empty purchase and SKU lists, whatever skus asks for, whereas the
		/// plugin queries Google Play.
		/// </summary>
		public static void queryInventory(string[] skus) => GoogleIABManager.queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), new List<GoogleSkuInfo>());

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			Console.WriteLine("[purchase] failed " + sku + " (unpaid)");
			// Every purchase fails inside this call, with no store dialog shown.
			GoogleIABManager.purchaseFailedEvent?.Invoke("Purchase not paid: " + sku, 1);
		}

		public static void consumeProduct(string sku)
		{
			Console.WriteLine("[purchase] consumed " + sku);
			// Reports success for any sku, even one never bought.
			GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(new GooglePurchase { productId = sku });
		}
	}

	internal sealed class NativeCallbacks : MonoBehaviour
	{
		static NativeCallbacks host;
		static readonly Queue<Action> queue = new Queue<Action>();

		internal static void Post(Action action)
		{
			if (!host)
			{
				queue.Clear();
				GameObject go = new GameObject("NativeCallbacks");
				DontDestroyOnLoad(go);
				host = go.AddComponent<NativeCallbacks>();
			}
			queue.Enqueue(action);
		}

		void Update() { while (queue.Count > 0) queue.Dequeue()(); }
	}
}
