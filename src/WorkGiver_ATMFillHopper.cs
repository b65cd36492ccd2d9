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
			SlotGroupParent sgp = thing as SlotGroupParent;
			if (sgp == null)
			{
				return null;
			}

			if (!pawn.CanReserve(thing.Position, ReservationType.Store))
			{
				return null;
			}

			int stockpiledSilver = 0;
			ThingDef extantFoodDef = null;
			List<Thing> thingsOnTop = Find.ThingGrid.ThingsListAt(thing.Position);
			for (int i = 0; i < thingsOnTop.Count; i++)
			{
				Thing thingOnTop = thingsOnTop[i];
				if (thingOnTop.def.Equals(ThingDefOf.Silver) || thingOnTop.def.Equals(ThingDef.Named("Gold")))
				{
					extantFoodDef = thingOnTop.def;
					stockpiledSilver += thingOnTop.stackCount;
					
				}
			}

			if (stockpiledSilver <= 25)
			{
				return WorkGiver_ATMFillHopper.HopperFillJobFor(pawn, sgp, extantFoodDef);
			}

			JobFailReason.Is(Translator.Translate("AlreadyFilledLower"));
			return null;
			
		}

		public static Job HopperFillJobFor(Pawn pawn, SlotGroupParent sgp, ThingDef extantFoodDef)
		{
			Building b = sgp as Building;

			if (!pawn.CanReserveAndReach(b.Position, ReservationType.Store, PathMode.Touch, pawn.NormalMaxDanger()))
			{
				return null;
			}

			List<Thing> haulableFood = ((extantFoodDef == null) ?
				Find.Map.listerThings.ThingsInGroup(ThingRequestGroup.HaulableEver) :
				Find.Map.listerThings.ThingsOfDef(extantFoodDef));

			for (int i = 0; i < haulableFood.Count; i++)
			{
				Thing nextFood = haulableFood[i];
				if ((nextFood.def.Equals(ThingDefOf.Silver) || nextFood.def.Equals(ThingDef.Named("Gold"))) && (extantFoodDef == null || nextFood.def == extantFoodDef)) 
				{
					if (HaulAIUtility.PawnCanAutomaticallyHaul(pawn, nextFood) && Find.SlotGroupManager.SlotGroupAt(b.Position).Settings.AllowedToAccept(nextFood) && HaulAIUtility.StoragePriorityAtFor(nextFood.Position, nextFood) < sgp.GetSlotGroup().Settings.Priority)
					{
						Job job = HaulAIUtility.HaulMaxNumToCellJob(pawn, nextFood, b.Position, true);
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
