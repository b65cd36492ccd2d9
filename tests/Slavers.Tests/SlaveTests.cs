/*
 * Covers the slave tab and the CompMischeviousPawn state it edits: discipline and mischief
 * bonuses, the beating, execution and release orders that colonist guards carry out, the periodic
 * ticker that moves the mischief chance, and discipline caused by seeing turrets and gibbet cages.
 * Tests set interactionMode on the comp directly, or click it on the tab, then tick until the
 * guard's job ends and read the comp and the pawns.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace Slavers.Tests
{
	public class SlaveTests
	{
		static CompMischeviousPawn Mischief(Pawn p) { return p.GetComp<CompMischeviousPawn>(); }

		[Fact]
		public void SlaveTabShowsDisciplineAndBonusesAndSetsTheInteraction()
		{
			World.New();
			Pawn slave = World.Slave(5, 5);
			// Dropping the first worn apparel and adding a pistol makes the tab list the "No slave
			// collar" and "Armed (gun)" bonuses, which a fresh slave lacks.
			slave.apparel.TryDrop(slave.apparel.WornApparel[0], out _, new IntVec3(9, 0, 9));
			slave.equipment.AddEquipment((Equipment)ThingMaker.MakeThing(ThingDef.Named("Gun_Pistol")));
			ITab tab = slave.def.inspectorTabsResolved.OfType<ITab_pawn_Slave>().Single();
			Find.Selector.Select(slave);
			Assert.True(tab.IsVisible);
			var drawn = World.Draw(slave, typeof(ITab_pawn_Slave), "Beating");
			Assert.Equal(SLAVE_INTERACTIONS.BEATING, Mischief(slave).interactionMode);
			// "(x)" marks the current interaction and "( )" an unselected one. Each failing string
			// is reported with the full drawn output.
			foreach (string s in new[] { "Undisciplined", "Mischief chance: 0%", "Details", "Enslaved", "3%", "Armed (gun)", "25%", "No slave collar", "Outdoors", "10%", "No interaction (x)", "Release ( )" })
				Assert.True(drawn.Contains(s), s + " not in " + string.Join("|", drawn));
			// Two DISCIPLINE_DAY units are shown as "Disciplined (2 days)" together with the
			// reason.
			Mischief(slave).SetDisciplined(CompMischeviousPawn.DISCIPLINE_DAY * 2, "Beaten");
			drawn = World.Draw(slave, typeof(ITab_pawn_Slave));
			Assert.Contains("Disciplined (2 days)", drawn);
			Assert.Contains("Beaten", drawn);
			Assert.Contains("Beating (x)", drawn);
			drawn = World.Draw(World.Slave(8, 8), typeof(ITab_pawn_Slave));
			Assert.DoesNotContain("Armed (gun)", drawn);
			Assert.DoesNotContain("No slave collar", drawn);
			// The tab is visible for a selected slave only; selecting a prisoner or a colonist
			// hides it.
			Find.Selector.Select(World.Prisoner(6, 6));
			Assert.False(tab.IsVisible);
			Find.Selector.Select(World.Colonist(7, 7));
			Assert.False(tab.IsVisible);
		}

		[Fact]
		public void GuardBeatsAMarkedSlaveFiveTimesAndDisciplinesIt()
		{
			World.New();
			Pawn slave = World.Slave(5, 5);
			Mischief(slave).interactionMode = SLAVE_INTERACTIONS.BEATING;
			Pawn guard = World.Colonist(10, 10);
			World.Tick(1);
			Assert.Equal("BeatPrisoner", guard.CurJob.def.defName);
			Assert.Null(slave.CurJob);
			World.TickUntil(() => guard.CurJob == null);
			// Five blows of 5 to 10 damage each, starting from 100 hit points, leave between 50
			// and 75.
			Assert.InRange(slave.HitPoints, 100 - 5 * 10, 100 - 5 * 5);
			Assert.Equal("Beaten", Mischief(slave).disciplinedReason);
			Assert.Equal("1 day", Mischief(slave).getDisciplinedDurationString(Find.TickManager.TicksGame));
			// In 200 more ticks no second beating job follows.
			World.Tick(200);
			Assert.Null(guard.CurJob);
		}

		[Fact]
		public void ExecutionKillsTheSlaveAndDisciplinesTheOthers()
		{
			World.New();
			World.Room(2, 2, 10, 10, "Door");
			// The witness shares the walled room with the execution, and the slave at (20,20) is
			// outside it.
			Pawn slave = World.Slave(5, 5), witness = World.Slave(7, 7), outside = World.Slave(20, 20);
			Mischief(slave).interactionMode = SLAVE_INTERACTIONS.EXECUTION;
			Pawn guard = World.Colonist(6, 15);
			World.TickUntil(() => slave.Dead);
			// One more tick lets the execution's discipline reach the other slaves: 4 days for a
			// witness and 2 days for the one outside.
			World.Tick(1);
			Assert.Equal("Witnessed execution", Mischief(witness).disciplinedReason);
			Assert.Equal("4 days", Mischief(witness).getDisciplinedDurationString(Find.TickManager.TicksGame));
			Assert.Equal("Heard about execution", Mischief(outside).disciplinedReason);
			Assert.Equal("2 days", Mischief(outside).getDisciplinedDurationString(Find.TickManager.TicksGame));
		}

		[Fact]
		public void ReleasedSlaveDropsTheCollarAndGoesBackToItsFaction()
		{
			World.New();
			World.Room(2, 2, 10, 10, "Door");
			Pawn slave = World.Slave(5, 5);
			Mischief(slave).interactionMode = SLAVE_INTERACTIONS.FREEDOM;
			Pawn guard = World.Colonist(6, 15);
			World.Tick(1);
			Assert.Equal("ReleaseSlave", guard.CurJob.def.defName);
			World.TickUntil(() => guard.CurJob == null);
			Assert.True(slave.GetRoom().TouchesMapEdge);
			// The collar is taken off and left on the map, and faction and kind come back from
			// CompSlavers before the slave flees.
			Assert.Empty(slave.apparel.WornApparel);
			Assert.Single(Find.ListerThings.ThingsOfDef(ThingDef.Named("SlaveCollar")));
			Assert.Equal(World.Outlanders, slave.Faction);
			Assert.Equal("Villager", slave.kindDef.defName);
			Assert.Equal(BrokenStateDefOf.PanicFlee, slave.BrokenStateDef);
		}

		[Fact]
		public void SlavesDoNoGuardWork()
		{
			World.New();
			Pawn marked = World.Slave(5, 5);
			Mischief(marked).interactionMode = SLAVE_INTERACTIONS.BEATING;
			Pawn other = World.Slave(8, 8);
			// Guard work given to another slave yields null even though the target is marked for
			// beating.
			Assert.Null(DefDatabase<WorkGiverDef>.GetNamed("Guard").Worker.JobOnThing(other, marked));
		}

		[Fact]
		public void DisciplineTickerLowersOrRaisesTheMischiefChance()
		{
			World.New();
			Pawn calm = World.Slave(5, 5), restless = World.Slave(25, 25);
			Mischief(calm).chanceForMischeif = 3;
			Mischief(calm).SetDisciplined(CompMischeviousPawn.DISCIPLINE_DAY, "Beaten");
			Mischief(restless).chanceForMischeif = 99;
			restless.apparel.TryDrop(restless.apparel.WornApparel[0], out _, new IntVec3(9, 0, 9));
			// Nothing changes during the first 11999 ticks; the ticker runs on tick 12000.
			World.Tick(11999);
			Assert.Equal(99, Mischief(restless).chanceForMischeif);
			World.Tick(1);
			Assert.Equal(0, Mischief(calm).chanceForMischeif);
			// The disciplined slave drops from 3 to 0. The uncollared one rises from 99 to 135,
			// which shows the chance is not capped at 100.
			Assert.Equal(100 + 25 + 10, Mischief(restless).chanceForMischeif);
		}

		[Fact]
		public void SlavesThatSeeAPoweredTurretOrAFullGibbetCageAreDisciplined()
		{
			World.New();
			Pawn watched = World.Slave(5, 5), unwatched = World.Slave(5, 20), caged = World.Slave(20, 5);
			World.Spawn("TurretGun", 8, 5);
			((Building)World.Spawn("TurretGun", 8, 20)).GetComp<CompPowerTrader>().PowerOn = false;
			World.Spawn("GibbetCage", 23, 5);
			// A corpse on the cage's cell makes the cage count as full.
			World.Spawn("Human_Corpse", 23, 5);
			World.Tick(1000);
			Assert.True(World.HasThought(watched, "ObservedTurretThought"));
			Assert.Equal("Observed turret", Mischief(watched).disciplinedReason);
			Assert.False(World.HasThought(unwatched, "ObservedTurretThought"));
			Assert.True(World.HasThought(caged, "ObservedGibbetCageFull"));
			Assert.Equal("Observed gibbet cage", Mischief(caged).disciplinedReason);
			Pawn saboteur = World.Slave(6, 6);
			saboteur.GetComp<CompSlavers>().observerSkipTicks = 3;
			// The saboteur's current job targets the watched turret at (8,0,5).
			saboteur.jobs.StartJob(new Verse.AI.Job(DefDatabase<JobDef>.GetNamed("Mischeif_DisableTurret"), Find.Map.EdificeAt(new IntVec3(8, 0, 5))));
			ThoughtDef.Named("Observer").Worker.CurrentState(saboteur);
			Assert.False(World.HasThought(saboteur, "ObservedTurretThought"));
			// One direct call of the Observer worker gives no turret thought and takes
			// observerSkipTicks from 3 to 0.
			Assert.Equal(0, saboteur.GetComp<CompSlavers>().observerSkipTicks);
		}
	}
}
