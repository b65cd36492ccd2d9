using System;
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
    public class WorkGiver_SlaverWarden : WorkGiver_Warden
    {
		public override ThingRequest PotentialWorkThingRequest
		{
			get
			{
				return ThingRequest.ForGroup(ThingRequestGroup.Pawn);
			}
		}

		public override PathMode PathMode
		{
			get
			{
				return PathMode.OnCell;
			}
		}

		public WorkGiver_SlaverWarden(WorkGiverDef giverDef) : base(giverDef) { }

		public override Job JobOnThing(Pawn wardenPawn, Thing t)
		{
			if (wardenPawn.kindDef == PawnKindDefOf.Slave)
			{
				return null;
			}

			Pawn prisoner = t as Pawn;
			if (prisoner == null)
			{
				return null;
			}
			else
			{
				if (!prisoner.IsPrisonerOfColony || !prisoner.guest.PrisonerIsSecure || prisoner.holder != null)
				{
					return null;
				}

				if (prisoner.BrokenStateDef == BrokenStateDefOf.Psychotic)
				{
					return null;
				}

				if (!wardenPawn.CanReserveAndReach(prisoner, ReservationType.Total, PathMode.OnCell, wardenPawn.NormalMaxDanger()))
				{
					return null;
				}
				if (!prisoner.Downed && wardenPawn.CanReserve(prisoner, ReservationType.Total))
				{
					if (!prisoner.healthTracker.CanUseMedicalBed || !prisoner.InBed() || !prisoner.CurrentBed().Medical)
					{
						CompSlavers slaverComp = prisoner.GetComp<CompSlavers>();
						if (slaverComp != null)
						{
							if (slaverComp.needsHauledToBed)
							{
								return new Job(DefDatabase<JobDef>.GetNamed("HaulPrisoner"), prisoner, slaverComp.haulTarget.Position)
								{
									maxNumToCarry = 1
								};
							}
						}

						bool flag = prisoner.ownership.ownedBed != null && RoomQuery.RoomAt(prisoner.ownership.ownedBed.Position) != RoomQuery.RoomAt(prisoner.Position);
						bool flag2 = false;
						if (!flag)
						{
							Room room = prisoner.GetRoom();
							if (room != null && !room.TouchesMapEdge)
							{
								foreach (Building_Bed building_Bed in room.ContainedBeds)
								{
									if (building_Bed.ForPrisoners && (building_Bed.owner == null || building_Bed.owner == prisoner) && (building_Bed.CurOccupant == null || building_Bed.CurOccupant == prisoner) && !building_Bed.Medical)
									{
										flag2 = true;
										break;
									}
								}
							}
						}
						if ((flag || !flag2) && !prisoner.GetRoom().isPrisonCell && prisoner.GetRoom().CellCount > 1)
						{
							Building_Bed building_Bed2 = RestUtility.FindBedFor(prisoner, wardenPawn, true, false, false);
							if (building_Bed2 != null)
							{
								Job job = new Job(JobDefOf.EscortPrisonerToBed, prisoner, building_Bed2)
								{
									maxNumToCarry = 1
								};
								return job;
							}
						}
					}
				}
				if (((prisoner.Downed || prisoner.healthTracker.PrisonerShouldStayInBedBecauseSick) && !prisoner.InBed()) && wardenPawn.CanReserve(prisoner, ReservationType.Total))
				{
					Thing thing = RestUtility.FindBedFor(prisoner, wardenPawn, true, true, false);
					if (thing != null && prisoner.CanReserve(thing, ReservationType.Total))
					{
						return new Job(JobDefOf.TakeWoundedPrisonerToBed, prisoner, thing)
						{
							maxNumToCarry = 1
						};
					}
				}


				if (prisoner.guest.getsFood && prisoner.needs.food.ShouldTrySatisfy)
				{
					ThingDef foodDef;
					Thing thing2 = FoodUtility.BestFoodSourceFor(wardenPawn, prisoner, true, out foodDef);
					if (thing2 != null)
					{
						if (prisoner.Downed || (prisoner.InBed() && prisoner.CurrentBed().Medical))
						{
							if (wardenPawn.CanReserve(prisoner, ReservationType.Ingest))
							{
								return new Job(JobDefOf.FeedPatient, thing2, prisoner)
								{
									maxNumToCarry = FoodUtility.WillEatStackCountOf(prisoner, foodDef),
								};
							}
						}
						else
						{
							bool flag3 = false;
							if (prisoner.carryHands.CarriedThing != null && FoodUtility.NutritionAvailableFromFor(prisoner.carryHands.CarriedThing, prisoner) > 0)
							{
								flag3 = true;
							}
							if (!flag3)
							{
								float num2 = 0f;
								float num3 = 0f;
								Room room2 = RoomQuery.RoomAt(prisoner.Position);
								if (room2 != null)
								{
									foreach (Thing thing3 in room2.AllContainedThings)
									{
										float num4 = FoodUtility.NutritionAvailableFromFor(thing3, prisoner);
										num3 += num4;
										Pawn pawn2 = thing3 as Pawn;
										if (pawn2 != null)
										{
											if (pawn2.IsPrisonerOfColony)
											{
												if (pawn2.needs.food.ShouldTrySatisfy && (pawn2.carryHands.CarriedThing == null || !pawn2.RaceProps.CanEat(pawn2.carryHands.CarriedThing)))
												{
													num2 += pawn2.needs.food.NutritionWanted;
												}
											}
										}
									}
								}
								if (num3 >= num2 - 50.0)
								{
									flag3 = true;
								}
							}
							if (!flag3 && wardenPawn.CanReserve(t, ReservationType.Ingest))
							{
								Job job = new Job(JobDefOf.DeliverFood, thing2, prisoner)
								{
									maxNumToCarry = FoodUtility.WillEatStackCountOf(prisoner, foodDef),
									targetC = RCellFinder.SpotToEatStandingNear(prisoner, thing2)
								};
								return job;
							}
						}
					}
				}

				if (prisoner.guest.interactionMode == PrisonerInteractionMode.Release)
				{
					if (!prisoner.Downed && prisoner.Awake())
					{
						IntVec3 intVec;
						if (!RCellFinder.TryFindPrisonerReleaseCell(prisoner, wardenPawn, out intVec))
						{
							return null;
						}
						Job job = new Job(JobDefOf.ReleasePrisoner, prisoner, intVec);
						job.maxNumToCarry = 1;
						return job;
					}
				}
				else if (prisoner.guest.interactionMode == PrisonerInteractionMode.AttemptRecruit)
				{
					if (prisoner.guest.PrisonerScheduledForInteraction && wardenPawn.CanReserve(t, ReservationType.Use) && prisoner.Awake())
					{
						return new Job(JobDefOf.PrisonerFriendlyChat, t);
					}
				}
				else if (prisoner.guest.interactionMode == PrisonerInteractionMode.Execution)
				{
					if (wardenPawn.CanReserve(t, ReservationType.Use))
					{
						return new Job(JobDefOf.PrisonerExecution, t);
					}
				}
				else if ((int)prisoner.guest.interactionMode == PRISONER_ENSLAVE)
				{
					if (prisoner.guest.PrisonerScheduledForInteraction && wardenPawn.CanReserve(t, ReservationType.Use) && prisoner.Awake())
					{
						try
						{
							Thing slaveCollar = GenClosest.ClosestThingReachable(wardenPawn.Position, ThingRequest.ForDef(ThingDef.Named("SlaveCollar")), PathMode.Touch,
								TraverseParms.For(wardenPawn, Danger.Some, false), 9999f, SearchPredicate, null, -1);
							if (slaveCollar != null)
							{							
							Log.Warning("Enslaving "+ prisoner.Name);
							return new Job(DefDatabase<JobDef>.GetNamed("EnslavingPrisoner"), t) { targetA = prisoner, targetB = slaveCollar, maxNumToCarry = 1 };
							}
						}
						catch (Exception)
						{

							return null;
						}
					}
				}
				return null;
			}
		}

		private static bool SearchPredicate(Thing thingSearch)
		{
			try
			{
				if (!thingSearch.IsForbidden(Faction.OfColony))
				{
					return true;
				}
			}
			catch (Exception)
			{

				return false;
			}
			return false;
		}

		public static int PRISONER_ENSLAVE = 8;
		private const int PrisonerBeatingNumAttacks = 5;
	}

	public enum SLAVE_INTERACTIONS
	{
		NONE = 0,
		BEATING,
		EXECUTION,
		FREEDOM,
	}
}
