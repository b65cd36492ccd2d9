/*
 * When checked outside the periodic update, gives colonists and prisoners a reaction to a prisoner
 * being sold, chosen by their traits.
 */
using Verse;
using RimWorld;

namespace Slavers {
    class ThoughtWorker_Brancher_SlaveSold : NonTickBasedThoughtWorker {

        public override ThoughtState OnGainThought(Pawn p) {
            Log.Error(p.Name + ": assigning KnowPrisonerSold");

            if (!p.IsColonist && !p.IsPrisonerOfColony) {
                return ThoughtState.Inactive;
            }

            // Slaver is checked before Psychopath, so a slaver who is also a psychopath still
            // gains the slaver thought. Only pawns with neither trait make this worker itself
            // report active.
            if (p.story.traits.HasTrait(TraitDef.Named("Slaver"))) {
                p.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("KnowPrisonerSoldSlaver"));
                return ThoughtState.Inactive;
            }


            // psychopaths don't care ok
            if (p.story.traits.HasTrait(TraitDef.Named("Psychopath"))) {
                return ThoughtState.Inactive;
            }



            p.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("KnowPrisonerSoldOther"));

            // everyone seems to hate slavery

            return ThoughtState.ActiveDefault;
        }
    }
}
