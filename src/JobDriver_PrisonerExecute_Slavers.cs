/*
 * Executes the prisoner in target A. The pawn takes a total reservation, walks until it touches
 * the prisoner, and deals one blow in an instant toil. The thoughts for the execution are handed
 * out, and a final toil from ExecutedPrisonerInRoom closes the job.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace Slavers
{
    internal class JobDriver_PrisonerExecute_Slavers : JobDriver
    {
        public JobDriver_PrisonerExecute_Slavers(Pawn pawn) : base(pawn)
        {
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            yield return Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Total);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch);
            var toil = new Toil();
            toil.initAction = delegate
            {
                var prisoner = (Pawn) GetActor().CurJob.targetA.Thing;
                var brainPart = new BodyPartDamageInfo(prisoner.healthTracker.hediffSet.GetBrain());
                // The blow is a fixed 999 blunt damage, with the executor as instigator. It is
                // aimed at the brain part taken from the prisoner's hediff set.
                prisoner.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 999, GetActor(), brainPart));
                ThoughtUtility.GiveThoughtsForPrisonerExecuted(prisoner);
            };
            // Instant mode ends this toil right after initAction, so the room toil follows without
            // delay.
            toil.defaultCompleteMode = ToilCompleteMode.Instant;
            yield return toil;
            yield return Toils_Prisoner_Discipline.ExecutedPrisonerInRoom(pawn);
        }
    }
}
