/*
 * Overrides the warden work giver's job choice for colony prisoners and adds slaver tasks.
 * JobOnThing checks needs in a fixed order and returns the first job that applies: hauling a
 * prisoner flagged by CompSlavers, escorting to a prison bed, carrying a downed or sick prisoner
 * to a medical bed, feeding or delivering food, then the prisoner's interaction mode. Those modes
 * are release, recruit chat, execution, or enslavement using a reachable SlaveCollar.
 * SLAVE_INTERACTIONS lists the modes read by the guard work giver.
 */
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
			// Slave-kind pawns never act as wardens here.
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
				// Only secure colony prisoners whose holder is null are handled.
				if (!prisoner.IsPrisonerOfColony || !prisoner.guest.PrisonerIsSecure || prisoner.holder != null)
				{
					return null;
				}

				if (prisoner.BrokenStateDef == BrokenStateDefOf.Psychotic)
				{
					return null;
				}

				// Every job below needs the warden to reserve and reach the prisoner at its normal
				// danger limit; failing this returns no job at all.
				if (!wardenPawn.CanReserveAndReach(prisoner, ReservationType.Total, PathMode.OnCell, wardenPawn.NormalMaxDanger()))
				{
					return null;
				}
				if (!prisoner.Downed && wardenPawn.CanReserve(prisoner, ReservationType.Total))
				{
					// Bed relocation is skipped only when the prisoner can use medical beds and is
					// lying in a medical bed.
					if (!prisoner.healthTracker.CanUseMedicalBed || !prisoner.InBed() || !prisoner.CurrentBed().Medical)
					{
						CompSlavers slaverComp = prisoner.GetComp<CompSlavers>();
						if (slaverComp != null)
						{
							// A CompSlavers haul flag takes precedence over the bed escort and
							// every later task; the prisoner is carried to the haulTarget's
							// position.
							if (slaverComp.needsHauledToBed)
							{
								return new Job(DefDatabase<JobDef>.GetNamed("HaulPrisoner"), prisoner, slaverComp.haulTarget.Position)
								{
									maxNumToCarry = 1
								};
							}
						}

						// A bed owned in another room counts as misplacement, so the room search
						// for a free bed is skipped.
						bool ownedBedElsewhere = prisoner.ownership.ownedBed != null && RoomQuery.RoomAt(prisoner.ownership.ownedBed.Position) != RoomQuery.RoomAt(prisoner.Position);
						bool freePrisonBedInRoom = false;
						if (!ownedBedElsewhere)
						{
							Room room = prisoner.GetRoom();
							if (room != null && !room.TouchesMapEdge)
							{
								foreach (Building_Bed bed in room.ContainedBeds)
								{
									// A bed is free for this prisoner when it is a non-medical
									// prison bed that is unowned or owned by the prisoner, and
									// empty or occupied by the prisoner.
									if (bed.ForPrisoners && (bed.owner == null || bed.owner == prisoner) && (bed.CurOccupant == null || bed.CurOccupant == prisoner) && !bed.Medical)
									{
										freePrisonBedInRoom = true;
										break;
									}
								}
							}
						}
						// Escort happens only from a room that is not a prison cell and has more
						// than one cell; a prisoner already in a prison cell stays put.
						if ((ownedBedElsewhere || !freePrisonBedInRoom) && !prisoner.GetRoom().isPrisonCell && prisoner.GetRoom().CellCount > 1)
						{
							Building_Bed prisonerBed = RestUtility.FindBedFor(prisoner, wardenPawn, true, false, false);
							if (prisonerBed != null)
							{
								return new Job(JobDefOf.EscortPrisonerToBed, prisoner, prisonerBed)
								{
									maxNumToCarry = 1
								};
							}
						}
					}
				}
				// Downed prisoners, or those that should stay in bed from sickness, are carried to
				// a medical bed when not in any bed; the prisoner must also be able to reserve
				// that bed.
				if (((prisoner.Downed || prisoner.healthTracker.PrisonerShouldStayInBedBecauseSick) && !prisoner.InBed()) && wardenPawn.CanReserve(prisoner, ReservationType.Total))
				{
					Thing medicalBed = RestUtility.FindBedFor(prisoner, wardenPawn, true, true, false);
					if (medicalBed != null && prisoner.CanReserve(medicalBed, ReservationType.Total))
					{
						return new Job(JobDefOf.TakeWoundedPrisonerToBed, prisoner, medicalBed)
						{
							maxNumToCarry = 1
						};
					}
				}


				// Feeding is considered only when the prisoner gets food and its food need asks to
				// be met; BestFoodSourceFor also reports the food def used for the stack count.
				if (prisoner.guest.getsFood && prisoner.needs.food.ShouldTrySatisfy)
				{
					ThingDef foodDef;
					Thing food = FoodUtility.BestFoodSourceFor(wardenPawn, prisoner, true, out foodDef);
					if (food != null)
					{
						// Downed prisoners or those in a medical bed are fed by hand; others get
						// food delivered.
						if (prisoner.Downed || (prisoner.InBed() && prisoner.CurrentBed().Medical))
						{
							if (wardenPawn.CanReserve(prisoner, ReservationType.Ingest))
							{
								return new Job(JobDefOf.FeedPatient, food, prisoner)
								{
									maxNumToCarry = FoodUtility.WillEatStackCountOf(prisoner, foodDef),
								};
							}
						}
						else
						{
							bool enoughFood = false;
							// Carrying anything that gives the prisoner nutrition already counts
							// as enough food.
							if (prisoner.carryHands.CarriedThing != null && FoodUtility.NutritionAvailableFromFor(prisoner.carryHands.CarriedThing, prisoner) > 0)
							{
								enoughFood = true;
							}
							if (!enoughFood)
							{
								float nutritionWanted = 0f;
								float nutritionInRoom = 0f;
								Room prisonerRoom = RoomQuery.RoomAt(prisoner.Position);
								if (prisonerRoom != null)
								{
									// Nutrition is summed over every thing in the room, while
									// wanted nutrition adds up only hungry colony prisoners there
									// that carry nothing they can eat.
									foreach (Thing thingInRoom in prisonerRoom.AllContainedThings)
									{
										float nutrition = FoodUtility.NutritionAvailableFromFor(thingInRoom, prisoner);
										nutritionInRoom += nutrition;
										Pawn pawnInRoom = thingInRoom as Pawn;
										if (pawnInRoom != null)
										{
											if (pawnInRoom.IsPrisonerOfColony)
											{
												if (pawnInRoom.needs.food.ShouldTrySatisfy && (pawnInRoom.carryHands.CarriedThing == null || !pawnInRoom.RaceProps.CanEat(pawnInRoom.carryHands.CarriedThing)))
												{
													nutritionWanted += pawnInRoom.needs.food.NutritionWanted;
												}
											}
										}
									}
								}
								// Room food counts as enough unless it falls short by more than
								// 50; with 60 wanted, 5 available gives 5 >= 10 false and food is
								// delivered, while 15 available is enough.
								if (nutritionInRoom >= nutritionWanted - 50.0)
								{
									enoughFood = true;
								}
							}
							if (!enoughFood && wardenPawn.CanReserve(t, ReservationType.Ingest))
							{
								// targetC holds the cell found by SpotToEatStandingNear for this
								// prisoner and food.
								return new Job(JobDefOf.DeliverFood, food, prisoner)
								{
									maxNumToCarry = FoodUtility.WillEatStackCountOf(prisoner, foodDef),
									targetC = RCellFinder.SpotToEatStandingNear(prisoner, food)
								};
							}
						}
					}
				}

				// Interaction modes are reached only after the bed and food tasks gave no job.
				if (prisoner.guest.interactionMode == PrisonerInteractionMode.Release)
				{
					if (!prisoner.Downed && prisoner.Awake())
					{
						IntVec3 releaseCell;
						if (!RCellFinder.TryFindPrisonerReleaseCell(prisoner, wardenPawn, out releaseCell))
						{
							return null;
						}
						Job job = new Job(JobDefOf.ReleasePrisoner, prisoner, releaseCell);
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
							// Finds the closest SlaveCollar the warden can reach with some danger
							// allowed, within a 9999 distance limit, that SearchPredicate accepts;
							// any exception here yields no job.
							Thing slaveCollar = GenClosest.ClosestThingReachable(wardenPawn.Position, ThingRequest.ForDef(ThingDef.Named("SlaveCollar")), PathMode.Touch,
								TraverseParms.For(wardenPawn, Danger.Some, false), 9999f, SearchPredicate, null, -1);
							if (slaveCollar != null)
							{							
							Log.Warning("Enslaving "+ prisoner.Name);
							// The job targets the prisoner as A and the collar as B, carrying one
							// item.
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

		/// <summary>
		/// Accepts only things not forbidden to the colony; an exception during the check counts as
		/// a rejection.
		/// </summary>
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

		/// <summary>
		/// Integer value of the enslave interaction mode that JobOnThing compares against.
		/// </summary>
		public static int PRISONER_ENSLAVE = 8;
		private const int PrisonerBeatingNumAttacks = 5;
	}

	/// <summary>
	/// Per-slave modes the guard work giver reads from CompMischeviousPawn.interactionMode; NONE is
	/// 0 and the others follow as 1, 2 and 3.
	/// </summary>
	public enum SLAVE_INTERACTIONS
	{
		NONE = 0,
		BEATING,
		EXECUTION,
		FREEDOM,
	}
}
