using Verse;
using RimWorld;

namespace Slavers {
    // this is pay where it needs to be fetched out of a stack and spent before its wasted 
    // (imo better form than instantly banking their pay)

    class ThoughtWorker_GetPay : ThoughtWorker {
        // long ticks
        public static long PAY_SATISFIED_DURATION = 288000L;
        private static long PAY_EXPECTED = PAY_SATISFIED_DURATION + 24000L;
        private static long PAY_EXPECTED_MAD = PAY_EXPECTED + 72000L;
        private static long PAY_EXPECTED_FURIOUS = PAY_EXPECTED_MAD + 72000L;
        public override ThoughtState CurrentState(Pawn p) {
            if (p.Faction != Faction.OfColony || p.IsPrisonerOfColony || !p.healthTracker.activities.CapableOf(PawnActivityDefOf.Moving) || !p.healthTracker.activities.CapableOf(PawnActivityDefOf.Manipulation) || p.kindDef == PawnKindDefOf.Slave) {
                return ThoughtState.Inactive;
            }

            long passedTicks = Find.TickManager.TicksGame - p.GetComp<CompExpectsWages>().lastPaidTick;
            if (passedTicks > PAY_EXPECTED_MAD) {
                return ThoughtState.ActiveAtStage(3);
            } else if ( passedTicks > PAY_EXPECTED) {
                return ThoughtState.ActiveAtStage(2);
            } else if (passedTicks > PAY_SATISFIED_DURATION) {
                return ThoughtState.ActiveAtStage(1);
            }

            // they might need to go to a bank
            // but gotta express expectation first
            return ThoughtState.ActiveAtStage(0);
        }
    }
}
