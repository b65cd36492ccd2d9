/*
 * Gives a pawn a single melee swing against its recorded close threat, and drops that threat when
 * it is destroyed, downed, stale, out of reach or out of sight. A slave never strikes back at a
 * pawn of Colonist kind; the threat is simply cleared.
 */
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	class JobGiver_SelfDefenseSlavers : ThinkNode_JobGiver
	{
		private const float MaxAttackDistance = 3f;
		private const int HarmForgetTime = 400;
		private const int MaxMeleeChaseTicks = 200;

		protected override Job TryGiveTerminalJob(Pawn pawn)
		{
			Pawn threatPawn = pawn.mindState.closeThreat;
			if (threatPawn == null)
			{
				return null;
			}
			if (threatPawn.Destroyed || threatPawn.Downed)
			{
				pawn.mindState.closeThreat = null;
				return null;
			}

			if (pawn.kindDef == PawnKindDefOf.Slave && threatPawn.kindDef == PawnKindDefOf.Colonist) // a slave won't attack a colonist
			{
				pawn.mindState.closeThreat = null;
				return null;
			}

			// Harm older than 400 ticks is forgotten: a pawn harmed at tick 1000 drops the threat
			// from tick 1401 on.
			if (pawn.mindState.lastCloseThreatHarmTime < Find.TickManager.TicksGame - HarmForgetTime)
			{
				pawn.mindState.closeThreat = null;
				return null;
			}
			// Compares squared lengths against 9, so an offset of (3,0) is still in range while
			// (2,3), squared 13, is not.
			if ((pawn.Position - threatPawn.Position).LengthHorizontalSquared>MaxAttackDistance*MaxAttackDistance)
			{
				pawn.mindState.closeThreat = null;
				return null;
			}
			if (!GenSight.LineOfSight(pawn.Position, threatPawn.Position))
			{
				pawn.mindState.closeThreat = null;
				return null;
			}
			// A pawn that cannot do violence gets no job, but the threat stays recorded.
			if(pawn.story != null && pawn.story.WorkTagIsDisabled(WorkTags.Violent))
			{
				return null;
			}

			// One attack only, and the job gives up after 200 ticks of chasing.
			return new Job(JobDefOf.AttackMelee, threatPawn)
			{
				maxNumMeleeAttacks = 1,
				MaxDuration = MaxMeleeChaseTicks,
			};
		}
	}
}
