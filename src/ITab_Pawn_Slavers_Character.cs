/*
 * Extends the vanilla character tab. Pawns with a wages component that are colonists, not
 * prisoners and not of the Slave kind also get their wage and time to next payday drawn at x 300.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace Slavers
{
    class ITab_Pawn_Slavers_Character : ITab_Pawn_Character
    {
        protected override void FillTab()
        {
            base.FillTab();
            Text.Font = GameFont.Small;
            var cmp = SelPawn.GetComp<CompExpectsWages>();
            if (cmp != null && SelPawn.IsColonist && !SelPawn.IsPrisonerOfColony && SelPawn.kindDef != PawnKindDefOf.Slave)
            {
                GUI.Label(new Rect(300, 20, 200, 30), "Wages: " + PayCalculator.CalculatePay(SelPawn));
                GUI.Label(new Rect(300, 40, 200, 30), "Payday in " + cmp.TimeToNextPayday());
            }
        }
    }
}
