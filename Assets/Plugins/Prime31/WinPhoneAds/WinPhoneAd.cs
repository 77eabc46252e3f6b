using System;
using System.Runtime.CompilerServices;
using UnityEngine;


namespace Prime31.WinPhoneAds
{
	/// <summary>
	/// Static events keep their subscribers alive until they unsubscribe, so remove handlers when
	/// the subscribing object is destroyed.
	/// </summary>
	public static class WinPhoneAd
	{
		public static event Action<string,bool> adIsEngagedChangedEvent;
		
		/// <summary>
		/// fired when an ad is successfully refreshed
		/// </summary>
		public static event Action<string> adRefreshedEvent;
		
		/// <summary>
		/// fired when an ad encounters an error. Only called if your adUnits have error handling attached to them. string is error message
		/// </summary>
		public static event Action<string,Exception,string> adErrorOccurredEvent;
		
		/// <summary>
		/// fired when an ad is successfully loaded for the first time
		/// </summary>
		public static event Action<string> adLoadedEvent;
	
	
		public static void createAdControl( WinPhoneAdConfig adConfig )
		{}
	
	
		public static void refresh()
		{}
	
	
		public static void removeAd()
		{}
		
	}
}
