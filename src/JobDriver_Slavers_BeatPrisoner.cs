/*
 * Beats the prisoner in target A. The pawn reserves the prisoner totally, then runs five rounds of
 * walking to touch range and swinging. A 120-tick wait separates each round from the next, four
 * waits in all. After the fifth swing it sets the prisoner's discipline for DISCIPLINE_DAY with
 * the reason "Beaten", then drops the reservation. The toil list is fixed, so the number of swings
 * comes from these yields.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace Slavers
{
    internal class JobDriver_Slavers_BeatPrisoner : JobDriver
    {
        public const TargetIndex prisonerTargetIndex = TargetIndex.A;
        public int maxAttacks = 5;

        public JobDriver_Slavers_BeatPrisoner(Pawn p) : base(p)
        {
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            yield return Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Total);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch);
            yield return Toils_Prisoner_Discipline.TakeSwingAt(TargetIndex.A);
            // Each round walks to the prisoner again before swinging, so a prisoner who moved
            // during the 120-tick pause is reached once more.
            yield return Toils_General.Wait(120);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch);
            yield return Toils_Prisoner_Discipline.TakeSwingAt(TargetIndex.A);
            yield return Toils_General.Wait(120);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch);
            yield return Toils_Prisoner_Discipline.TakeSwingAt(TargetIndex.A);
            yield return Toils_General.Wait(120);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch);
            yield return Toils_Prisoner_Discipline.TakeSwingAt(TargetIndex.A);
            yield return Toils_General.Wait(120);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch);
            yield return Toils_Prisoner_Discipline.TakeSwingAt(TargetIndex.A);
            // The discipline is set only if all five rounds complete. If the job ends early, the
            // later toils never run.
            yield return Toils_Prisoner_Discipline.SetDiscipline(TargetIndex.A, CompMischeviousPawn.DISCIPLINE_DAY, "Beaten");
            // Releases the total reservation taken in the first toil, so other pawns can target
            // the prisoner again.
            yield return Toils_Reserve.Unreserve(TargetIndex.A, ReservationType.Total);
        }
    }
}
