/*
 * Boots the game and checks that init logs no errors, sets the singleton instance, reads the
 * coin-bag multipliers and builds inventory, save and language manager.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void MinimalInitReadsParamsObjectivesAndTextsWithoutError()
	{
		GameSingleton game = GameBoot.Start();

		Assert.Empty( GameBoot.errors );
		Assert.Same( game, GameSingleton.instance );
		Assert.Equal( new[] { 1, 2, 3 }, GameParams.COINSBAG_MULTIPLIERS );
		Assert.NotNull( game.inventory );
		Assert.NotNull( game.save );
		Assert.NotNull( game.langManager );
	}
}
