/*
 * Factory toils for disciplining slaves and prisoners. ExecutedPrisonerInRoom gives every free
 * colonist of kind Slave a discipline period: a longer one when the slave shares a non-huge room
 * with the executed pawn. SetDiscipline applies a given period to one target's
 * CompMischeviousPawn. TakeSwingAt has the actor try a melee attack.
 * SetPrisonerInteractionTimeOffset moves the prisoner's last warden visit time. Toils that take a
 * TargetIndex read it from the actor's current job when they run.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace Slavers
{
    internal class Toils_Prisoner_Discipline
    {

        public static Toil ExecutedPrisonerInRoom (Pawn execPawn)
        {
            return new Toil
            {
                initAction = delegate
                {
                    
                    ListerPawns allPawns = Find.ListerPawns;

                    foreach (Pawn p in allPawns.FreeColonists)
                    {
                    // Only colonists of kind Slave are affected; other free colonists are skipped.
                    if (p.kindDef != PawnKindDefOf.Slave)
                    {
                        continue;
                    }
        
                    // If the executed pawn has no room, no slave counts as a witness, and every
                    // slave gets the smaller period.
                    Room room = execPawn.GetRoom();//this is the room that the pawn has been executed in

                    CompMischeviousPawn comp = p.GetComp<CompMischeviousPawn>();

                    if (comp == null)
                    {
                        continue;
                    }

                    // For example, a slave in the same ordinary room gets DISCIPLINE_DAY * 4. A
                    // slave elsewhere, with no room, or in a huge room gets DISCIPLINE_DAY * 2.
                    if (p.GetRoom() != null &&
                            room != null &&
                            p.GetRoom() == room
                            && !room.IsHuge)
                    {

                        comp.SetDisciplined(CompMischeviousPawn.DISCIPLINE_DAY * 4, "Witnessed execution");

                    }
                    else
                    {
                        //default to a slightly smaller punishment if not
                        comp.SetDisciplined(CompMischeviousPawn.DISCIPLINE_DAY * 2, "Heard about execution");
                    }
                    }

                },
                defaultCompleteMode = ToilCompleteMode.Instant
            };
        }

        public static Toil SetDiscipline(TargetIndex p, int discipline_ticks_offset, string reason)
        {

            // Declared before construction so the closure can reach toil.actor at run time.
            Toil toil = default(Toil);

            return toil = new Toil
            {
                initAction = delegate
                {
                    Pawn disciplinePawn = (Pawn)toil.actor.CurJob.GetTarget(p).Thing;

                    CompMischeviousPawn comp = disciplinePawn.GetComp<CompMischeviousPawn>();

                    // Targets without CompMischeviousPawn are left untouched, and the toil still
                    // completes.
                    if (comp == null)
                    {
                        //Bad comp object, do nothing
                        return;
                    }

                    comp.SetDisciplined(discipline_ticks_offset, reason);
                    
                },
                defaultCompleteMode = ToilCompleteMode.Instant
            };
        }

        public static Toil TakeSwingAt(TargetIndex p)
        {
            Toil toil = default(Toil);

            return toil = new Toil
            {
                initAction = delegate
                {
                    toil.actor.natives.TryMeleeAttack(toil.actor.CurJob.GetTarget(p).Thing);
                },
                defaultCompleteMode = ToilCompleteMode.Instant
            };
        }

        public static Toil SetPrisonerInteractionTimeOffset(TargetIndex p, int ticksOffset)
        {

            Toil toil = default(Toil);

            return toil = new Toil
            {
                initAction = delegate
                {
                    Pawn prisonerPawn = (Pawn)toil.actor.jobs.curJob.GetTarget(p).Thing;

                    // Pawns without a guest tracker are skipped.
                    if (prisonerPawn.guest == null)
                    {
                        return;
                    }

                    // The offset is added to the current tick. A positive value stores a visit
                    // time later than now, and a negative value stores one earlier than now.
                    prisonerPawn.guest.lastWardenVisitTime = Find.TickManager.TicksGame + ticksOffset;

                },
                defaultCompleteMode = ToilCompleteMode.Instant
            };
        }

    
    }
}
