/*
 * Gives an enslaved colonist a chance to misbehave, at most once every 12000 ticks. It rolls
 * against the pawn's CompMischeviousPawn chance and, on success, puts the pawn into the slacking
 * broken state. A second roll then picks the act: low rolls revolt, disable a powered turret or
 * attack a nearby object, middle rolls arm an unarmed pawn, and everything else makes litter.
 */
using System;
using System.Linq;
using Verse;
using Verse.AI;
using RimWorld;


namespace Slavers {
    public class JobGiver_Mischeif : ThinkNode_JobGiver {

        protected override Job TryGiveTerminalJob(Pawn pawn) {

            if ( !pawn.IsColonist || pawn.kindDef != PawnKindDefOf.Slave) {
                return null;
            }
            CompMischeviousPawn comp = pawn.GetComp<CompMischeviousPawn>();
            if (comp == null) {
                return null;
            }
            int currentTicks = Find.TickManager.TicksGame;
            // While the slave is disciplined, no mischief happens and any current slacking state
            // is cleared.
            if (comp.isDisciplined(currentTicks)) {
                if (pawn.mindState.broken.CurStateDef == DefDatabase<BrokenStateDef>.GetNamed("slacking")) {
                    pawn.mindState.broken.Reset();
                }
                // if slacking, cancel
                return null;
            }
            if ((currentTicks - comp.lastMischeifEventTimestamp) < 12000) {
                // cool down more mischeif
                return null;
            }
            int random = Rand.Range(1, 100);
            // The timestamp is set before the roll, so a failed roll also starts the 12000-tick
            // cooldown.
            comp.lastMischeifEventTimestamp = currentTicks;

            // Mischief happens when the roll is at most chanceForMischeif. For example, a chance
            // of 30 lets rolls of 30 and below through.
            if (random > comp.chanceForMischeif) {
                // no mischief this time
                if (pawn.mindState.broken.CurStateDef == DefDatabase<BrokenStateDef>.GetNamed("slacking")) {
                    pawn.mindState.broken.Reset();
                }
                return null;
            }
            pawn.mindState.broken.StartBrokenState(DefDatabase<BrokenStateDef>.GetNamed("slacking"));

            int mischieftype = Rand.Range(1, 100);

            // a small chance to revolt (5%, only with full mischief chance)
            mischieftype -= Math.Max((comp.chanceForMischeif - 100),0);
            // Any chance above 100 lowers the act roll. With a chance of 120, a roll of 22 becomes
            // 2 and triggers a revolt, while at exactly 100 only rolls under 5 do.
            if (mischieftype < 5 && comp.chanceForMischeif >= 100) {
                Find.History.AddGameEvent(pawn.Name + " has shaken off " + pawn.gender.GetPossessive() + " chains in revolt. Discipline slaves to prevent revolts.", GameEventType.Combat, true, pawn, "");
                // A revolt resets the chance to zero and frees the pawn through UnEnslavePawn
                // instead of handing out a job.
                comp.chanceForMischeif = 0;
                comp.UnEnslavePawn(pawn, true, false);
                return null;
            }

            // The bands fall through. If a roll under 10 finds no turret, the attack search runs,
            // and so on down to litter.
            if (mischieftype < 10) {
                Thing turret = null;
                try {
                    turret = GenClosest.ClosestThingReachable(pawn.Position, ThingRequest.ForGroup(ThingRequestGroup.TurretOrTrap),
                                                                PathMode.ClosestTouch,
                                                                TraverseParms.For(pawn, Danger.Deadly, false), 1000f, TurretSearchPredicate);

                } catch (System.Exception e) {
                }
                if (turret != null) {
                    return new Job(DefDatabase<JobDef>.GetNamed("Mischeif_DisableTurret"), turret);
                }
            }


            if (mischieftype < 30) {
                Thing vict = null;
                try {
                    vict = GenClosest.ClosestThingReachable(pawn.Position, ThingRequest.ForGroup(ThingRequestGroup.AttackTarget),
                                                                PathMode.ClosestTouch,
                                                                TraverseParms.For(pawn, Danger.Deadly, false), 1000f, AttackableObjectSearchPredicate);

                } catch (System.Exception e) {
                }
                // try attack something
                if (vict != null) {
                    return new Job(DefDatabase<JobDef>.GetNamed("AttackMelee"), vict);
                }
            }

            // weap
            if (mischieftype < 60) {
                // Pawns already holding equipment skip the weapon job and get litter instead.
                if (!pawn.equipment.HasAnything()) {
                    return new Job(DefDatabase<JobDef>.GetNamed("Mischeif_SpawnWeapon"));
                }
            }

            // vandal
            return new Job(DefDatabase<JobDef>.GetNamed("Mischeif_SpawnLitter"));
        }

        /// <summary>
        /// Accepts only buildings marked as combat targets whose power trader comp is on. A failed
        /// cast or any exception counts as no match.
        /// </summary>
        private static bool TurretSearchPredicate(Thing t) {
            try {
                Building building = (Building)t;
                if (building.def.combatTargetBuilding) {
                    //verify powered
                    if (building.GetComp<CompPowerTrader>() != null) {
                        if (building.GetComp<CompPowerTrader>().PowerOn)
                            return true;
                    }
                }
            } catch (System.Exception e) {
            }
            return false;
        }


        /// <summary>
        /// Matches things with health left that are neither food nor pawns, so the attack goes at
        /// objects rather than people.
        /// </summary>
        private static bool AttackableObjectSearchPredicate(Thing t) {
            try {
                if (t.Health > 0 && !t.def.IsFood && !(t is Pawn)) {
                    return true;
                }
            } catch (System.Exception e) {
            }
            return false;
        }
    }
}
