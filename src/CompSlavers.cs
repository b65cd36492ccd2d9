/*
 * Per-pawn component holding transfer state (whether the pawn must be hauled, and to which
 * Building_PMarker) plus a stored faction and pawn kind. PostExposeData saves and loads every
 * field so all of it survives a reload.
 */
using System;
using Verse;

namespace Slavers
{
    class CompSlavers : ThingComp
    {
        public bool needsHauledToBed = false;
        public Building_PMarker haulTarget = null;
        /// <summary>
        /// Start value drawn from Rand.Range(0, 3) for each instance. It is saved, so a loaded pawn
        /// keeps the value it had.
        /// </summary>
        public int observerSkipTicks = Rand.Range(0, 3);
        public RimWorld.Faction originalFaction = null;
        public PawnKindDef originalPawnKind = null;

        public override void PostExposeData() {
			base.PostExposeData();
            Scribe_Values.LookValue<bool>(ref needsHauledToBed, "needsHauledToBed");
			Scribe_References.LookReference<Building_PMarker>(ref this.haulTarget, "haulTarget"); 
            Scribe_Values.LookValue<int>(ref observerSkipTicks, "observerSkipTicks");
            Scribe_References.LookReference<RimWorld.Faction>(ref this.originalFaction, "originalFaction"); 
            Scribe_Defs.LookDef<PawnKindDef>(ref this.originalPawnKind, "originalPawnKind"); 
        }
    }
}
