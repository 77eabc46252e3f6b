// Stand-in for NBidi's bidirectional text reordering: returns its text (no supported language is right-to-left).
namespace NBidi
{
	public static class NBidi
	{
		public static string LogicalToVisual(string logical) => logical;
	}
}
