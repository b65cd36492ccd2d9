/*
 * Warns when free colonists who are not slaves carry the Toiled thought. The list is rebuilt at
 * most once every 600 ticks and cached in between. The report on a rebuild tick is always
 * inactive, and later reports name the first cached pawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;
using Verse.Sound;
using RimWorld.SquadAI;

namespace Slavers
{
	class Alert_Toiled : Alert_Medium
	{
		private int nextCheck = 0;
		private IEnumerable<Pawn> ToiledColonists = null;

		public override string FullLabel
		{
			get { return "Slavers working"; }
		}

		public override string FullExplanation
		{
			get { return "One or more colonist slavers are unhappy because they have to work for a living. Work in the colony should be done by slaves."; }
		}

		public override AlertReport Report
		{
			get
			{
				// A positive gap means the cache is still current; nextCheck starts at 0, so the
				// first report rebuilds.
				if (nextCheck - Find.TickManager.TicksGame > 0)
				{
					if (ToiledColonists == null)
					{
						return AlertReport.Inactive;
					}
					// Pawns in the cache may have left or lost the thought since the last rebuild.
					return AlertReport.CulpritIs(ToiledColonists.FirstOrDefault());
				}
				else
				{
					nextCheck = Find.TickManager.TicksGame + 600; // refresh the list periodically, pawns may move in and out of the map
					List<Pawn> slavers = new List<Pawn>();
					foreach (Pawn p in Find.ListerPawns.FreeColonists)
					{
						// Slave-kind colonists are left out, so only slavers with the Toiled
						// thought count.
						if (p.IsColonist && p.kindDef != PawnKindDefOf.Slave && p.needs.mood.thoughts.DistinctThoughtDefs.Contains(ThoughtDef.Named("Toiled")))
						{
							slavers.Add(p);
						}
					}
					ToiledColonists = slavers;
					return AlertReport.Inactive;
				}
			}
		}
	}
}
