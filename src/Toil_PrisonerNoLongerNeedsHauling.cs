/*
 * Builds an instant toil that clears CompSlavers.needsHauledToBed and haulTarget for the pawn at
 * the given job target, logging a warning each time it does. Any exception, such as an
 * InvalidCastException when the target is not a pawn, is caught and logged as an error, and the
 * toil still completes.
 */
using RimWorld;
using System;
using Verse;
using Verse.AI;

namespace Slavers
{
internal class Toil_PrisonerNoLongerNeedsHauling
{
    public static Toil NoLongerNeedsHauling(TargetIndex pris)
    {
        Toil toil = default(Toil);
        return toil = new Toil
        {
            initAction = delegate
            {
                try
                {
                    Pawn hauledPris = (Pawn)toil.actor.jobs.curJob.GetTarget(pris).Thing;

                    CompSlavers myComp = hauledPris.GetComp<CompSlavers>();

                    if (myComp != null)
                    {
                        Log.Warning("Clearing for " + hauledPris.Name);
                        myComp.needsHauledToBed = false;
                        myComp.haulTarget = null;
                    }

                }
                catch (Exception e)
                {
                    Log.Error("Could not clear hauling flag;" + e.Message);

                }
            },
            defaultCompleteMode = ToilCompleteMode.Instant
        };
    }
}
}
