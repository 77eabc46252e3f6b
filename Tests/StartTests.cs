using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTheMainMenu()
	{
		var o = Play.Run("", "wait 6");
		Assert.Contains("== Screen_Main ==", Play.After(o, "wait 6"));
	}
}
