// Stand-in for the game: jobs, job drivers and toils, reservations, pathing, think trees and work givers.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public struct TargetInfo
	{
		readonly Thing thing;
		readonly IntVec3 cell;
		public TargetInfo(Thing t) { thing = t; cell = IntVec3.Invalid; }
		public TargetInfo(IntVec3 c) { thing = null; cell = c; }
		public Thing Thing { get { return thing; } }
		public bool HasThing { get { return thing != null; } }
		public IntVec3 Cell { get { return thing != null ? thing.Position : cell; } }
		public static implicit operator TargetInfo(Thing t) { return new TargetInfo(t); }
		public static implicit operator TargetInfo(IntVec3 c) { return new TargetInfo(c); }
		public static bool operator ==(TargetInfo a, TargetInfo b) { return a.thing != null ? a.thing == b.thing : b.thing == null && a.cell == b.cell; }
		public static bool operator !=(TargetInfo a, TargetInfo b) { return !(a == b); }
		public override bool Equals(object o) { return o is TargetInfo && this == (TargetInfo)o; }
		public override int GetHashCode() { return thing != null ? thing.GetHashCode() : cell.GetHashCode(); }
	}
}

namespace Verse.AI
{
	public enum TargetIndex { A, B, C }
	public enum PathMode { OnCell, OnSquare, Touch, ClosestTouch, InteractionCell }
	public enum ReservationType { Use, Total, Store, Builder, Ingest }
	public enum JobCondition { Succeeded, Incompletable, InterruptForced }
	public enum ToilCompleteMode { Instant, Delay, PatherArrival }
	public enum HaulMode { Undefined, ToCellStorage }

	public class Job
	{
		public JobDef def;
		public TargetInfo targetA, targetB, targetC;
		public int maxNumMeleeAttacks = int.MaxValue;
		public int MaxDuration = -1;
		public int maxNumToCarry = -1;
		public HaulMode haulMode;
		public bool haulOpportunisticDuplicates;
		public int startTick;

		public Job(JobDef def) { this.def = def; }
		public Job(JobDef def, TargetInfo a) : this(def) { targetA = a; }
		public Job(JobDef def, TargetInfo a, TargetInfo b) : this(def, a) { targetB = b; }

		public TargetInfo GetTarget(TargetIndex i) { return i == TargetIndex.A ? targetA : i == TargetIndex.B ? targetB : targetC; }

		public void SetTarget(TargetIndex i, TargetInfo t)
		{
			if (i == TargetIndex.A) targetA = t;
			else if (i == TargetIndex.B) targetB = t;
			else targetC = t;
		}

		public override string ToString() { return def.defName; }
	}

	public class Toil
	{
		public Pawn actor;
		public Action initAction;
		public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
		public int defaultDuration;
		public List<Func<bool>> failConditions = new List<Func<bool>>();

		public Toil FailOn(Func<bool> condition)
		{
			failConditions.Add(condition);
			return this;
		}
	}

	public abstract class JobDriver
	{
		public Pawn pawn;
		IEnumerator<Toil> toils;
		Toil curToil;
		int ticksLeftThisToil;
		public readonly List<Func<bool>> globalFailConditions = new List<Func<bool>>();

		public JobDriver(Pawn pawn) { this.pawn = pawn; }

		protected abstract IEnumerable<Toil> MakeNewToils();

		public Job CurJob { get { return pawn.jobs.curJob; } }
		public Pawn GetActor() { return pawn; }
		public TargetInfo TargetA { get { return CurJob.targetA; } }
		public Thing TargetThingA { get { return TargetA.Thing; } }

		public void DriverTick()
		{
			if (toils == null) toils = MakeNewToils().GetEnumerator();
			if (globalFailConditions.Concat(curToil == null ? Enumerable.Empty<Func<bool>>() : curToil.failConditions).Any(f => f())
				|| (CurJob.MaxDuration > 0 && Find.TickManager.TicksGame - CurJob.startTick >= CurJob.MaxDuration))
			{
				pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
				return;
			}
			if (curToil != null)
			{
				if (curToil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil > 0) return;
				if (curToil.defaultCompleteMode == ToilCompleteMode.PatherArrival && pawn.pather.Moving) return;
			}
			while (true)
			{
				if (!toils.MoveNext())
				{
					pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
					return;
				}
				curToil = toils.Current;
				curToil.actor = pawn;
				if (curToil.initAction != null) curToil.initAction();
				if (pawn.jobs.curDriver != this) return;
				if (curToil.defaultCompleteMode == ToilCompleteMode.Instant) continue;
				ticksLeftThisToil = curToil.defaultDuration;
				return;
			}
		}

		protected IEnumerable<Toil> GotoAndWork(int ticks)
		{
			yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.Touch);
			yield return Toils_General.Wait(ticks);
		}
	}

	public static class JobDriverFailUtility
	{
		public static void FailOnDestroyed(this JobDriver d, TargetIndex i)
		{
			d.globalFailConditions.Add(() => { Thing t = d.CurJob.GetTarget(i).Thing; return t != null && t.Destroyed; });
		}

		public static void FailOnForbidden(this JobDriver d, TargetIndex i)
		{
			d.globalFailConditions.Add(() => { Thing t = d.CurJob.GetTarget(i).Thing; return t != null && t.Spawned && t.IsForbidden(d.pawn.Faction); });
		}

		public static void FailOnDestroyedOrForbidden(this JobDriver d, TargetIndex i)
		{
			d.FailOnDestroyed(i);
			d.FailOnForbidden(i);
		}

		// There is no fire in the stand-in, so nothing burns.
		public static void FailOnBurningImmobile(this JobDriver d, TargetIndex i) { }
	}

	public static class Toils_General
	{
		public static Toil Wait(int ticks) { return new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks }; }
	}

	public static class Toils_Goto
	{
		public static Toil GotoThing(TargetIndex ind, PathMode mode)
		{
			var toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
			toil.initAction = () => toil.actor.pather.StartPath(toil.actor.CurJob.GetTarget(ind), mode);
			return toil;
		}
	}

	public static class Toils_Reserve
	{
		public static Toil Reserve(TargetIndex ind, ReservationType type)
		{
			var toil = new Toil();
			toil.initAction = () =>
			{
				TargetInfo t = toil.actor.CurJob.GetTarget(ind);
				if (!Find.Reservations.CanReserve(toil.actor, t, type)) toil.actor.jobs.EndCurrentJob(JobCondition.Incompletable);
				else Find.Reservations.Reserve(toil.actor, t, type);
			};
			return toil;
		}

		public static Toil Unreserve(TargetIndex ind, ReservationType type)
		{
			var toil = new Toil();
			toil.initAction = () => Find.Reservations.Release(toil.actor, toil.actor.CurJob.GetTarget(ind));
			return toil;
		}
	}

	public static class Toils_Haul
	{
		public static Toil StartCarryThing(TargetIndex ind)
		{
			var toil = new Toil();
			toil.initAction = () =>
			{
				Job job = toil.actor.CurJob;
				Thing t = job.GetTarget(ind).Thing;
				Thing carried = t.SplitOff(job.maxNumToCarry > 0 ? Math.Min(job.maxNumToCarry, t.stackCount) : t.stackCount);
				toil.actor.carryHands.container.TryAdd(carried);
				job.SetTarget(ind, carried);
			};
			return toil;
		}

		public static Toil CarryHauledThingToCell(TargetIndex ind)
		{
			var toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
			toil.initAction = () => toil.actor.pather.StartPath(toil.actor.CurJob.GetTarget(ind).Cell, PathMode.OnCell);
			return toil;
		}

		public static Toil PlaceHauledThingInCell(TargetIndex ind, Toil carryToil, bool tryStoreInSameStorageIfSpotCantHoldWholeStack)
		{
			var toil = new Toil();
			toil.initAction = () =>
			{
				Thing placed;
				// Drops the carried thing directly on the target cell and ignores carryToil and
				// the flag. In the game, when the flag is set and the spot cannot take the whole
				// stack, the pawn goes back to the carry toil with another cell of the same
				// storage.
				toil.actor.carryHands.TryDropCarriedThing(toil.actor.CurJob.GetTarget(ind).Cell, ThingPlaceMode.Direct, out placed);
			};
			return toil;
		}

		// The stand-in never merges hauls, so there is no duplicate to pick up on the way.
		public static Toil CheckForGetOpportunityDuplicate(Toil getHaulTargetToil, TargetIndex haulableInd, TargetIndex storeCellInd)
		{
			return new Toil();
		}
	}

	public class Pawn_PathFollower
	{
		readonly Pawn pawn;
		IntVec3 destination;
		public bool Moving;
		public Pawn_PathFollower(Pawn p) { pawn = p; }

		public void StartPath(TargetInfo dest, PathMode mode)
		{
			HashSet<IntVec3> cells = Reachability.ReachableCells(pawn.Position, pawn);
			IntVec3 c = dest.Cell;
			if (!cells.Contains(c))
			{
				c = mode == PathMode.OnCell || mode == PathMode.OnSquare ? IntVec3.Invalid
					: Reachability.Adjacent(c, true).Where(cells.Contains).OrderBy(x => (x - pawn.Position).LengthHorizontalSquared).DefaultIfEmpty(IntVec3.Invalid).First();
				if (!c.IsValid)
				{
					pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
					return;
				}
			}
			destination = c;
			Moving = true;
		}

		/// <summary>
		/// The pawn jumps to its destination on the first tick after StartPath, so every
		/// PatherArrival toil here ends after one tick. In the game the pawn walks cell by cell
		/// over many ticks.
		/// </summary>
		public void PatherTick()
		{
			if (!Moving) return;
			Moving = false;
			pawn.Position = destination;
		}
	}

	public class ReservationManager
	{
		class Reservation
		{
			public Pawn claimant;
			public TargetInfo target;
		}

		readonly List<Reservation> reservations = new List<Reservation>();

		public bool CanReserve(Pawn claimant, TargetInfo target, ReservationType type)
		{
			return !reservations.Any(r => r.target == target && r.claimant != claimant);
		}

		public void Reserve(Pawn claimant, TargetInfo target, ReservationType type)
		{
			reservations.Add(new Reservation { claimant = claimant, target = target });
		}

		public void Release(Pawn claimant, TargetInfo target) { reservations.RemoveAll(r => r.claimant == claimant && r.target == target); }
		public void ReleaseAllClaimedBy(Pawn claimant) { reservations.RemoveAll(r => r.claimant == claimant); }

		public Pawn ReserverOf(Thing t, Faction f)
		{
			Reservation res = reservations.FirstOrDefault(r => r.target.Thing == t && r.claimant.Faction == f);
			return res == null ? null : res.claimant;
		}
	}

	public class Pawn_JobTracker
	{
		readonly Pawn pawn;
		public Job curJob;
		public JobDriver curDriver;
		int nextThinkTick;
		public Pawn_JobTracker(Pawn p) { pawn = p; }

		public void StartJob(Job job)
		{
			EndCurrentJob(JobCondition.InterruptForced);
			job.startTick = Find.TickManager.TicksGame;
			curJob = job;
			curDriver = (JobDriver)Activator.CreateInstance(job.def.driverClass, pawn);
			curDriver.DriverTick();
		}

		public void EndCurrentJob(JobCondition condition)
		{
			if (curJob == null) return;
			Thing dropped;
			if (pawn.Spawned) pawn.carryHands.TryDropCarriedThing(pawn.Position, ThingPlaceMode.Near, out dropped);
			Find.Reservations.ReleaseAllClaimedBy(pawn);
			curJob = null;
			curDriver = null;
		}

		public void JobTrackerTick()
		{
			if (curDriver != null)
			{
				curDriver.DriverTick();
				return;
			}
			if (Find.TickManager.TicksGame < nextThinkTick) return;
			// Every pawn thinks with the one tree named Humanlike, unlike the game, where the
			// think tree comes from the pawn's race.
			JobPackage package = DefDatabase<ThinkTreeDef>.GetNamed("Humanlike").thinkRoot.TryIssueJobPackage(pawn);
			if (package != null) StartJob(package.job);
			else nextThinkTick = Find.TickManager.TicksGame + 120;
		}
	}

	public class JobPackage
	{
		public Job job;
		public JobPackage(Job job) { this.job = job; }
	}

	public abstract class ThinkNode
	{
		public List<ThinkNode> subNodes = new List<ThinkNode>();
		public abstract JobPackage TryIssueJobPackage(Pawn pawn);
	}

	public class ThinkNode_Priority : ThinkNode
	{
		public override JobPackage TryIssueJobPackage(Pawn pawn)
		{
			return subNodes.Select(n => n.TryIssueJobPackage(pawn)).FirstOrDefault(p => p != null);
		}
	}

	public abstract class ThinkNode_JobGiver : ThinkNode
	{
		protected abstract Job TryGiveTerminalJob(Pawn pawn);

		public override JobPackage TryIssueJobPackage(Pawn pawn)
		{
			Job job = TryGiveTerminalJob(pawn);
			return job == null ? null : new JobPackage(job);
		}
	}

	// Scans each WorkGiverDef's things, nearest first, for a job.
	public class JobGiver_Work : ThinkNode_JobGiver
	{
		protected override Job TryGiveTerminalJob(Pawn pawn)
		{
			if (!pawn.IsColonist || pawn.IsPrisonerOfColony) return null;
			foreach (WorkGiverDef wgd in DefDatabase<WorkGiverDef>.AllDefs)
			{
				WorkGiver giver = wgd.Worker;
				foreach (Thing t in Find.ListerThings.ThingsMatching(giver.PotentialWorkThingRequest).OrderBy(t => (t.Position - pawn.Position).LengthHorizontalSquared))
				{
					if (t == pawn || !pawn.CanReach(t, giver.PathMode, Danger.Deadly)) continue;
					Job job = giver.JobOnThing(pawn, t);
					if (job != null) return job;
				}
			}
			return null;
		}
	}

	public abstract class WorkGiver
	{
		public WorkGiverDef def;
		public WorkGiver(WorkGiverDef giverDef) { def = giverDef; }
		public abstract ThingRequest PotentialWorkThingRequest { get; }
		public virtual PathMode PathMode { get { return PathMode.Touch; } }
		public abstract Job JobOnThing(Pawn pawn, Thing t);
	}

	public static class JobFailReason
	{
		public static string Reason;
		public static void Is(string reason) { Reason = reason; }
	}

	public static class HaulAIUtility
	{
		public static bool PawnCanAutomaticallyHaul(Pawn p, Thing t)
		{
			return t.Spawned && !t.IsForbidden(p.Faction) && p.CanReserve(t) && p.CanReach(t, PathMode.ClosestTouch, Danger.Deadly);
		}

		public static StoragePriority StoragePriorityAtFor(IntVec3 c, Thing t)
		{
			SlotGroup sg = Find.SlotGroupManager.SlotGroupAt(c);
			return sg != null && sg.Settings.AllowedToAccept(t) ? sg.Settings.Priority : StoragePriority.Unstored;
		}

		/// <summary>
		/// Ignores fitInStoreCell and the room left in the store cell, so the whole stack is
		/// carried. The game caps the count at what that cell's storage can hold.
		/// </summary>
		public static Job HaulMaxNumToCellJob(Pawn p, Thing t, IntVec3 storeCell, bool fitInStoreCell)
		{
			return new Job(JobDefOf.HaulToCell, t, storeCell) { maxNumToCarry = t.stackCount, haulMode = HaulMode.ToCellStorage };
		}
	}

	public static class GenAI
	{
		public static bool MachinesLike(Faction machineFaction, Pawn p) { return p.Faction == machineFaction; }
	}

	public class JobDriver_HaulToCell : JobDriver
	{
		public JobDriver_HaulToCell(Pawn pawn) : base(pawn) { }

		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnDestroyed(TargetIndex.A);
			yield return Toils_Reserve.Reserve(TargetIndex.B, ReservationType.Store);
			yield return Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Total);
			yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch);
			yield return Toils_Haul.StartCarryThing(TargetIndex.A);
			Toil carry = Toils_Haul.CarryHauledThingToCell(TargetIndex.B);
			yield return carry;
			yield return Toils_Haul.PlaceHauledThingInCell(TargetIndex.B, carry, true);
		}
	}

	public class JobDriver_Equip : JobDriver
	{
		public JobDriver_Equip(Pawn pawn) : base(pawn) { }

		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnDestroyed(TargetIndex.A);
			yield return Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Total);
			yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.ClosestTouch).FailOn(() => !TargetThingA.Spawned);
			var toil = new Toil();
			toil.initAction = () => pawn.equipment.AddEquipment((Equipment)TargetThingA.SplitOff(1));
			yield return toil;
		}
	}

	public class JobDriver_AttackMelee : JobDriver
	{
		int attacksDone;
		public JobDriver_AttackMelee(Pawn pawn) : base(pawn) { }

		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnDestroyed(TargetIndex.A);
			globalFailConditions.Add(() => TargetThingA is Pawn && ((Pawn)TargetThingA).Downed);
			while (attacksDone < CurJob.maxNumMeleeAttacks)
			{
				yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.Touch);
				var swing = new Toil();
				swing.initAction = () => { if (pawn.natives.TryMeleeAttack(TargetThingA)) attacksDone++; };
				yield return swing;
				yield return Toils_General.Wait(60);
			}
		}
	}

	public class JobDriver_PrisonerFriendlyChat : JobDriver
	{
		public JobDriver_PrisonerFriendlyChat(Pawn pawn) : base(pawn) { }

		protected override IEnumerable<Toil> MakeNewToils()
		{
			yield return Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Total);
			foreach (Toil t in GotoAndWork(300)) yield return t;
			var toil = new Toil();
			toil.initAction = () => ((Pawn)TargetThingA).guest.lastWardenVisitTime = Find.TickManager.TicksGame;
			yield return toil;
		}
	}
}

namespace RimWorld
{
	using Verse;
	using Verse.AI;

	public abstract class WorkGiver_Warden : WorkGiver
	{
		public WorkGiver_Warden(WorkGiverDef giverDef) : base(giverDef) { }
	}

	public abstract class JobGiver_GetFood : ThinkNode_JobGiver { }

	public class JobDriver_ReleasePrisoner : JobDriver_HaulToCell
	{
		public JobDriver_ReleasePrisoner(Pawn pawn) : base(pawn) { }

		protected override IEnumerable<Toil> MakeNewToils()
		{
			var release = new Toil();
			release.initAction = () => ((Pawn)TargetThingA).guest.SetGuestStatus(null);
			return base.MakeNewToils().Concat(new[] { release });
		}
	}

	/// <summary>
	/// This driver and the five after it only walk to target A and wait a fixed number of ticks,
	/// leaving the target as it was. The game's drivers build, craft, mine, cut, harvest or sow
	/// there.
	/// </summary>
	public class JobDriver_ConstructFinishFrame : JobDriver
	{
		public JobDriver_ConstructFinishFrame(Pawn pawn) : base(pawn) { }
		protected override IEnumerable<Toil> MakeNewToils() { return GotoAndWork(400); }
	}

	public class JobDriver_DoBill : JobDriver
	{
		public JobDriver_DoBill(Pawn pawn) : base(pawn) { }
		protected override IEnumerable<Toil> MakeNewToils() { return GotoAndWork(400); }
	}

	public class JobDriver_Mine : JobDriver
	{
		public JobDriver_Mine(Pawn pawn) : base(pawn) { }
		protected override IEnumerable<Toil> MakeNewToils() { return GotoAndWork(400); }
	}

	public class JobDriver_PlantCut : JobDriver
	{
		public JobDriver_PlantCut(Pawn pawn) : base(pawn) { }
		protected override IEnumerable<Toil> MakeNewToils() { return GotoAndWork(200); }
	}

	public class JobDriver_PlantHarvest : JobDriver
	{
		public JobDriver_PlantHarvest(Pawn pawn) : base(pawn) { }
		protected override IEnumerable<Toil> MakeNewToils() { return GotoAndWork(200); }
	}

	public class JobDriver_PlantSow : JobDriver
	{
		public JobDriver_PlantSow(Pawn pawn) : base(pawn) { }
		protected override IEnumerable<Toil> MakeNewToils() { return GotoAndWork(200); }
	}

	public static class RestUtility
	{
		public static bool Awake(this Pawn p) { return !p.Downed && !p.Dead; }

		public static Building_Bed FindBedFor(Pawn sleeper, Pawn traveler, bool sleeperWillBePrisoner, bool checkSocialProperness, bool ignoreOtherReservations)
		{
			// Returns the nearest reachable bed with matching prisoner use that is free or already
			// the sleeper's. It ignores checkSocialProperness and ignoreOtherReservations, which
			// the game's search takes into account.
			return (Building_Bed)GenClosest.ClosestThingReachable(traveler.Position, ThingRequest.ForGroup(ThingRequestGroup.Everything), PathMode.OnCell, TraverseParms.For(traveler), 9999f,
				t => t is Building_Bed && ((Building_Bed)t).ForPrisoners == sleeperWillBePrisoner && (((Building_Bed)t).owner == null || ((Building_Bed)t).owner == sleeper)
					&& (((Building_Bed)t).CurOccupant == null || ((Building_Bed)t).CurOccupant == sleeper));
		}
	}

	public static class FoodUtility
	{
		public static float NutritionAvailableFromFor(Thing t, Pawn eater) { return t.def.nutrition * t.stackCount; }
		public static int WillEatStackCountOf(Pawn eater, ThingDef food) { return Math.Max(1, (int)Math.Ceiling(eater.needs.food.NutritionWanted / food.nutrition)); }

		public static Thing BestFoodSourceFor(Pawn getter, Pawn eater, bool fullDishesOnly, out ThingDef foodDef)
		{
			// Takes the nearest reachable thing with nutrition that is not forbidden and can be
			// reserved, ignoring eater and fullDishesOnly. The game weighs meal quality and can
			// pick a dispenser instead.
			Thing t = GenClosest.ClosestThingReachable(getter.Position, ThingRequest.ForGroup(ThingRequestGroup.Everything), PathMode.ClosestTouch, TraverseParms.For(getter), 9999f,
				x => x.def.IsFood && !x.IsForbidden(getter.Faction) && getter.CanReserve(x));
			foodDef = t == null ? null : t.def;
			return t;
		}
	}

	public static class RCellFinder
	{
		public static IntVec3 SpotToEatStandingNear(Pawn p, Thing food)
		{
			return Reachability.Adjacent(p.Position, false).Where(c => Reachability.Passable(c, p)).DefaultIfEmpty(p.Position).First();
		}

		public static bool TryFindPrisonerReleaseCell(Pawn prisoner, Pawn warden, out IntVec3 result)
		{
			result = Reachability.ReachableCells(warden.Position, warden).Where(c => c.GetRoom() != null && c.GetRoom().TouchesMapEdge)
				.OrderBy(c => (c - warden.Position).LengthHorizontalSquared).DefaultIfEmpty(IntVec3.Invalid).First();
			return result.IsValid;
		}

		public static IntVec3 RandomChillNearColonySpot(IntVec3 root)
		{
			Pawn colonist = Find.ListerPawns.FreeColonists.RandomElement();
			if (colonist == null) return root;
			HashSet<IntVec3> reach = Reachability.ReachableCells(root, null);
			return reach.Where(c => (c - colonist.Position).LengthHorizontalSquared <= 64).DefaultIfEmpty(root).RandomElement();
		}
	}
}
