/*
 * Checks that btnFree leads to the main menu and btnPlay to a world select that lists meadow,
 * desert and a tinted space six units apart.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void MenusLeadToTheWorldSelectWithThreeWorlds()
	{
		Game.Start();
		Assert.Contains("button btnFree", Game.Look());

		Game.Click("btnFree");
		Assert.Contains("button btnPlay", Game.Look());

		Game.Click("btnPlay");
		string look = Game.Look();
		Assert.Contains("button meadow (0, 0)", look);
		Assert.Contains("button desert (6, 0)", look);
		Assert.Matches("button space \\(12, 0\\) tint", look);
		Assert.DoesNotContain("button btnPlay", look);
	}
}
