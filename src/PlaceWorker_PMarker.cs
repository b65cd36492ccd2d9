/*
 * Allows a security camera marker only inside a room that does not touch the map edge, and rejects
 * rooms holding any non-prisoner bed. Returning a string rejects placement with that message,
 * while true accepts it.
 */
using RimWorld;
using System;
using System.Linq;
using Verse;

namespace Slavers {
    class PlaceWorker_PMarker : PlaceWorker {
        public override AcceptanceReport AllowsPlacing(EntityDef checkingDef, IntVec3 loc, IntRot rot) {
            // figure out the room we're in
            Room room = loc.GetRoom();

            if (room != null && room.TouchesMapEdge == false) {

                // a room with beds must have only prisoner beds
                if (room.ContainedBeds.Count() > 0) {
                    // Rooms with no beds, or with only prisoner beds, accept the marker.
                    if (room.ContainedBeds.Any(bed => bed.ForPrisoners == false)) {
                        return "Security Camera can't be placed in a room with colonist beds.";
                    } else {
                        return true;
                    }
                }

                return true;
            } else {
                return "Security Camera must be placed in a walled room.";
            }
        }
    }
}
