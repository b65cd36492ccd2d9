/*
 * Door that, unless locked, opens only for pawns the owning faction's machines accept, and turns
 * away colonists whose pawn kind is Slave.
 */
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	internal class Door_ColonistOnly : Building_Door
	{
		public override bool WillOpenFor(Pawn p)
		{
			if (lockedInt)
			{
				return false;
			}

			if(GenAI.MachinesLike(Faction, p))
			{
				if(p.kindDef == PawnKindDefOf.Slave && p.IsColonist)
				{
					return false;
				}
				return true;
			}
			return false;
		}
	}
}
