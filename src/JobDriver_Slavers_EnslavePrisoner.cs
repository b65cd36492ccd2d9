/*
 * Job driver in which a pawn fetches a collar thing (target B), carries it to a prisoner (target
 * A) and runs the enslave toil on them. Both targets are reserved first. The job fails if either
 * target is destroyed or forbidden, or if the collar is burning.
 */
using Verse;
using Verse.AI;

namespace Slavers
{
    class JobDriver_Slavers_EnslavePrisoner : JobDriver
    {
        private const TargetIndex prisonerPawn = TargetIndex.A;
        private const TargetIndex collarThing = TargetIndex.B;

        public JobDriver_Slavers_EnslavePrisoner(Pawn p) : base(p)
        {
        }

        protected override System.Collections.Generic.IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDestroyedOrForbidden(TargetIndex.A);
            this.FailOnDestroyedOrForbidden(TargetIndex.B);
            this.FailOnBurningImmobile(TargetIndex.B);

            yield return Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Builder);
            yield return Toils_Reserve.Reserve(TargetIndex.B, ReservationType.Total);
            yield return Toils_Goto.GotoThing(TargetIndex.B, PathMode.Touch);
            yield return Toils_Haul.StartCarryThing(TargetIndex.B);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.Touch);
            // The collar's reservation is released just before the enslave toil runs. The prisoner
            // stays reserved until after that toil.
            yield return Toils_Reserve.Unreserve(TargetIndex.B, ReservationType.Total);
            yield return Toil_EnslavePrisoner.EnslavePrisoner(TargetIndex.A, TargetIndex.B);
            yield return Toils_Reserve.Unreserve(TargetIndex.A, ReservationType.Builder);
        }
    }
}
