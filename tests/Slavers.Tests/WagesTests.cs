/*
 * Tests the wage system: the GetPay thought and its stages by ticks since lastPaidTick, the pay
 * and payday lines on the character tab, and the ATM. The ATM pays out of money lying in hoppers
 * next to it, and colonists refill those hoppers from storage. Atm builds a machine with one
 * hopper and optional silver. Tests then move the game clock past a due tick and let colonists
 * act, checking what is left in the hoppers.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;
using Xunit;

namespace Slavers.Tests
{
	public class WagesTests
	{
		/// <summary>
		/// Single requires exactly one GetPay thought on the pawn.
		/// </summary>
		static int Stage(Pawn p) { return p.needs.mood.thoughts.ThoughtsOfDef(ThoughtDef.Named("GetPay")).Single().CurStageIndex; }

		[Fact]
		public void ThoughtIntervalGivesTheWagesMoodAndTheTabShowsPay()
		{
			World.New();
			Pawn p = World.Colonist(5, 5);
			Assert.Equal(288000, p.GetComp<CompExpectsWages>().lastPaidTick);
			// The jump puts the pawn 289000 ticks past its last pay, which is stage 1 by the next
			// test's table.
			Find.TickManager.ticksGameInt = 288000 * 2 + 1000;
			World.Tick(250);
			Assert.Equal(1, Stage(p));
			var drawn = World.Draw(p, typeof(ITab_Pawn_Slavers_Character));
			// Pay is 3 times the sum of all skill levels; for example, skills totalling 40 show
			// "Wages: 120".
			Assert.Contains("Wages: " + 3 * p.skills.skills.Sum(s => s.level), drawn);
			Assert.Contains("Payday in 0 days", drawn);
		}

		[Fact]
		public void StagesFollowTheTicksSinceLastPay()
		{
			World.New();
			Pawn p = World.Colonist(5, 5);
			ThoughtWorker worker = ThoughtDef.Named("GetPay").Worker;
			int paid = p.GetComp<CompExpectsWages>().lastPaidTick;
			// Stage boundaries in ticks since pay: up to 288000 is stage 0, 288001 is stage 1,
			// 312001 is stage 2, and 384001 is stage 3.
			foreach (var step in new[] { new[] { 288000, 0 }, new[] { 288001, 1 }, new[] { 312001, 2 }, new[] { 384001, 3 } })
			{
				Find.TickManager.ticksGameInt = paid + step[0];
				Assert.Equal(step[1], worker.CurrentState(p).StageIndex);
			}
		}

		[Fact]
		public void NoWagesMoodForSlavesPrisonersStrangersOrTheDisabled()
		{
			World.New();
			ThoughtWorker worker = ThoughtDef.Named("GetPay").Worker;
			Pawn crippled = World.Colonist(6, 6);
			// Losing Manipulation counts as disabled.
			crippled.healthTracker.activities.lost.Add(PawnActivityDefOf.Manipulation);
			// A slave, a prisoner and a Colonist-kind pawn of another faction all get an inactive
			// thought.
			foreach (Pawn p in new[] { World.Slave(5, 5), World.Prisoner(5, 6), World.Pawn(PawnKindDefOf.Colonist, World.Outlanders, 6, 5), crippled })
				Assert.False(worker.CurrentState(p).Active);
			Pawn slave = World.Slave(7, 7);
			Assert.DoesNotContain(World.Draw(slave, typeof(ITab_Pawn_Slavers_Character)), s => s.StartsWith("Wages"));
		}

		[Fact]
		public void TimeToNextPaydayCountsDays()
		{
			World.New();
			CompExpectsWages wages = World.Colonist(5, 5).GetComp<CompExpectsWages>();
			wages.lastPaidTick = 0;
			// With lastPaidTick 0 the countdown reads 12 days at 0, 1 day at 263000, 0.5 days at
			// 276000, and 0 days at 287100. It also reads 0 days past due at 300000 instead of
			// going negative.
			foreach (var step in new[] { new object[] { 0, "12 days" }, new object[] { 263000, "1 day" }, new object[] { 276000, "0.5 days" }, new object[] { 287100, "0 days" }, new object[] { 300000, "0 days" } })
			{
				Find.TickManager.ticksGameInt = (int)step[0];
				Assert.Equal((string)step[1], wages.TimeToNextPayday());
			}
		}

		static Building_ATM Atm(int silver, int x = 10, int z = 10)
		{
			// The ATM sits at (x,z) with its hopper one cell east; silver 0 leaves that hopper
			// empty.
			var atm = (Building_ATM)World.Spawn("Building_ATM", x, z);
			World.Spawn("Money_Hopper", x + 1, z);
			if (silver > 0) World.Spawn("Silver", x + 1, z, silver);
			return atm;
		}

		[Fact]
		public void DuePawnWalksToTheAtmAndIsPaid()
		{
			World.New();
			Building_ATM atm = Atm(500);
			Pawn p = World.Colonist(3, 3);
			int pay = PayCalculator.CalculatePay(p);
			Find.TickManager.ticksGameInt = 288000 * 2 + 1;
			// Two ticks past the due tick the pawn has started GetPay.
			World.Tick(2);
			Assert.Equal("GetPay", p.CurJob.def.defName);
			World.TickUntil(() => p.CurJob == null);
			Assert.Equal(500 - pay, atm.TotalValueOfMoneyInHoppers());
			// The ATM loses exactly CalculatePay, and the new lastPaidTick falls 300 to 310 ticks
			// after the due tick.
			Assert.InRange(p.GetComp<CompExpectsWages>().lastPaidTick, 288000 * 2 + 300, 288000 * 2 + 310);
			Assert.Contains(ThingDef.Named("Building_ATM").building.soundDispense, SoundStarter.Played);
		}

		[Fact]
		public void DuePawnFillsTheEmptyHopperFromTheShelfAndIsPaid()
		{
			World.New();
			Building_ATM atm = Atm(0);
			World.Spawn("Shelf", 15, 15);
			World.Spawn("Silver", 15, 15, 200);
			Pawn p = World.Colonist(3, 3);
			Find.TickManager.ticksGameInt = 288000 * 2 + 1;
			// With the hopper empty, the pay giver first issues a HaulToCell so the hopper is
			// refilled from the shelf.
			JobPackage fill = DefDatabase<ThinkTreeDef>.GetNamed("Humanlike").thinkRoot.subNodes.OfType<JobGiver_GetPay>().Single().TryIssueJobPackage(p);
			Assert.Equal("HaulToCell", fill?.job.def.defName);
			World.TickUntil(() => p.GetComp<CompExpectsWages>().lastPaidTick > 288000 * 2);
			Assert.Equal(200 - PayCalculator.CalculatePay(p), atm.TotalValueOfMoneyInHoppers());
		}

		[Fact]
		public void DispenseUsesUpShortStacksAndRoundsUpWholeUnits()
		{
			World.New();
			Building_ATM atm = Atm(30);
			World.Spawn("Money_Hopper", 10, 11);
			World.Spawn("Silver", 10, 11, 40);
			// Paying 55 from hoppers of 30 and 40 uses up the 30 stack and leaves 15 of the 40.
			Assert.True(atm.DispenseMoney(55));
			Thing left = Find.ListerThings.ThingsOfDef(ThingDefOf.Silver).Single();
			Assert.Equal(15, left.stackCount);
			World.Spawn("Shelf", 9, 10);
			World.Spawn("Silver", 9, 10, 250);
			// 16 is more than the 15 left in the hoppers. The shelf's 250 does not count, and the
			// failed call leaves the last stack in place.
			Assert.False(atm.DispenseMoney(16));
			Assert.True(left.Spawned);
			Building_ATM goldAtm = (Building_ATM)World.Spawn("Building_ATM", 20, 20);
			World.Spawn("Money_Hopper", 21, 20);
			Thing gold = World.Spawn("Gold", 21, 20, 10);
			// Paying 25 in gold takes 3 units and leaves 7; 71 is more than those 7 units cover.
			Assert.True(goldAtm.DispenseMoney(25));
			Assert.Equal(7, gold.stackCount);
			Assert.False(goldAtm.DispenseMoney(71));
			goldAtm.GetComp<CompPowerTrader>().PowerOn = false;
			// An unpowered ATM refuses even a payment of 1.
			Assert.False(goldAtm.DispenseMoney(1));
		}

		[Fact]
		public void HopperWithLittleMoneyGetsFilledFromStorage()
		{
			World.New();
			World.Spawn("Shelf", 15, 15);
			Thing stored = World.Spawn("Silver", 15, 15, 200);
			Atm(20);
			Pawn p = World.Colonist(3, 3);
			World.Tick(1);
			Assert.Equal("HaulToCell", p.CurJob.def.defName);
			World.TickUntil(() => p.CurJob == null);
			// A hopper holding 20 counts as low, so the 200 silver from the shelf is hauled onto
			// its cell (11,0,10).
			Assert.Equal(new IntVec3(11, 0, 10), stored.Position);
		}

		[Fact]
		public void HoppersAreFilledFromTheShelfNeverFromEachOther()
		{
			World.New();
			Atm(12);
			World.Spawn("Money_Hopper", 10, 11);
			Thing other = World.Spawn("Silver", 10, 11, 20), own = Find.ThingGrid.ThingsAt(new IntVec3(11, 0, 10)).Single(t => t.def == ThingDefOf.Silver);
			World.Spawn("Shelf", 15, 15);
			Thing stored = World.Spawn("Silver", 15, 15, 200);
			World.Colonist(3, 3);
			World.Tick(600);
			// Both hopper stacks stay on their own cells, and the shelf silver merges into one of
			// them.
			Assert.Equal(new[] { own.Position, other.Position }, new[] { new IntVec3(11, 0, 10), new IntVec3(10, 0, 11) });
			Assert.Contains(stored.Position, new[] { own.Position, other.Position });
		}

		[Fact]
		public void FullHopperGetsNoHaul()
		{
			World.New();
			Atm(26);
			World.Spawn("Shelf", 15, 15);
			World.Spawn("Silver", 15, 15, 200);
			Pawn p = World.Colonist(3, 3);
			WorkGiver giver = DefDatabase<WorkGiverDef>.GetNamed("ATMFillHopper").Worker;
			// A hopper holding 26 counts as full, so no haul job is made and the fail reason is
			// AlreadyFilledLower.
			Assert.Null(giver.JobOnThing(p, Find.ListerThings.ThingsOfDef(ThingDef.Named("Money_Hopper")).Single()));
			Assert.Equal("AlreadyFilledLower".Translate(), JobFailReason.Reason);
		}
	}
}
