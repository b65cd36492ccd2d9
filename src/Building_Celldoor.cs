/*
 * Door that stays shut while locked and otherwise opens for anyone carrying a door key, anyone the
 * owning faction's machines accept, or prisoners of the colony.
 */
using System.Linq;
using Verse;
using Verse.AI;
using RimWorld;
using System;

namespace Slavers
{
	public class Building_Celldoor : Building_Door
	{
		public override bool WillOpenFor(Pawn p)
		{
			if (lockedInt)
			{
				return false;
			}
			if (p.inventory != null && p.inventory.container.Contains(ThingDefOf.DoorKey))
				return true;
			return GenAI.MachinesLike(Faction, p) || p.IsPrisonerOfColony;
		}
	}
}
