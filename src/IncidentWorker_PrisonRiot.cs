/*
 * Storyteller incident in which slaves among the free colonists revolt. StorytellerCanUseNow
 * allows it only when slaves heavily outnumber the other free colonists. TryExecute walks the
 * colonists in random order, un-enslaves Slave-kind pawns that have a CompMischeviousPawn, and
 * records their names in a history event.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace Slavers
{
    internal class IncidentWorker_PrisonRiot : IncidentWorker
    {
        public IncidentWorker_PrisonRiot()
        {
            this.def = IncidentDef.Named("PrisonRiot");
        }

        public override bool StorytellerCanUseNow()
        {
            var ldr = Find.ListerPawns;
            int nFreeColonist = ldr.FreeColonistsCount;

            int nSlaves = 0;
            foreach (var p in ldr.FreeColonists)
            {
                if (p.IsColonist && p.kindDef == PawnKindDefOf.Slave)
                    nSlaves++;
            }

            // Needs more than 12 slaves and at least three times as many slaves as other free
            // colonists. For example, 13 slaves with 4 others passes (13 >= 12), while 13 with 5
            // others fails (13 < 15).
            if (nSlaves > 12 && nSlaves >= (nFreeColonist - nSlaves) * 3)
                return true;

            return false;
        }

        public override bool TryExecute(IncidentParms parms)
        {
            var ldr = Find.ListerPawns;
            var ps = ldr.FreeColonists.InRandomOrder();
            int nIndex = 0;
            // Upper bound on how many slaves this revolt frees.
            int nMaxFree = Rand.Range(3, 5);

            string strText = "";

            do
            {
                Pawn p = ps.ElementAt(nIndex);
                if (p.kindDef == PawnKindDefOf.Slave)
                {
                    var cmp = p.GetComp<CompMischeviousPawn>();
                    if (cmp != null)
                    {
                        // Each freed pawn's name is appended on its own line. A Slave-kind pawn
                        // without CompMischeviousPawn makes the whole incident return false, even
                        // if others were already freed.
                        cmp.UnEnslavePawn(p, true, false);
                        strText += "\n" + p.Name;
                        nIndex++;
                    }
                    else
                        return false;
                }
            }
            while (nIndex < nMaxFree && nIndex < ps.Count());

            // If no slave was freed, the incident reports failure and no event is recorded.
            if (nIndex == 0) return false;

            string strAlert = "A group of slaves have realized that they badly outnumber the colonists and have risen up in revolt:\n" + strText;

            Find.History.AddGameEvent(strAlert, GameEventType.BadUrgent, true, "");

            return true;
        }
    }

    
}
