/*
 * Uses the thought check as a periodic hook for colonists of the Slave kind who have CompSlavers.
 * Each call advances a skip counter on that comp, and the fourth call scans the 100 nearest cells
 * for two things in line of sight: a powered turret, or a gibbet cage holding a human corpse. A
 * find gives the matching mood thought and, through CompMischeviousPawn, half a day of discipline.
 * The worker itself returns Inactive, so it never shows a thought of its own.
 */
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace Slavers
{
    class ThoughtWorker_Observer : ThoughtWorker
    {
        public override ThoughtState CurrentState(Pawn p)
        {
            this.DoTick(p);
            return ThoughtState.Inactive;
        }

        private void DoTick(Pawn p)
        {
            if (p == null || p.IsColonist == false || p.kindDef != PawnKindDefOf.Slave)
            {
                return;
            }
            var comp = p.GetComp<CompSlavers>();
            if (comp == null)
            {
                return;
            }
            // From 0, calls with the counter at 0, 1 and 2 only increment it. At 3 the scan runs
            // and the counter resets, so there is one scan per four calls.
            if (comp.observerSkipTicks < 3)
            {
                comp.observerSkipTicks++;
            }
            else
            {
                ObserveSurroundingThings(p);
                comp.observerSkipTicks = 0;
            }
        }

        private void ObserveSurroundingThings(Pawn p)
        {
            bool turret = false;
            bool cage = false;
            var grid = Find.ThingGrid;
            // Indices 0 to 99 of RadialPattern are offsets ordered by distance. Adding the pawn's
            // position turns them into cells, and InBounds drops cells outside the map.
            for (int i = 0; i < 100; i++)
            {
                IntVec3 intVec = p.Position + GenRadial.RadialPattern[i];
                if (intVec.InBounds())
                {
                    foreach (Thing thing in grid.ThingsAt(intVec))
                    {
                        // Once both are found, this break leaves only the current cell's thing
                        // list. The outer loop still visits the remaining cells.
                        if (turret && cage)
                        {
                            break;
                        }
                        // The exact type is compared, so subclasses don't match. The turret flag
                        // becomes true only when an observation succeeds, so a later turret can
                        // still count.
                        if (thing.GetType() == typeof(Building_TurretGun) && !turret)
                        {
                            if (GenSight.LineOfSight(p.Position, thing.Position, false))
                            {
                                var bt = thing as Building_TurretGun;
                                if (bt.GetComp<CompPowerTrader>().PowerOn)
                                {
                                    turret = DoTurretObs(p, bt);
                                }
                            }
                            // Continue skips the cage test for this thing even when line of sight
                            // or power failed.
                            continue;
                        }
                        if (thing.GetType() == typeof(Building_GibbetCage) && !cage)
                        {
                            if (GenSight.LineOfSight(p.Position, thing.Position, false))
                            {
                                var bgc = thing as Building_GibbetCage;
                                cage = DoGibbetCageObs(p, bgc);
                            }
                            continue;
                        }
                    }
                }
            }
        }

        private bool DoTurretObs(Pawn p, Building_TurretGun bt)
        {
            // A pawn running the Mischeif_DisableTurret job gets no thought or discipline from the
            // turret. A false return leaves the scan's turret flag unset.
            if (p.CurJob != null && p.CurJob.def == DefDatabase<JobDef>.GetNamed("Mischeif_DisableTurret"))
            {
            }
            else
            {
                p.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("ObservedTurretThought"));
                var comp = p.GetComp<CompMischeviousPawn>();
                if (comp != null)
                {
                    comp.SetDisciplined(CompMischeviousPawn.DISCIPLINE_HALFDAY, "Observed turret");
                }
                return true;
            }
            return false;
        }

        private bool DoGibbetCageObs(Pawn p, Building_GibbetCage bgc)
        {
            // A cage counts as full only if some thing on its cell is a corpse with the
            // Human_Corpse def.
            bool full = false;
            foreach (Thing thing in Find.ThingGrid.ThingsAt(bgc.Position))
            {
                if (thing is Corpse)
                {
                    var corpse = thing as Corpse;
                    if (corpse.def == ThingDef.Named("Human_Corpse"))
                    {
                        full = true;
                        break;
                    }
                }
            }
            if (full == false)
            {
                return false;
            }
            p.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("ObservedGibbetCageFull"));
            var comp = p.GetComp<CompMischeviousPawn>();
            // True is returned only when the pawn has CompMischeviousPawn. Without that comp, the
            // thought is still gained but the cage flag stays false, so another full cage further
            // out repeats the thought in the same scan.
            if (comp != null)
            {
                comp.SetDisciplined(CompMischeviousPawn.DISCIPLINE_HALFDAY, "Observed gibbet cage");
                return true;
            }
            return false;
        }
    }
}
