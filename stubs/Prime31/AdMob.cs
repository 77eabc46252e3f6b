// Stand-in for Prime31's AdMob plugin: ads load at once; a shown ad is printed.
using System;

namespace Prime31
{
	public enum AdMobBanner { Phone_320x50, Tablet_300x250, Tablet_468x60, Tablet_728x90, SmartBanner }
	public enum AdMobLocation { TopLeft, TopCenter, TopRight, Centered, BottomLeft, BottomCenter, BottomRight }

	public static class AdMob
	{
		public static Action receivedAdEvent;
		public static Action interstitialReceivedAdEvent;
		static bool interstitialReady;

		public static void createBanner(string publisherId, string adUnitId, AdMobBanner type, AdMobLocation placement)
		{
			Console.WriteLine("[ad] AdMob banner " + type + " at " + placement);
			// Fires inside this call with no request made, whereas the plugin fires it only after
			// an ad loads.
			receivedAdEvent?.Invoke();
		}

		public static void destroyBanner() => Console.WriteLine("[ad] AdMob banner removed");

		public static void requestInterstitial(string publisherId, string adUnitId)
		{
			interstitialReady = true;
			interstitialReceivedAdEvent?.Invoke();
		}

		public static bool isInterstitialReady() => interstitialReady;

		public static void displayInterstitial()
		{
			if (!interstitialReady) return;
			interstitialReady = false;
			Console.WriteLine("[ad] AdMob interstitial shown and closed");
		}
	}
}
