using RimWorld;
using System;
using Verse;

namespace Slavers
{
internal class ThoughtWorker_SlaveDisciplineTicker : ThoughtWorker
{
    public override ThoughtState CurrentState(Pawn pawn)
    {
        //Check if they are actually a slave
        if (!pawn.IsColonist || pawn.kindDef != PawnKindDefOf.Slave || pawn.IsPrisonerOfColony)

        {
            return ThoughtState.Inactive;
        }

        //See if they have the discipline comp, as another check:
        CompMischeviousPawn comp = pawn.GetComp<CompMischeviousPawn>();

        if (comp == null)
        {
            return ThoughtState.Inactive;
        }


        //if the slave mischevious last check was less than half a day ago, don't do anything
        const int DISCIPLINE_CHECK_INTERVAL = 12000;
        int now = Find.TickManager.TicksGame;


        int elapsed = now - comp.lastMischeviousTickCheck;
        if (elapsed < DISCIPLINE_CHECK_INTERVAL)
        {
            return ThoughtState.Inactive;
        }
        //otherwise, set todays generation and see what we can see

        comp.lastMischeviousTickCheck = now;

        bool disciplined = comp.isDisciplined(now);

        //first, track what their chance of mischeif actually is

        if (disciplined)
            {
               
                //discipline makes slaves behave better
                comp.chanceForMischeif -= 5;

                comp.chanceForMischeif = Math.Max(0, comp.chanceForMischeif); //don't go negative
            }
            else
            {
                comp.chanceForMischeif += 3;

                comp.chanceForMischeif = Math.Min(comp.chanceForMischeif, 100); //don't go above 100

                int bonusTotal = 0;

                bonusTotal += comp.CalcFactionPrisonerBonus(pawn);

                bonusTotal += comp.CalcNoCollarBonus(pawn);

                bonusTotal += comp.CalcArmedBonus(pawn);

                bonusTotal += comp.CalcOutsideBonus(pawn);

                comp.chanceForMischeif = comp.chanceForMischeif + bonusTotal;

            }

        return ThoughtState.Inactive;
    }
}
}
