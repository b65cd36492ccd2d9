/*
 * Exercises the mod's AI by asking the Humanlike think tree for jobs and by ticking the game:
 * slave mischief driven by CompMischeviousPawn, prisoners arming themselves and seeking fresh air,
 * and the single strike-back. Node<T> finds a think node by type, Think<T> asks it for a job
 * without starting the job, and Restless primes a slave and the shared Rand seed so that the two
 * mischief rolls land where a test needs them. Restless sets Rand.Seed last, so no other random
 * draw may come between it and the think call it prepares.
 */
using System;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace Slavers.Tests
{
	public class BehaviourTests
	{
		/// <summary>
		/// Looks only at the root's direct children and their own subNodes. First throws when no
		/// node of type T sits at either level.
		/// </summary>
		static ThinkNode Node<T>()
		{
			return DefDatabase<ThinkTreeDef>.GetNamed("Humanlike").thinkRoot.subNodes.SelectMany(n => new[] { n }.Concat(n.subNodes)).First(n => n is T);
		}

		static Job Think<T>(Pawn p)
		{
			// A missing package becomes null, so asserting null covers every way the node can
			// refuse. The job is returned but not started, so tests that need its effects pass it
			// to StartJob.
			JobPackage package = Node<T>().TryIssueJobPackage(p);
			return package == null ? null : package.job;
		}

		// A slave ready for mischief, and a seed whose second roll satisfies the test.
		static Pawn Restless(int chance, Func<int, bool> secondRoll)
		{
			Pawn slave = World.Slave(5, 5);
			CompMischeviousPawn comp = slave.GetComp<CompMischeviousPawn>();
			comp.chanceForMischeif = chance;
			// Places the last mischief event in the past. The third test resets this same value
			// before its discipline check, so that only discipline is left to block the job.
			comp.lastMischeifEventTimestamp = -12000;
			// Tries seeds 0 to 999 and keeps the first one whose first Range(1,100) roll is at
			// most chance and whose second roll passes secondRoll. For example, chance 50 with r
			// >= 60 needs a first roll of 50 or less and a second roll of 60 or more. First throws
			// if no seed qualifies.
			int seed = Enumerable.Range(0, 1000).First(s => { Rand.Seed = s; return Rand.Range(1, 100) <= chance && secondRoll(Rand.Range(1, 100)); });
			// The search left Rand advanced, so reseeding makes the job giver's next two rolls
			// repeat the chosen pair.
			Rand.Seed = seed;
			return slave;
		}

		[Fact]
		public void IdleSlaveMakesMischiefThroughItsThinkTree()
		{
			World.New();
			Pawn slave = Restless(50, r => r >= 60);
			// One tick lets the think tree pick the seeded litter job, and the slave enters the
			// slacking state at the same time.
			World.Tick(1);
			Assert.Equal("Mischeif_SpawnLitter", slave.CurJob.def.defName);
			Assert.Equal("slacking", slave.BrokenStateDef.defName);
			World.TickUntil(() => slave.CurJob == null);
			Assert.Single(Find.ThingGrid.ThingsAt(slave.Position), t => t.def.defName == "FilthGraffiti");
		}

		[Fact]
		public void OnlyColonySlavesThatAreNotPrisonersReachTheSlaveNode()
		{
			World.New();
			Pawn jailed = Restless(100, r => r >= 60);
			// The same chance-100 slave gets nothing while it is jailed and gets a job again once
			// the jailer faction is cleared.
			jailed.SetJailerFaction(Faction.OfColony);
			Assert.Null(Think<ThinkNode_ConditionalSlave>(jailed));
			jailed.SetJailerFaction(null);
			Assert.NotNull(Think<ThinkNode_ConditionalSlave>(jailed));
		}

		[Fact]
		public void NoMischiefWhileDisciplinedCoolingDownOrUnlucky()
		{
			World.New();
			Pawn slave = Restless(100, r => true);
			slave.GetComp<CompMischeviousPawn>().chanceForMischeif = 0;
			BrokenStateDef slacking = DefDatabase<BrokenStateDef>.GetNamed("slacking");
			slave.mindState.broken.StartBrokenState(slacking);
			// At chance 0 the giver refuses, and that refusal also ends the slacking state started
			// just before.
			Assert.Null(Think<JobGiver_Mischeif>(slave));
			Assert.Null(slave.BrokenStateDef);
			slave.GetComp<CompMischeviousPawn>().chanceForMischeif = 100;
			// Chance 100 still gives no job while the timestamp is left as it is. This is the
			// cooling-down case, since the timestamp is reset next.
			Assert.Null(Think<JobGiver_Mischeif>(slave));
			slave.GetComp<CompMischeviousPawn>().SetDisciplined(1000, "Beaten");
			slave.GetComp<CompMischeviousPawn>().lastMischeifEventTimestamp = -12000;
			slave.mindState.broken.StartBrokenState(slacking);
			// Discipline alone blocks the job, and it also clears the slacking state again.
			Assert.Null(Think<JobGiver_Mischeif>(slave));
			Assert.Null(slave.BrokenStateDef);
		}

		[Fact]
		public void SecondRollPicksRevoltTurretAttackOrWeapon()
		{
			World.New();
			// The second roll picks the action: below 5 revolt, 5 to 9 disable a turret, 10 to 29
			// melee a building, 30 to 59 take a weapon, and 60 or more litter.
			Pawn rebel = Restless(100, r => r < 5);
			// A revolt issues no job. The slave changes to World.Outlanders and one history event
			// records it.
			Assert.Null(Think<JobGiver_Mischeif>(rebel));
			Assert.Equal(World.Outlanders, rebel.Faction);
			Assert.Contains(rebel.Name + " has shaken off", Find.History.events.Single().text);

			var turret = (Building)World.Spawn("TurretGun", 9, 5);
			Pawn saboteur = Restless(60, r => r >= 5 && r < 10);
			Job job = Think<JobGiver_Mischeif>(saboteur);
			Assert.Equal("Mischeif_DisableTurret", job.def.defName);
			saboteur.jobs.StartJob(job);
			World.TickUntil(() => saboteur.CurJob == null);
			Assert.False(turret.GetComp<CompPowerTrader>().PowerOn);

			Thing table = World.Spawn("Table", 2, 8);
			Pawn vandal = Restless(60, r => r >= 10 && r < 30);
			job = Think<JobGiver_Mischeif>(vandal);
			Assert.Equal("AttackMelee", job.def.defName);
			// The table is passed over and the turret is the melee target.
			Assert.Equal(turret, job.targetA.Thing);

			Pawn armed = Restless(60, r => r >= 30 && r < 60);
			armed.jobs.StartJob(Think<JobGiver_Mischeif>(armed));
			World.TickUntil(() => armed.CurJob == null);
			Assert.NotNull(armed.equipment.Primary);
			// Once armed, the slave gets no further job from the giver.
			Assert.Null(Think<JobGiver_Mischeif>(armed));
		}

		[Fact]
		public void UnarmedPrisonerPicksUpAGunInItsRoom()
		{
			World.New();
			World.Room(2, 2, 8, 8, "Celldoor");
			Thing gun = World.Spawn("Gun_Pistol", 6, 6), other = World.Spawn("Gun_Pistol", 6, 3);
			World.Spawn("MeleeWeapon_Shiv", 3, 3);
			Pawn prisoner = World.Prisoner(4, 4), cellmate = World.Prisoner(4, 5);
			World.Tick(1);
			Assert.Equal("Equip", prisoner.CurJob.def.defName);
			World.TickUntil(() => prisoner.CurJob == null && cellmate.CurJob == null);
			// Sorting by thingIDNumber puts the pistols in spawn order, so the check holds
			// whichever prisoner took which pistol. The shiv is taken by neither.
			Assert.Equal(new[] { gun, other }, new Thing[] { prisoner.equipment.Primary, cellmate.equipment.Primary }.OrderBy(g => g.thingIDNumber));
		}

		[Fact]
		public void PrisonerWithCabinFeverWalksToTheOutdoorCamera()
		{
			World.New();
			World.Room(2, 2, 8, 8, "Celldoor");
			World.Room(2, 8, 8, 14, roofed: false);
			World.Spawn("PMarker", 4, 12);
			Pawn prisoner = World.Prisoner(4, 4);
			// The clock jumps to 60000 before the 400-tick wait for the cabin fever job.
			Find.TickManager.ticksGameInt = 60000;
			World.TickUntil(() => prisoner.CurJob != null, 400);
			Assert.True(World.HasThought(prisoner, "CabinFever"));
			Assert.Equal("Prisoner_SeekFreshAir", prisoner.CurJob.def.defName);
			// Two ticks in, the prisoner already stands in the unroofed room.
			World.Tick(2);
			Assert.True(prisoner.GetRoom().PsychologicallyOutdoors);
			World.TickUntil(() => prisoner.CurJob == null, 700);
			// The outing lasted at least 3 * 181 = 543 ticks past 60000.
			Assert.True(Find.TickManager.TicksGame >= 60000 + 3 * 181);
		}

		[Fact]
		public void StruckPawnStrikesBackOnce()
		{
			World.New();
			Pawn colonist = World.Colonist(5, 5);
			Pawn stranger = World.Pawn(DefDatabase<PawnKindDef>.GetNamed("Villager"), World.Outlanders, 6, 5);
			stranger.natives.TryMeleeAttack(colonist);
			Assert.Equal(stranger, colonist.mindState.closeThreat);
			World.Tick(1);
			Job job = colonist.CurJob;
			Assert.Equal("AttackMelee", job.def.defName);
			Assert.Equal(1, job.maxNumMeleeAttacks);
			Assert.Equal(200, job.MaxDuration);
			Assert.Equal(stranger, job.targetA.Thing);
			World.TickUntil(() => colonist.CurJob == null);
			int hitPoints = stranger.HitPoints;
			Assert.True(hitPoints < 100);
			stranger.natives.TryMeleeAttack(colonist);
			// A second strike on a colonist at 20 hit points draws no reply within 300 ticks, and
			// the stranger's hit points stay unchanged.
			colonist.HitPoints = 20;
			World.Tick(300);
			Assert.Null(colonist.CurJob);
			Assert.Equal(hitPoints, stranger.HitPoints);
		}

		[Fact]
		public void NoStrikeBackAtColonistsByASlaveOrWhenFarStaleOrPeaceful()
		{
			World.New();
			Pawn colonist = World.Colonist(5, 5);
			Pawn slave = World.Slave(6, 5);
			colonist.natives.TryMeleeAttack(slave);
			// A slave struck by a colonist neither answers nor records the colonist as a close
			// threat.
			Assert.Null(Think<JobGiver_SelfDefenseSlavers>(slave));
			Assert.Null(slave.mindState.closeThreat);

			Pawn stranger = World.Pawn(DefDatabase<PawnKindDef>.GetNamed("Villager"), World.Outlanders, 5, 6);
			stranger.natives.TryMeleeAttack(colonist);
			// A colonist that cannot do violence gives no job but keeps closeThreat set.
			colonist.story.disabledWorkTags = WorkTags.Violent;
			Assert.Null(Think<JobGiver_SelfDefenseSlavers>(colonist));
			Assert.Equal(stranger, colonist.mindState.closeThreat);
			colonist.story.disabledWorkTags = WorkTags.None;
			// At (5,0,9) the stranger is four cells away, which is too far, and closeThreat is
			// cleared.
			stranger.Position = new IntVec3(5, 0, 9);
			Assert.Null(Think<JobGiver_SelfDefenseSlavers>(colonist));
			Assert.Null(colonist.mindState.closeThreat);

			stranger.Position = new IntVec3(5, 0, 6);
			stranger.natives.TryMeleeAttack(colonist);
			// A strike 401 ticks old counts as stale and is cleared the same way.
			Find.TickManager.ticksGameInt += 401;
			Assert.Null(Think<JobGiver_SelfDefenseSlavers>(colonist));
			Assert.Null(colonist.mindState.closeThreat);
		}
	}
}
