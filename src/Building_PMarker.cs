/*
 * The security camera: a building with a name that prisoners can be transferred to. The name is
 * never null and is saved with the game.
 */
using Verse;

namespace Slavers
{
	class Building_PMarker : Building
	{
		public string markerName = "";

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.LookValue<string>(ref this.markerName, "markerName", "", false);
		}
	}
}
