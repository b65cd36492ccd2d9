/*
 * Slave stock generator that accepts only the Human thing def and rejects every other def.
 */
using RimWorld;
using Verse;

namespace Slavers
{
    class StockGenerator_SlaverSlaves : StockGenerator_Slaves
    {
        public override bool HandlesThingDef(ThingDef thingDef)
        {
            if (thingDef == ThingDef.Named("Human"))
            {
                return true;
            }
            return false;
        }
    }
}
