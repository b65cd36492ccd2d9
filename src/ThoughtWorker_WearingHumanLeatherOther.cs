/*
 * Activates a mood thought for a pawn that has neither the Slaver nor the Psychopath trait while
 * any worn apparel is made from Human_Leather. Otherwise the thought stays inactive.
 */
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	class ThoughtWorker_WearingHumanLeatherOther : ThoughtWorker
	{
		public override ThoughtState CurrentState(Pawn p)
		{
			if (!p.story.traits.HasTrait(TraitDef.Named("Slaver")) &&
				!p.story.traits.HasTrait(TraitDef.Named("Psychopath")))
			{
				foreach (Thing a in p.apparel.WornApparel)
				{
					// Apparel without stuff is skipped; the first Human_Leather piece found is
					// enough to activate the thought.
					if (a.Stuff != null)
					{
						if (a.Stuff == ThingDef.Named("Human_Leather"))
						{
							return ThoughtState.ActiveDefault;
						}
					}
				}
			}
			return ThoughtState.Inactive;
		}
	}
}
