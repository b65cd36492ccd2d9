/*
 * Decides when a colony member who is owed wages should go to an ATM. Once more ticks than the
 * satisfied period have passed since the last payment, it finds the closest reachable ATM. The
 * pawn is then sent either to fill an empty hopper or to collect pay.
 */
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers {
    class JobGiver_GetPay : JobGiver_GetFood {
        protected override Job TryGiveTerminalJob(Pawn pawn) {
            // Pawns of other factions, prisoners and slaves never get a wage job.
            if (pawn.Faction != Faction.OfColony || pawn.IsPrisonerOfColony || pawn.kindDef == PawnKindDefOf.Slave) {
                return null;
            }

            // This is the game ticks elapsed since CompExpectsWages last recorded a payment, so
            // the pawn must carry that comp.
            long passed = Find.TickManager.TicksGame - pawn.GetComp<CompExpectsWages>().lastPaidTick;
            if ( passed > ThoughtWorker_GetPay.PAY_SATISFIED_DURATION) {
                ThingDef bDef = ThingDef.Named("Building_ATM");
                Thing atm = null;
                try {
                    // An ATM that can dispense, holds money and is unreserved comes first. Only
                    // when none is reachable does the search fall back to a powered, unreserved
                    // ATM with empty hoppers.
                    atm = GenClosest.ClosestThingReachable(pawn.Position, ThingRequest.ForDef(bDef), PathMode.Touch,
                                                                TraverseParms.For(pawn, Danger.Deadly, false), 9999f, SearchPredicate)
                        ?? GenClosest.ClosestThingReachable(pawn.Position, ThingRequest.ForDef(bDef), PathMode.Touch,
                                                                TraverseParms.For(pawn, Danger.Deadly, false), 9999f, EmptySearchPredicate);

                } catch (System.Exception e) {
                }
                if (atm == null) {
                    return null;
                }
                // figure out here which to use
                // if it doesnt have an full hopper, first fill hopper job
                // if it has a full hopper, get pay job

                Building_ATM atmD = atm as Building_ATM;

                // With no money in the hopper, the job becomes filling an adjacent reachable
                // hopper. If there is no such hopper, no job is given.
                if (atmD != null && !atmD.HasMoneyInHopper) {
                    Building generalHopper = atmD.AdjacentReachableHopper(pawn);
                    if (generalHopper == null) {
                        return null;
                    }
                    SlotGroupParent hopperAs = generalHopper as SlotGroupParent;
                    if (hopperAs != null) {
                        return WorkGiver_ATMFillHopper.HopperFillJobFor(pawn, hopperAs, null);
                    }
                } else if ( atmD != null && atmD.HasMoneyInHopper && atmD.TotalValueOfMoneyInHoppers() > PayCalculator.CalculatePay(pawn)) {
                    // Pay is collected only when hopper money strictly exceeds the pawn's pay. For
                    // example, a pay of 60 with 60 in the hoppers gives no job.
                    return new Job(DefDatabase<JobDef>.GetNamed("GetPay"), atm);
                }

            }

            return null;
        }

        // A powered ATM with empty hoppers, to fill when no ATM has money.
        private static bool EmptySearchPredicate(Thing t) {
            Building_ATM b = (Building_ATM)t;
            return b.Powered && !b.HasMoneyInHopper && Find.Reservations.ReserverOf(t, Faction.OfColony) == null;
        }

        /// <summary>
        /// Anything that is not a Building_ATM, or that throws during the checks, is rejected.
        /// </summary>
        private static bool SearchPredicate(Thing t) {
            try {

                Building_ATM b = (Building_ATM)t;
                if (b.CanDispenseNow && b.HasMoneyInHopper && Find.Reservations.ReserverOf(t, Faction.OfColony) == null) {
                    return true;
                }
                return false;
            } catch (System.Exception e) {

            }
            return false;
        }
    }
}
