/*
 * Spawns a 100-point group of the Nomad faction walking in from the map edge, unless the colony
 * already has more than five slaves among its free colonists. It then logs a history event that
 * points at the first pawn and gives the group a brain that visits a chill spot near the colony.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using RimWorld.SquadAI;

namespace Slavers
{
	class IncidentWorker_Nomads : IncidentWorker_NeutralGroup
	{
		public override bool TryExecute(IncidentParms parms)
		{
			if (!base.TryResolveParms(parms))
			{
				return false;
			}
			int slaves = 0;
			foreach (Pawn p in Find.ListerPawns.FreeColonists)
			{
				if (p.kindDef == PawnKindDefOf.Slave)
				{
					slaves++;
				}
			}
			// Six or more slaves stop the event; five still allow it.
			if (slaves > 5)
			{
				return false;
			}
			// Replaces whatever faction base resolution chose with the first Nomad faction.
			parms.faction = Find.FactionManager.FirstFactionOfDef(FactionDef.Named("Nomad"));
			parms.generateFightersOnly = false;		
			parms.raidArrivalMode = PawnsArriveMode.EdgeWalkIn;
			parms.points = 100f;

			List<Pawn> list = base.SpawnPawns(parms);
			// Reports failure when no pawns spawned.
			if (list.Count == 0)
			{
				return false;
			}

			string visitorDesc = "A group of nomads with no ties to other factions in the region are passing through. It appears they aren't aware of your colony's reputation. They won't be missed if they disappear...";
			Find.History.AddGameEvent(visitorDesc, GameEventType.Misc, true, list[0], string.Empty);

			IntVec3 randomChillNearColonySpot = RCellFinder.RandomChillNearColonySpot(list[0].Position);
			StateGraph visitGraph = GraphMaker.VisitColonyGraph(parms.faction, randomChillNearColonySpot);
			BrainMaker.MakeNewBrain(parms.faction, visitGraph, list);

			return true;
		}
	}
}
