using UnityEngine;


namespace Prime31.WinPhoneAds
{
	/// <summary>
	/// Fields start at their type defaults: null strings and margins, zero width and height, and
	/// Center alignments. Set each one before passing the config to createAdControl. The margins
	/// are a RectOffset, so they hold whole numbers.
	/// </summary>
	public class WinPhoneAdConfig
	{
		/// <summary>
		/// the application id from pubcenter
		/// </summary>
		public string applicationId;
		
		/// <summary>
		/// the ad unit id from pubcenter
		/// </summary>
		public string adUnitId;
		
		/// <summary>
		/// alignment of ad container within the control
		/// </summary>
		public WinPhoneAdHorizontalAlignment horizontalAlignment;
	
		/// <summary>
		/// alignment of ad container within the control
		/// </summary>
		public WinPhoneAdVerticalAlignment verticalAlignment;
		
		/// <summary>
		/// the width of the ad being displayed in device-independent units
		/// </summary>
		public double width;
		
		/// <summary>
		/// the height of the ad being displayed in device-independent units
		/// </summary>
		public double height;
	
		/// <summary>
		/// MS has inclukded an AdControl design-time property called Margins, but it seems like it's broken. Erratic
		/// behavior, including crashing the app and not rendering the ad, are signs of it being broken. Use these
		/// margins until MS figures this out.
		/// </summary>
		public RectOffset margins;
	
		
		/// <summary>
		/// Whether automatic ad refresh is enabled. True is the default.
		/// </summary>
		public bool isAutoRefreshEnabled;
	}
}
