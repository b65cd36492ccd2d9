/*
 * Work giver that lets non-slave pawns act on colonist slaves according to each slave's
 * CompMischeviousPawn interaction mode. BEATING yields a beating job of at most five melee attacks
 * while the slave is undisciplined, awake and not downed. EXECUTION yields an execution job.
 * FREEDOM yields a release job toward a found release cell. Each job also requires the guard to
 * reserve and reach the slave.
 */
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	class WorkGiver_Guard : WorkGiver
	{
		public WorkGiver_Guard(WorkGiverDef giverDef) : base(giverDef) { }

		public override ThingRequest PotentialWorkThingRequest
		{
			get
			{
				return ThingRequest.ForGroup(ThingRequestGroup.Pawn);
			}
		}

		public override PathMode PathMode
		{
			get
			{
				return PathMode.OnCell;
			}
		}

		public override Job JobOnThing(Pawn guardPawn, Thing t)
		{
			if (guardPawn.kindDef == PawnKindDefOf.Slave)
			{
				return null;
			}

			Pawn prisoner = t as Pawn;
			if (prisoner == null)
			{
				return null;
			}

			// Only colony members of the Slave kind that are not prisoners of the colony are
			// handled here.
			if (!prisoner.IsColonist || prisoner.kindDef != PawnKindDefOf.Slave || prisoner.IsPrisonerOfColony)
			{
				return null;
			}

			CompMischeviousPawn disciplineComp = prisoner.GetComp<CompMischeviousPawn>();
			if (disciplineComp == null)
			{
				return null;
			}

			int ticksGame = Find.TickManager.TicksGame;
			// isDisciplined is asked with the current game tick, so discipline is judged against
			// the time now.
			if (!disciplineComp.isDisciplined(ticksGame) && disciplineComp.interactionMode == SLAVE_INTERACTIONS.BEATING)
			{
				if (!prisoner.Downed && RestUtility.Awake(prisoner))
				{
					if (guardPawn.CanReserveAndReach(t, ReservationType.Use, PathMode.Touch, Danger.Some))
					{
						return new Job(DefDatabase<JobDef>.GetNamed("BeatPrisoner"), t)
						{
							maxNumMeleeAttacks = 5
						};
					}
				}
			}

			// Execution needs no awake or downed check, unlike beating and release.
			if (disciplineComp.interactionMode == SLAVE_INTERACTIONS.EXECUTION)
			{
				if (guardPawn.CanReserveAndReach(t, ReservationType.Use, PathMode.Touch, Danger.Some))
				{
					return new Job(JobDefOf.PrisonerExecution, prisoner);
				}
			}

			if (disciplineComp.interactionMode == SLAVE_INTERACTIONS.FREEDOM)
			{
				if (!prisoner.Downed && RestUtility.Awake(prisoner))
				{
					if (guardPawn.CanReserveAndReach(t, ReservationType.Total, PathMode.Touch, Danger.Some))
					{
						IntVec3 releaseCell;
						// Without a release cell no job is given, even though the reservation
						// check passed.
						if (!RCellFinder.TryFindPrisonerReleaseCell(prisoner, guardPawn, out releaseCell))
						{
							return null;
						}
						return new Job(DefDatabase<JobDef>.GetNamed("ReleaseSlave"),prisoner, releaseCell) { maxNumToCarry = 1 };
					}
				}
			}

			return null;
		}
	}
}
