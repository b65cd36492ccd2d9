/*
 * Work giver that sends pawns to stock Money_Hopper buildings with silver or gold. JobOnThing
 * reads what lies on the hopper cell and sums any silver or gold there. When the total is 25 or
 * less, it hands off to HopperFillJobFor, which scans the map for money and returns a haul job for
 * the first suitable stack. When money is already present, only more of that same def is sought.
 */
using System;
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	class WorkGiver_ATMFillHopper : WorkGiver
	{
		public WorkGiver_ATMFillHopper(WorkGiverDef giverDef) : base(giverDef) { }

		public override ThingRequest PotentialWorkThingRequest
		{
			get
			{
				return ThingRequest.ForDef(ThingDef.Named("Money_Hopper"));
			}
		}

		public override PathMode PathMode
		{
			get
			{
				return PathMode.ClosestTouch;
			}
		}

		public override Job JobOnThing(Pawn pawn, Thing thing)
		{
			// Things that are not a SlotGroupParent cannot be filled.
			SlotGroupParent sgp = thing as SlotGroupParent;
			if (sgp == null)
			{
				return null;
			}

			if (!pawn.CanReserve(thing.Position, ReservationType.Store))
			{
				return null;
			}

			int stockpiledMoney = 0;
			ThingDef extantMoneyDef = null;
			List<Thing> thingsOnTop = Find.ThingGrid.ThingsListAt(thing.Position);
			for (int i = 0; i < thingsOnTop.Count; i++)
			{
				Thing thingOnTop = thingsOnTop[i];
				if (thingOnTop.def.Equals(ThingDefOf.Silver) || thingOnTop.def.Equals(ThingDef.Named("Gold")))
				{
					// If several money stacks lie here, the def of the last one listed decides
					// which kind is fetched.
					extantMoneyDef = thingOnTop.def;
					stockpiledMoney += thingOnTop.stackCount;
					
				}
			}

			// The threshold is inclusive: 25 coins still trigger a refill, while 26 give the
			// AlreadyFilledLower fail reason.
			if (stockpiledMoney <= 25)
			{
				return WorkGiver_ATMFillHopper.HopperFillJobFor(pawn, sgp, extantMoneyDef);
			}

			JobFailReason.Is(Translator.Translate("AlreadyFilledLower"));
			return null;
			
		}

		public static Job HopperFillJobFor(Pawn pawn, SlotGroupParent sgp, ThingDef extantMoneyDef)
		{
			Building b = sgp as Building;

			// The slot group parent is used as a Building for its position, which the pawn must be
			// able to reserve and reach.
			if (!pawn.CanReserveAndReach(b.Position, ReservationType.Store, PathMode.Touch, pawn.NormalMaxDanger()))
			{
				return null;
			}

			// With no money on the hopper, the list holds every ever-haulable thing and the check
			// below keeps silver and gold; otherwise only things of the present money def are
			// listed.
			List<Thing> haulableMoney = ((extantMoneyDef == null) ?
				Find.Map.listerThings.ThingsInGroup(ThingRequestGroup.HaulableEver) :
				Find.Map.listerThings.ThingsOfDef(extantMoneyDef));

			for (int i = 0; i < haulableMoney.Count; i++)
			{
				Thing nextMoney = haulableMoney[i];
				if ((nextMoney.def.Equals(ThingDefOf.Silver) || nextMoney.def.Equals(ThingDef.Named("Gold"))) && (extantMoneyDef == null || nextMoney.def == extantMoneyDef)) 
				{
					// A stack qualifies only if the pawn may haul it automatically, the hopper's
					// storage settings accept it, and it now sits in storage of lower priority
					// than the hopper, so money already in equal or better storage is left alone.
					if (HaulAIUtility.PawnCanAutomaticallyHaul(pawn, nextMoney) && Find.SlotGroupManager.SlotGroupAt(b.Position).Settings.AllowedToAccept(nextMoney) && HaulAIUtility.StoragePriorityAtFor(nextMoney.Position, nextMoney) < sgp.GetSlotGroup().Settings.Priority)
					{
						Job job = HaulAIUtility.HaulMaxNumToCellJob(pawn, nextMoney, b.Position, true);
						if (job != null)
						{
							return job;
						}
					}
				}
			}
			return null;

		}
	}
}
