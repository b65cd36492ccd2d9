/*
 * Exercises incidents, trading rules, door access and saving through the World helpers, each test
 * starting from a fresh World.New() with its default 30×30 map. Tests build pawns and rooms, act
 * once through an incident worker, a trader def, a reach query or a save and load, then read the
 * results back from the map and history. Pawns made by World.Slave carry an Outlander origin in
 * CompSlavers, which the riot and save tests both rely on.
 */
using System.IO;
using System.Linq;
using RimWorld;
using RimWorld.SquadAI;
using Slavers.Other;
using Verse;
using Xunit;

namespace Slavers.Tests
{
	public class WorldEventTests
	{
		[Fact]
		public void NomadsWalkInAndVisitNearTheColony()
		{
			World.New();
			World.Colonist(15, 15);
			IncidentWorker worker = IncidentDef.Named("Nomads").Worker;
			Assert.True(worker.StorytellerCanUseNow());
			Assert.True(worker.TryExecute(new IncidentParms()));
			Faction nomads = Find.FactionManager.FirstFactionOfDef(FactionDef.Named("Nomad"));
			Pawn[] arrived = Find.ListerPawns.AllPawns.Where(p => p.Faction == nomads).ToArray();
			Assert.Equal(2, arrived.Length);
			IntVec3 at = arrived[0].Position;
			// Cells on the default map run from 0 to 29, so x % 29 == 0 holds only at x = 0 or 29;
			// likewise for z, so the first nomad must stand on a map edge.
			Assert.True(at.x % 29 == 0 || at.z % 29 == 0, "arrived at " + at);
			Assert.Equal(arrived[0], Find.History.events.Single().target);
			Brain brain = Find.BrainManager.allBrains.Single();
			Assert.Equal(arrived, brain.ownedPawns);
			// A squared horizontal distance of at most 64 puts the group's chill spot within 8
			// cells of the colonist at (15, 15).
			Assert.InRange((brain.graph.chillSpot - new IntVec3(15, 0, 15)).LengthHorizontalSquared, 0, 64);
		}

		[Fact]
		public void NoNomadsWithMoreThanFiveSlaves()
		{
			World.New();
			// Six slaves are one past the five the test name allows; the incident must fail
			// without recording a history event.
			for (int i = 0; i < 6; i++) World.Slave(5 + i, 5);
			Assert.False(IncidentDef.Named("Nomads").Worker.TryExecute(new IncidentParms()));
			Assert.Empty(Find.History.events);
		}

		[Fact]
		public void RiotFreesSlavesWhenTheyBadlyOutnumberTheColonists()
		{
			World.New();
			IncidentWorker riot = IncidentDef.Named("PrisonRiot").Worker;
			Pawn[] slaves = Enumerable.Range(0, 13).Select(i => World.Slave(2 + i, 5)).ToArray();
			for (int i = 0; i < 5; i++) World.Colonist(2 + i, 10);
			// With 13 slaves against 5 colonists the riot is refused; destroying one colonist
			// leaves 4 and the same check passes.
			Assert.False(riot.StorytellerCanUseNow());
			Find.ListerPawns.FreeColonists.Last().Destroy();
			Assert.True(riot.StorytellerCanUseNow());
			Assert.True(riot.TryExecute(new IncidentParms()));
			// Freed slaves are found by their kindDef no longer being Slave, and each must return
			// to the Outlander faction World.Slave stored as its origin.
			Pawn[] freed = slaves.Where(p => p.kindDef != PawnKindDefOf.Slave).ToArray();
			Assert.InRange(freed.Length, 3, 4);
			Assert.All(freed, p => Assert.Contains(p.Name, Find.History.events.Single().text));
			Assert.All(freed, p => Assert.Equal(World.Outlanders, p.Faction));
		}

		[Fact]
		public void SlaverTraderDealsInHumansOnly()
		{
			World.New();
			TraderKindDef trader = DefDatabase<TraderKindDef>.GetNamed("Caravan_Slaver");
			Assert.IsType<StockGenerator_SlaverSlaves>(trader.stockGenerators.Single());
			Assert.True(trader.WillTrade(ThingDef.Named("Human")));
			Assert.False(trader.WillTrade(ThingDef.Named("Silver")));
			Assert.False(trader.WillTrade(ThingDef.Named("Human_Corpse")));
		}

		/// <summary>
		/// Room(2, 2, 8, 8) puts its door at x = (2 + 8) / 2 = 5 on the top wall z = 8, so reaching
		/// the inner cell (5, 5) means passing that door.
		/// </summary>
		static bool Enters(Pawn p) { return p.CanReach(new IntVec3(5, 0, 5), Verse.AI.PathMode.OnCell, Danger.Deadly); }

		[Fact]
		public void CellDoorOpensForKeysItsFactionAndPrisonersUnlessLocked()
		{
			World.New();
			World.Room(2, 2, 8, 8, "Celldoor");
			var door = (Building_Door)Find.Map.EdificeAt(new IntVec3(5, 0, 8));
			Pawn colonist = World.Colonist(5, 12), prisoner = World.Prisoner(6, 12), stranger = World.Pawn(PawnKindDefOf.Colonist, World.Outlanders, 7, 12);
			Pawn keyHolder = World.Pawn(PawnKindDefOf.Colonist, World.Outlanders, 8, 12);
			keyHolder.inventory.container.TryAdd(ThingMaker.MakeThing(ThingDefOf.DoorKey));
			Assert.True(Enters(colonist) && Enters(prisoner) && Enters(keyHolder));
			Assert.False(Enters(stranger));
			// One tick runs between locking and the reach checks; afterwards none of the three
			// pawns that could enter before may reach the cell.
			door.lockedInt = true;
			World.Tick(1);
			Assert.False(Enters(colonist) || Enters(prisoner) || Enters(keyHolder));
		}

		[Fact]
		public void ColonistOnlyDoorShutsOutSlavesAndStrangers()
		{
			World.New();
			World.Room(2, 2, 8, 8, "ColonistOnlyDoor");
			var door = (Building_Door)Find.Map.EdificeAt(new IntVec3(5, 0, 8));
			Pawn colonist = World.Colonist(5, 12), slave = World.Slave(6, 12), prisoner = World.Prisoner(7, 12);
			Assert.True(Enters(colonist));
			Assert.False(Enters(slave) || Enters(prisoner));
			door.lockedInt = true;
			World.Tick(1);
			Assert.False(Enters(colonist));
		}

		[Fact]
		public void SavingAndLoadingKeepsTheModsState()
		{
			World.New();
			var camera = (Building_PMarker)World.Spawn("PMarker", 4, 4);
			camera.markerName = "Block B";
			Pawn slave = World.Slave(5, 5), prisoner = World.Prisoner(6, 6);
			prisoner.GetComp<CompSlavers>().needsHauledToBed = true;
			prisoner.GetComp<CompSlavers>().haulTarget = camera;
			// A raw numeric interaction mode is stored and must come back as the same integer
			// after loading.
			prisoner.guest.interactionMode = (PrisonerInteractionMode)8;
			CompMischeviousPawn mischief = slave.GetComp<CompMischeviousPawn>();
			mischief.chanceForMischeif = 42;
			mischief.SetDisciplined(5000, "Beaten");
			mischief.interactionMode = SLAVE_INTERACTIONS.FREEDOM;
			Pawn colonist = World.Colonist(7, 7);
			colonist.GetComp<CompExpectsWages>().lastPaidTick = 123456;
			colonist.equipment.AddEquipment((Equipment)ThingMaker.MakeThing(ThingDef.Named("Gun_Pistol")));
			colonist.inventory.container.TryAdd(ThingMaker.MakeThing(ThingDef.Named("DoorKey")));
			// The wages line is captured before saving so the tab drawn after loading can be
			// checked for the same text.
			string wages = World.Draw(colonist, typeof(ITab_Pawn_Slavers_Character)).First(s => s.StartsWith("Wages"));
			World.Tick(1);
			Find.Map.components.OfType<MapComponent_LaborThoughtsMessage>().Single().didWagesAlert = true;
			string path = Path.GetTempFileName();
			// Loading replaces the world, so references taken above point at the old objects;
			// loaded pawns are matched by Name or kind below.
			Scribe.SaveGame(path);
			Scribe.LoadGame(path);
			File.Delete(path);
			Pawn[] pawns = Find.ListerPawns.AllPawns.ToArray();
			var loadedCamera = Find.ListerThings.AllThings.OfType<Building_PMarker>().Single();
			Assert.Equal("Block B", loadedCamera.markerName);
			CompSlavers slavers = pawns.Single(p => p.Name == prisoner.Name).GetComp<CompSlavers>();
			Assert.True(slavers.needsHauledToBed);
			// Assert.Same proves the saved cross-reference resolves to the newly loaded marker,
			// not merely an equal copy.
			Assert.Same(loadedCamera, slavers.haulTarget);
			CompSlavers origin = pawns.Single(p => p.Name == slave.Name).GetComp<CompSlavers>();
			Assert.Equal("Outlander", origin.originalFaction.def.defName);
			Assert.Equal("Villager", origin.originalPawnKind.defName);
			CompMischeviousPawn loaded = pawns.Single(p => p.Name == slave.Name).GetComp<CompMischeviousPawn>();
			Assert.Equal(new object[] { 42, 5000, "Beaten", SLAVE_INTERACTIONS.FREEDOM }, new object[] { loaded.chanceForMischeif, loaded.undisciplinedAfterTick, loaded.disciplinedReason, loaded.interactionMode });
			Pawn loadedColonist = pawns.Single(p => p.kindDef == PawnKindDefOf.Colonist);
			Assert.Equal(123456, loadedColonist.GetComp<CompExpectsWages>().lastPaidTick);
			Assert.Contains(wages, World.Draw(loadedColonist, typeof(ITab_Pawn_Slavers_Character)));
			Assert.Equal("Gun_Pistol", loadedColonist.equipment.Primary.def.defName);
			Assert.True(loadedColonist.inventory.container.Contains(ThingDef.Named("DoorKey")));
			Assert.Equal("SlaveCollar", pawns.Single(p => p.Name == slave.Name).apparel.WornApparel.Single().def.defName);
			Pawn loadedPrisoner = pawns.Single(p => p.Name == prisoner.Name);
			Assert.Equal(8, (int)loadedPrisoner.guest.interactionMode);
			var letters = Find.Map.components.OfType<MapComponent_LaborThoughtsMessage>().Single();
			Assert.Equal(12000, letters.delay);
			Assert.True(letters.didWagesAlert);
			// The loaded prisoner, still flagged for hauling to the marker, must reach the
			// marker's cell within 10 ticks and remain the colony's prisoner.
			World.TickUntil(() => loadedPrisoner.Position == loadedCamera.Position, 10);
			Assert.True(loadedPrisoner.IsPrisonerOfColony);
		}
	}
}
