/*
 * Reports the thought as active at its default stage while the pawn is both a colonist and of the
 * Slave kind, and inactive otherwise.
 */
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace Slavers
{
    class ThoughtWorker_Enslaved : ThoughtWorker
    {
        public override ThoughtState CurrentState(Pawn p)
        {
            if (p.IsColonist == false || p.kindDef != PawnKindDefOf.Slave)
            {
                return ThoughtState.Inactive;
            }
            return ThoughtState.ActiveDefault;
        }
    }
}
