/*
 * Think-tree job giver that sends an unarmed pawn to equip a reservable gun lying in its current
 * room. It returns the first match found, or null when nothing qualifies.
 */
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
    class JobGiver_PrisonerArmed : ThinkNode_JobGiver
    {
        protected override Job TryGiveTerminalJob(Pawn pawn)
        {
            // Because && binds tighter than ||, the condition reads: prisoner of the colony, or a
            // secure prisoner whose equipment is not null.
            if (pawn.IsPrisonerOfColony || pawn.guest.PrisonerIsSecure && pawn.equipment != null)
            {
                if (pawn.equipment.Primary == null)
                {
                    var room = pawn.GetRoom();

                    foreach (var thing in room.AllContainedThings)
                    {
                        if (thing is Verse.Equipment)
                        {
                            var equip = thing as Verse.Equipment;
                            // Only equipment whose primary verb is Verb_Shoot counts, so melee
                            // weapons are passed over.
                            if (equip.verbTracker.PrimaryVerb is Verb_Shoot && pawn.CanReserve(equip))
                            {
                                return new Job(JobDefOf.Equip, equip);
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
