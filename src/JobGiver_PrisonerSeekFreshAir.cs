/*
 * Sends a prisoner who has a cabin fever thought to a turret or security camera marker standing in
 * a psychologically outdoor room. The pawn gets a Prisoner_SeekFreshAir job targeting that
 * building. Predicate exceptions count as no match, and other exceptions are logged as warnings
 * and give no job.
 */
using Verse;
using Verse.AI;
using RimWorld;
using UnityEngine;
using System;

namespace Slavers {
    public class JobGiver_PrisonerSeekFreshAir : ThinkNode_JobGiver {

        protected override Job TryGiveTerminalJob(Pawn pawn) {
            if (!pawn.IsPrisonerOfColony) {
                return null;
            }

            // check if they have cabin fever
            try {

                var cabinFeverThoughts = pawn.needs.mood.thoughts.ThoughtsOfDef(ThoughtDef.Named("CabinFever"));

                // The search does not depend on the thought itself, so the first search that finds
                // a target returns the job. With no cabin fever thoughts, no search is run.
                foreach ( var thought in cabinFeverThoughts) {
                    Thing t = GenClosest.ClosestThingReachable(pawn.Position, ThingRequest.ForGroup(ThingRequestGroup.TurretOrTrap),
                                                                PathMode.ClosestTouch,
                                                                TraverseParms.For(pawn, Danger.Deadly, false), 1000f, SearchPredicate);

                    if (t != null ) {
                        Log.Warning("Seeking to " + t.def.defName );
                        return new Job(DefDatabase<JobDef>.GetNamed("Prisoner_SeekFreshAir"), t);
                    }
                }
            } catch (System.Exception e) {
                Log.Warning("Exception giving seek fresh air job;" + e.Message);
            }
            return null;
        }

        private static bool SearchPredicate(Thing t) {
            try {

                Building building = (Building)t;
                // Candidates come from the turret-or-trap group, so a PMarker is matched by def
                // alongside turrets. The room check then keeps only those outdoors.
                if (building.def.eType == EntityType.Building_Turret || building.def == ThingDef.Named("PMarker")) {
                    // hacky camera check
                    if (building.GetRoom() != null && building.GetRoom().PsychologicallyOutdoors) {
                        return true;
                    }
                }
            } catch (System.Exception e) {
            }
            return false;
        }
    }
}
