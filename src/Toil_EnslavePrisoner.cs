/*
 * Builds instant toils that turn a pawn into a colony slave or back again. EnslavePrisoner reads
 * the prisoner and the collar from the running job's targets and drops the carried collar at the
 * actor's feet. It puts the collar on the prisoner, saves the prisoner's kind and faction in
 * CompSlavers, and moves the pawn into the colony. It then sets the pawn's kind to Slave and, on a
 * first enslavement, grants a discipline period. UnEnslavePrisoner drops any worn SlaveCollar and
 * passes the rest to CompMischeviousPawn.UnEnslavePawn.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace Slavers
{
internal class Toil_EnslavePrisoner : Toil
{
    public static Toil UnEnslavePrisoner(Pawn prisPawn)
    {
        return new Toil
        {
            initAction = delegate
            {
                CompMischeviousPawn comp = prisPawn.GetComp<CompMischeviousPawn>();
                if (comp == null)
                {
                    Log.Error("slave pawn did not have a compMischeviousPrisoner obj;");
                    return;
                }

               //Find the collar on that person and drop it if they have it
               foreach (Thing item in prisPawn.apparel.WornApparel.ToArray())
                {
                    // Each worn item whose def is the one named SlaveCollar is dropped at the
                    // pawn's position, so more than one collar can be dropped.
                    if (item.def == DefDatabase<ThingDef>.GetNamed("SlaveCollar")) 
                    {
                        RimWorld.Apparel droppedApparel;
                        prisPawn.apparel.TryDrop(item as Apparel, out droppedApparel, prisPawn.Position, true);
                    }
                }

                //Unenslave the pawn using compMischeivousprisoner
                //doPanicFlee = true, and ignoreNotSlave = true in this mod usage.
                comp.UnEnslavePawn(prisPawn, true, true);

            },
            defaultCompleteMode = ToilCompleteMode.Instant
        };
    }

    public static Toil EnslavePrisoner(TargetIndex prisonerPawnIndex, TargetIndex collarThingIndex)
        {
            // The toil is declared first so the initAction closure can read toil.actor when the
            // toil runs; the assignment in the return statement fills this variable.
            Toil toil = default(Toil);

        return toil = new Toil
        {
            initAction = delegate
            {
                Pawn targetPawn = (Pawn)toil.actor.jobs.curJob.GetTarget(prisonerPawnIndex).Thing;

                RimWorld.Apparel collar = toil.actor.jobs.curJob.GetTarget(collarThingIndex).Thing as Apparel;



                if (targetPawn != null && collar != null)
                {
                    Thing placedThing;



                    // The collar goes on from what actually lands on the ground, not straight from
                    // the job target. If the dropped thing is not apparel, the toil returns before
                    // the prisoner is changed.
                    toil.actor.carryHands.TryDropCarriedThing(toil.actor.Position, ThingPlaceMode.Direct, out placedThing);

                    RimWorld.Apparel collarApparel = placedThing as Apparel;

                    if (collarApparel == null)
                    {
                        return;
                    }

                    targetPawn.apparel.Wear(collarApparel, true);

                    CompSlavers slaverComp = targetPawn.GetComp<CompSlavers>();

                    CompMischeviousPawn mischiefComp = targetPawn.GetComp<CompMischeviousPawn>();

                    if (slaverComp != null)
                    {
                        // A pawn already in the colony faction keeps its faction: its original
                        // faction is stored as null and its jailer faction is cleared. Any other
                        // pawn has its kind and faction saved, then joins the colony.
                        if (targetPawn.Faction == Faction.OfColony)
                        {
                            slaverComp.originalFaction = null;
                            slaverComp.originalPawnKind = targetPawn.kindDef;
                            targetPawn.SetJailerFaction(null);
                        }
                        else
                        {


                            slaverComp.originalPawnKind = targetPawn.kindDef;
                            slaverComp.originalFaction = targetPawn.Faction;


                            targetPawn.SetFaction(Faction.OfColony);

                        }
                    }
                    else
                    {
                        // Without CompSlavers only an error is logged; the kind is still set to
                        // Slave below.
                        Log.Error("Couldn't enslave pawn " + targetPawn.Name);
                    }

                    targetPawn.kindDef = PawnKindDefOf.Slave;
                    if (mischiefComp != null)
                    {
                        // An originalEnslavementDate of 0 marks a pawn never enslaved before. The
                        // first-time discipline of DISCIPLINE_DAY * 12 is therefore granted once,
                        // and a later re-enslavement keeps the first date.
                        if (mischiefComp.originalEnslavementDate == 0)
                        {
                            mischiefComp.originalEnslavementDate = Find.TickManager.TicksGame;
                            mischiefComp.SetDisciplined(CompMischeviousPawn.DISCIPLINE_DAY * 12, "Newly enslaved");//newly enslaved pawns get a bit of a "free pass" for their first punishment
                        }
                    }
                }


            },
            defaultCompleteMode = ToilCompleteMode.Instant
        };
    }
}
}
