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
                    if (item.def == DefDatabase<ThingDef>.GetNamed("SlaveCollar")) 
                    {
                        RimWorld.Apparel myColarApparel = item as Apparel;

                        RimWorld.Apparel droppedApparel;
                        prisPawn.apparel.TryDrop(myColarApparel, out droppedApparel, prisPawn.Position, true);
                    }
                }

                //Unenslave the pawn using compMischeivousprisoner
                //RemoveEmbeddedApparel = true, and Sell = true in this mod usage.
                comp.UnEnslavePawn(prisPawn, true, true);

            },
            defaultCompleteMode = ToilCompleteMode.Instant
        };
    }

    public static Toil EnslavePrisoner(TargetIndex prisonerPawnIndex, TargetIndex collarThingIndex)
        {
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



                    toil.actor.carryHands.TryDropCarriedThing(toil.actor.Position, ThingPlaceMode.Direct, out placedThing);

                    RimWorld.Apparel collarApparel = placedThing as Apparel;

                    if (collarApparel == null)
                    {
                        return;
                    }

                    targetPawn.apparel.Wear(collarApparel, true);

                    CompSlavers wage = targetPawn.GetComp<CompSlavers>();

                    CompMischeviousPawn secondaryComp = targetPawn.GetComp<CompMischeviousPawn>();

                    if (wage != null)
                    {
                        if (targetPawn.Faction == Faction.OfColony)
                        {
                            wage.originalFaction = null;
                            wage.originalPawnKind = targetPawn.kindDef;
                            targetPawn.SetJailerFaction(null);
                        }
                        else
                        {


                            wage.originalPawnKind = targetPawn.kindDef;
                            wage.originalFaction = targetPawn.Faction;


                            targetPawn.SetFaction(Faction.OfColony);

                        }
                    }
                    else
                    {
                        Log.Error("Couldn't enslave pawn " + targetPawn.Name);
                    }

                    targetPawn.kindDef = PawnKindDefOf.Slave;
                    if (secondaryComp != null)
                    {
                        if (secondaryComp.originalEnslavementDate == 0)
                        {
                            secondaryComp.originalEnslavementDate = Find.TickManager.TicksGame;
                            secondaryComp.SetDisciplined(CompMischeviousPawn.DISCIPLINE_DAY * 12, "Newly enslaved");//newly enslaved pawns get a bit of a "free pass" for their first punishment
                        }
                    }
                }


            },
            defaultCompleteMode = ToilCompleteMode.Instant
        };
    }
}
}
