// Stand-in for the Chartboost Android plugin: interstitials cache at once; a shown one is printed and reported finished.
using System;
using System.Collections.Generic;

public class CBLocation
{
	public static readonly CBLocation Default = new CBLocation("Default");
	readonly string name;
	public CBLocation(string name) { this.name = name; }
	public override string ToString() => name;
}

public static class ChartboostAndroidManager
{
	public static Action<string> didFinishInterstitialEvent;
}

public static class ChartboostAndroid
{
	static readonly HashSet<string> cached = new HashSet<string>();

	public static void init(string appId, string appSignature, bool shouldRequestInterstitialsInFirstSession) { }
	public static void cacheInterstitial(CBLocation location) => cached.Add(location.ToString());
	public static bool hasCachedInterstitial(CBLocation location) => cached.Contains(location.ToString());

	public static void showInterstitial(CBLocation location)
	{
		if (!cached.Remove(location.ToString())) return;
		Console.WriteLine("[ad] Chartboost interstitial at " + location + " shown and closed");
		// The finish event fires inside this call, while in Chartboost it fires only after the
		// user closes the ad.
		ChartboostAndroidManager.didFinishInterstitialEvent?.Invoke(location.ToString());
	}
}
