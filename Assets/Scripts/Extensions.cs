// Extensions: number conversion and rich-text helpers used across the game.
public static class Extensions
{
	public static long ToLong(this object obj) { return UVUtil.ToLong(obj); }
	public static string Colored(this string text, Colors color) { return "<color=" + color + ">" + text + "</color>"; }
	public static string Bold(this string text) { return "<b>" + text + "</b>"; }
}
