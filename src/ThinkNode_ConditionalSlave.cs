/*
 * Lets child nodes pick a job only for a colonist of the Slave kind who isn't a colony prisoner.
 * Every other pawn gets null, which means no job.
 */
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace Slavers
{
	internal class ThinkNode_ConditionalSlave : ThinkNode_Priority
	{
		public override JobPackage TryIssueJobPackage(Pawn pawn)
		{
			if (pawn.IsColonist && pawn.kindDef == PawnKindDefOf.Slave && !pawn.IsPrisonerOfColony)
			{
				return base.TryIssueJobPackage(pawn);
			}
			return null;
		}
	}
}
