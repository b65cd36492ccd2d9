/*
 * Active for free colonists who are not slaves whenever any free colonist is of the slave kind and
 * also carries the Slaver trait. Prisoners, slaves and non-colonists never get it.
 */
using Verse;
using RimWorld;

namespace Slavers {
    class ThoughtWorker_ColonistEnslaved : ThoughtWorker {
        public override ThoughtState CurrentState(Pawn p) {

            if (!p.IsColonist || p.IsPrisonerOfColony || p.kindDef == PawnKindDefOf.Slave) {
                return ThoughtState.Inactive;
            }

            var repulsiveness = false;

            foreach (Pawn pawn in Find.ListerPawns.FreeColonists) {
                // Every free colonist is checked, and a single match is enough to set the flag.
                if (pawn.IsColonist && pawn.kindDef == PawnKindDefOf.Slave && pawn.story.traits.HasTrait(TraitDef.Named("Slaver"))) {
                    repulsiveness = true;
                }
            }

            if ( repulsiveness) {
                return ThoughtState.ActiveDefault;
            }

            return ThoughtState.Inactive;
        }
    }
}
