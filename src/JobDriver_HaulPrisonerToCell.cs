/*
 * Hauls a prisoner pawn to a store cell in the same way as the base haul driver, then adds a final
 * toil that clears the prisoner's hauling flag and haul target. Cell B is reserved before the
 * prisoner at A. The prisoner's reservation toil is kept in a variable so the
 * opportunistic-duplicate check can point back to it.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace Slavers
{
//same as the haul job driver, but clears the needshauledToBed flag once the prisoner is placed
internal class JobDriver_HaulPrisonerToCell : JobDriver_HaulToCell
{
    private const TargetIndex HaulableInd = TargetIndex.A;

    private const TargetIndex StoreCellInd = TargetIndex.B;

    public JobDriver_HaulPrisonerToCell(Pawn pawn) : base(pawn)
    {
    }

    protected override IEnumerable<Toil> MakeNewToils()
    {
        this.FailOnDestroyed(TargetIndex.A);
        this.FailOnBurningImmobile(TargetIndex.B);
        // The forbidden check is added only when the prisoner is not already forbidden as the job
        // starts, so a job begun on a forbidden prisoner does not fail at once.
        if (!base.TargetThingA.IsForbidden(this.pawn.Faction))
        {
            this.FailOnForbidden(TargetIndex.A);
        }

        yield return Toils_Reserve.Reserve(TargetIndex.B, ReservationType.Store);

        Toil reserveTargetA = Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Total);
        yield return reserveTargetA;

        // In storage haul mode, the walk fails once cell B is no longer valid storage for the
        // prisoner; in any other haul mode this check never fails.
        yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch).FailOn(delegate
        {
            Job curJob = this.pawn.jobs.curJob;
            if (curJob.haulMode != HaulMode.ToCellStorage)
            {
                return false;
            }
            Thing thing = curJob.GetTarget(TargetIndex.A).Thing;
            IntVec3 cell = curJob.GetTarget(TargetIndex.B).Cell;
            if (StoreUtility.IsValidStorageFor(cell, thing))
            {
                return false;
            }
            return true;
        });


        yield return Toils_Haul.StartCarryThing(TargetIndex.A);

        if (base.CurJob.haulOpportunisticDuplicates)
        {
            yield return Toils_Haul.CheckForGetOpportunityDuplicate(reserveTargetA, TargetIndex.A, TargetIndex.B);
        }

        Toil carryToCell = Toils_Haul.CarryHauledThingToCell(TargetIndex.B);
        yield return carryToCell;

        yield return Toils_Haul.PlaceHauledThingInCell(TargetIndex.B, carryToCell, true);

        // Clearing comes last, so the flag stays set if the job fails before the prisoner is
        // placed.
        yield return Toil_PrisonerNoLongerNeedsHauling.NoLongerNeedsHauling(TargetIndex.A);
        yield break;
    }
}
}
