/*
 * Debug overlay that draws five fixed-size immediate-mode buttons every GUI pass, each forwarding
 * to the matching AdManager call. It relies on AdManager.instance already being assigned, which
 * happens in AdManager.Start.
 */
using UnityEngine;

public class AdManagerGUI : MonoBehaviour {

	void OnGUI () {
		if(GUILayout.Button("Show Interstitial", GUILayout.Width(200), GUILayout.Height(100)))
			AdManager.instance.ShowInterstitialAd();

		if(GUILayout.Button("Show Bottom Banner", GUILayout.Width(200), GUILayout.Height(100)))
			AdManager.instance.ShowBottomBanner();

		if(GUILayout.Button("Hide Banner", GUILayout.Width(200), GUILayout.Height(100)))
			AdManager.instance.HideBanner();

		if(GUILayout.Button("Show Video", GUILayout.Width(200), GUILayout.Height(100)))
			AdManager.instance.ShowVideo();

		if(GUILayout.Button("Show V4C", GUILayout.Width(200), GUILayout.Height(100)))
			AdManager.instance.ShowV4C();
	
	}
	
}
