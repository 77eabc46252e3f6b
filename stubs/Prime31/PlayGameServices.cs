// Stand-in for Prime31's Play Game Services plugin: sign-in succeeds for a local player; achievements unlocked are printed.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GPGPlayerInfo
	{
		public string playerId, name;
	}

	public static class GPGManager
	{
		public static Action<string> authenticationSucceededEvent;
		public static Action<string> authenticationFailedEvent;
		public static Action userSignedOutEvent;
	}

	public static class PlayGameServices
	{
		public static readonly GPGPlayerInfo localPlayer = new GPGPlayerInfo { playerId = "local-player", name = "Local Player" };
		public static readonly HashSet<string> unlocked = new HashSet<string>();
		static bool signedIn;

		public static void enableDebugLog(bool shouldEnable) { }
		public static bool isSignedIn() => signedIn;
		public static GPGPlayerInfo getLocalPlayerInfo() => signedIn ? localPlayer : null;
		/// <summary>
		/// Signs in just as authenticate does, so a silent attempt always succeeds, even with no
		/// earlier sign-in.
		/// </summary>
		public static void attemptSilentAuthentication() => authenticate();

		public static void authenticate()
		{
			signedIn = true;
			Console.WriteLine("[signin] Play Games: " + localPlayer.name);
			GPGManager.authenticationSucceededEvent?.Invoke(localPlayer.playerId);
		}

		public static void signOut()
		{
			signedIn = false;
			Console.WriteLine("[signin] Play Games: signed out");
			GPGManager.userSignedOutEvent?.Invoke();
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			if (unlocked.Add(achievementId)) Console.WriteLine("[achievement] unlocked " + achievementId);
		}

		public static void showAchievements() => Console.WriteLine("[achievement] list: " + string.Join(", ", unlocked));
	}
}
