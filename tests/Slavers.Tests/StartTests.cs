/*
 * Checks that one tick after a new game, the GameStartDialog key translates to the mod's opening
 * text.
 */
using Verse;
using Xunit;

namespace Slavers.Tests
{
	public class StartTests
	{
		[Fact]
		public void LoadingTheModSetsTheStartTextAfterOneFrame()
		{
			World.New();
			Find.TickManager.DoSingleTick();
			Assert.StartsWith("Well, that didn't go exactly as planned.", "GameStartDialog".Translate());
		}
	}
}
