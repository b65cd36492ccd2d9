/*
 * Uses thought evaluation only to keep traits in step with a pawn's kind, and always reports
 * Inactive. Slave-kind colonists gain the Slave trait, other colonists gain Slaver and lose Slave,
 * and non-colonists lose both.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;

namespace Slavers {
    class ThoughtWorker_EnsureSlaverTraits : ThoughtWorker {
        /// <summary>
        /// Both trait defs are looked up once, when the class is first used, so they must be loaded
        /// by then.
        /// </summary>
        private static TraitDef slaver = TraitDef.Named("Slaver");
        private static TraitDef slave = TraitDef.Named("Slave");

        public override ThoughtState CurrentState(Pawn p) {
            if (p.IsColonist && p.kindDef == PawnKindDefOf.Slave) {
                if (!p.story.traits.HasTrait(slave)) {
                    p.story.traits.GainTrait(new Trait(slave));
                }
            } else {
                if ( p.IsColonist && p.kindDef != PawnKindDefOf.Slave) {
                    if (!p.story.traits.HasTrait(slaver)) {
                        p.story.traits.GainTrait(new Trait(slaver));
                    }
                    if (p.story.traits.HasTrait(slave)) {
                        // The trait is taken out directly from allTraits after finding the
                        // instance whose def matches.
                        Trait t = p.story.traits.allTraits.SingleOrDefault(r => r.def == slave);
                        if (t != null) {
                            p.story.traits.allTraits.Remove(t);
                        }
                    }
                } else {
                    if (p.story.traits.HasTrait(slave)) {
                        Trait t = p.story.traits.allTraits.SingleOrDefault(r => r.def == slave);
                        if (t != null) {
                            p.story.traits.allTraits.Remove(t);
                        }
                    }
                    if (p.story.traits.HasTrait(slaver)) {
                        Trait t = p.story.traits.allTraits.SingleOrDefault(r => r.def == slaver);
                        if (t != null) {
                            p.story.traits.allTraits.Remove(t);
                        }
                    }
                }
            }

            // The result never changes, so this worker only ever has an effect through the trait
            // changes above.
            return ThoughtState.Inactive;
        }
    }
}
