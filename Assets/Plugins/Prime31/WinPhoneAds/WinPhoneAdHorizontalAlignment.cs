/*
 * Horizontal placements for WinPhoneAdConfig.horizontalAlignment; Center comes first, so it is the
 * value of an unset field.
 */
namespace Prime31.WinPhoneAds
{
	public enum WinPhoneAdHorizontalAlignment
	{
		Center,
		Left,
		Right,
		Stretch
	}
}
