/*
 * Drives the prisoner features end to end: the enslave button, the collar alert, transfers to
 * named security cameras, warden feeding and chats, release and execution, and the camera's
 * placement and name tab. Buttons are clicked through World.Draw with the tab type and a label.
 * The tests then tick until the warden's job ends and check the pawn, its CompSlavers and its
 * CompMischeviousPawn. CellBlock gives most tests the same roofed cell with a door and a prisoner
 * bed. The warden is spawned after the prisoner is marked, and the first tick already shows the
 * matching job.
 */
using System.Linq;
using RimWorld;
using Slavers.Other;
using Verse;
using Xunit;

namespace Slavers.Tests
{
	public class PrisonerTests
	{
		// A roofed cell block (2,2)-(8,8) with a cell door, a prisoner bed and a prisoner in it.
		static Pawn CellBlock()
		{
			World.New();
			World.Room(2, 2, 8, 8, "Celldoor");
			((Building_Bed)World.Spawn("Bed", 3, 3)).ForPrisoners = true;
			return World.Prisoner(4, 4);
		}

		[Fact]
		public void EnslaveClickGetsTheWardenToCollarThePrisoner()
		{
			Pawn prisoner = CellBlock();
			Thing collar = World.Spawn("SlaveCollar", 15, 15);
			Pawn warden = World.Colonist(12, 12);
			// Enslave is not a vanilla PrisonerInteractionMode, so the custom PRISONER_ENSLAVE
			// value is stored in interactionMode and read back through an int cast.
			World.Draw(prisoner, typeof(Itab_pawn_prisoner_slavers), "Enslave");
			Assert.Equal(WorkGiver_SlaverWarden.PRISONER_ENSLAVE, (int)prisoner.guest.interactionMode);
			World.Tick(1);
			Assert.Equal("EnslavingPrisoner", warden.CurJob.def.defName);
			World.TickUntil(() => warden.CurJob == null);
			Assert.Equal(PawnKindDefOf.Slave, prisoner.kindDef);
			Assert.Equal(Faction.OfColony, prisoner.Faction);
			Assert.False(prisoner.IsPrisonerOfColony);
			// The collar spawned far away at (15,15) ends up worn, which shows the warden fetched
			// it.
			Assert.Contains(collar, prisoner.apparel.WornApparel);
			CompSlavers slavers = prisoner.GetComp<CompSlavers>();
			// CompSlavers remembers the faction and kind the prisoner had before, and release uses
			// them later.
			Assert.Equal(World.Outlanders, slavers.originalFaction);
			Assert.Equal("Villager", slavers.originalPawnKind.defName);
			CompMischeviousPawn mischief = prisoner.GetComp<CompMischeviousPawn>();
			Assert.NotEqual(0, mischief.originalEnslavementDate);
			Assert.Equal("Newly enslaved", mischief.disciplinedReason);
			// Enslaving starts a 12-day "Newly enslaved" discipline counted from the current tick.
			Assert.Equal("12 days", mischief.getDisciplinedDurationString(Find.TickManager.TicksGame));
		}

		[Fact]
		public void PrisonerOfTheColonysOwnFactionKeepsNoOriginalFaction()
		{
			Pawn prisoner = CellBlock();
			// The prisoner already belongs to the colony, so there is no other faction to remember
			// and originalFaction stays null.
			prisoner.SetFaction(Faction.OfColony);
			prisoner.SetJailerFaction(Faction.OfColony);
			World.Spawn("SlaveCollar", 15, 15);
			Pawn warden = World.Colonist(12, 12);
			// Setting the mode directly skips the tab, and the cast stores the custom value in the
			// enum field.
			prisoner.guest.interactionMode = (PrisonerInteractionMode)WorkGiver_SlaverWarden.PRISONER_ENSLAVE;
			World.Tick(1);
			World.TickUntil(() => warden.CurJob == null);
			Assert.Null(prisoner.GetComp<CompSlavers>().originalFaction);
			Assert.False(prisoner.IsPrisonerOfColony);
			Assert.Equal(PawnKindDefOf.Slave, prisoner.kindDef);
		}

		[Fact]
		public void CollarAlertNamesThePrisonerUntilAnUnforbiddenCollarExists()
		{
			Pawn prisoner = CellBlock();
			prisoner.guest.interactionMode = (PrisonerInteractionMode)WorkGiver_SlaverWarden.PRISONER_ENSLAVE;
			// Single requires exactly one Alert_SlaveCollars to be registered.
			Alert alert = Find.AlertsReadout.AllAlerts.OfType<Alert_SlaveCollars>().Single();
			Assert.Equal(prisoner, alert.Report.culprit);
			Thing collar = World.Spawn("SlaveCollar", 15, 15);
			collar.forbidden = true;
			// A forbidden collar does not count, so the alert stays active until the collar is
			// allowed.
			Assert.True(alert.Report.active);
			collar.forbidden = false;
			Assert.False(alert.Report.active);
		}

		[Fact]
		public void TransferMarksThePrisonerAndTheWardenCarriesItToTheCamera()
		{
			Pawn prisoner = CellBlock();
			var camera = (Building_PMarker)World.Spawn("PMarker", 12, 4);
			// typed: enters "Yard" as the camera's name. Only named cameras become transfer
			// destinations, as the next test shows.
			World.Draw(camera, typeof(ITab_PMarker_Name), typed: "Yard");
			World.Draw(prisoner, typeof(Itab_pawn_prisoner_slavers), "Transfer prisoner");
			// The float menu opened by the click is the topmost layer.
			var menu = (Layer_FloatMenu)Find.LayerStack.layers.Last();
			Assert.Equal(new[] { "Yard" }, menu.options.Select(o => o.label));
			menu.options[0].Chosen();
			CompSlavers comp = prisoner.GetComp<CompSlavers>();
			Assert.True(comp.needsHauledToBed);
			// After choosing, the tab offers Cancel Transfer and names the destination.
			var drawn = World.Draw(prisoner, typeof(Itab_pawn_prisoner_slavers));
			Assert.Contains("Cancel Transfer", drawn);
			Assert.Contains("Transferring to Yard", drawn);
			Pawn warden = World.Colonist(15, 15);
			World.Tick(1);
			Assert.Equal("HaulPrisoner", warden.CurJob.def.defName);
			World.TickUntil(() => warden.CurJob == null);
			// Once the haul ends, the prisoner stands on the camera's cell and both the mark and
			// haulTarget are cleared.
			Assert.Equal(camera.Position, prisoner.Position);
			Assert.False(comp.needsHauledToBed);
			Assert.Null(comp.haulTarget);
		}

		[Fact]
		public void TransferWithoutCamerasOffersOnlyAHintAndCancelClearsTheMark()
		{
			Pawn prisoner = CellBlock();
			World.Spawn("PMarker", 12, 4);
			World.Draw(prisoner, typeof(Itab_pawn_prisoner_slavers), "Transfer prisoner");
			var menu = (Layer_FloatMenu)Find.LayerStack.layers.Last();
			// The camera exists but has no name, so the menu holds only a hint.
			Assert.Equal(new[] { "Add and name a security camera first" }, menu.options.Select(o => o.label));
			CompSlavers comp = prisoner.GetComp<CompSlavers>();
			// The flag is set by hand so that Cancel can be checked without going through the
			// menu.
			comp.needsHauledToBed = true;
			World.Draw(prisoner, typeof(Itab_pawn_prisoner_slavers), "Cancel Transfer");
			Assert.False(comp.needsHauledToBed);
		}

		[Fact]
		public void TransferToASealedCameraLeavesThePrisonerOnTheMap()
		{
			Pawn prisoner = CellBlock();
			// The room has no door, so the named camera inside it is sealed off.
			World.Room(12, 2, 18, 8);
			World.Draw(World.Spawn("PMarker", 15, 5), typeof(ITab_PMarker_Name), typed: "Vault");
			World.Draw(prisoner, typeof(Itab_pawn_prisoner_slavers), "Transfer prisoner");
			((Layer_FloatMenu)Find.LayerStack.layers.Last()).options[0].Chosen();
			Pawn warden = World.Colonist(15, 15);
			World.Tick(1);
			Assert.Equal("HaulPrisoner", warden.CurJob.def.defName);
			World.Tick(1);
			// One tick after the haul job starts, the warden carries nothing and the prisoner is
			// still spawned on the map.
			Assert.Null(warden.carryHands.CarriedThing);
			Assert.True(prisoner.Spawned);
		}

		[Fact]
		public void WardenFeedsHungryPrisonersWhoEatThenOneWardenChats()
		{
			Pawn prisoner = CellBlock();
			Pawn cellmate = World.Prisoner(6, 6);
			prisoner.guest.interactionMode = PrisonerInteractionMode.AttemptRecruit;
			// Both prisoners are set to food level 10 so that ShouldTrySatisfy holds, with ten
			// meals waiting at (20,20).
			prisoner.needs.food.CurLevel = cellmate.needs.food.CurLevel = 10;
			World.Spawn("MealSimple", 20, 20, 10);
			Pawn warden = World.Colonist(15, 15), other = World.Colonist(16, 15);
			World.Tick(1);
			Assert.Equal("DeliverFood", warden.CurJob.def.defName);
			World.TickUntil(() => !prisoner.needs.food.ShouldTrySatisfy && !cellmate.needs.food.ShouldTrySatisfy, 100);
			Assert.True(prisoner.needs.food.CurLevel > 55);
			// The condition groups as (warden chatting) || (other chatting), so the wait ends when
			// either warden starts the chat.
			World.TickUntil(() => warden.CurJob != null && warden.CurJob.def.defName == "PrisonerFriendlyChat" || other.CurJob != null && other.CurJob.def.defName == "PrisonerFriendlyChat", 500);
			World.Tick(1);
			// A tick later exactly one of the two wardens is chatting, so both do not take the
			// same prisoner.
			Assert.Single(new[] { warden, other }, p => p.CurJob != null && p.CurJob.def.defName == "PrisonerFriendlyChat");
		}

		[Fact]
		public void WardenReleasesAndExecutesMarkedPrisoners()
		{
			Pawn prisoner = CellBlock();
			Pawn other = World.Prisoner(6, 6);
			Pawn warden = World.Colonist(12, 12);
			prisoner.guest.interactionMode = PrisonerInteractionMode.Release;
			World.TickUntil(() => !prisoner.IsPrisonerOfColony);
			// The released prisoner ends in a room touching the map edge, which means it was led
			// out of the cell.
			Assert.True(prisoner.GetRoom().TouchesMapEdge);
			World.TickUntil(() => warden.CurJob == null);
			other.guest.interactionMode = PrisonerInteractionMode.Execution;
			World.TickUntil(() => other.Dead);
			// Execution leaves exactly one human corpse.
			Assert.Single(Find.ListerThings.ThingsOfDef(ThingDef.Named("Human_Corpse")));
		}

		[Fact]
		public void CameraPlacementNeedsAWalledRoomWithoutColonistBeds()
		{
			World.New();
			// Three doorless rooms: one empty, one with a colonist bed at (11,3), and one with a
			// prisoner bed at (19,3). The cell (20,0,20) lies outside all of them.
			World.Room(2, 2, 8, 8);
			World.Room(10, 2, 16, 8);
			World.Room(18, 2, 24, 8);
			World.Spawn("Bed", 11, 3);
			((Building_Bed)World.Spawn("Bed", 19, 3)).ForPrisoners = true;
			ThingDef camera = ThingDef.Named("PMarker");
			Assert.True(GenConstruct.CanPlaceBlueprintAt(camera, new IntVec3(4, 0, 4), new IntRot()).Accepted);
			// A prisoner bed does not block the camera; only a colonist bed does.
			Assert.True(GenConstruct.CanPlaceBlueprintAt(camera, new IntVec3(20, 0, 4), new IntRot()).Accepted);
			Assert.Equal("Security Camera can't be placed in a room with colonist beds.", GenConstruct.CanPlaceBlueprintAt(camera, new IntVec3(12, 0, 4), new IntRot()).Reason);
			Assert.Equal("Security Camera must be placed in a walled room.", GenConstruct.CanPlaceBlueprintAt(camera, new IntVec3(20, 0, 20), new IntRot()).Reason);
		}

		[Fact]
		public void NameTabKeepsTwentyCharacters()
		{
			World.New();
			var camera = (Building_PMarker)World.Spawn("PMarker", 4, 4);
			// The typed name is 27 characters long. The tab shows the "Prison name:" label.
			Assert.Contains("Prison name:", World.Draw(camera, typeof(ITab_PMarker_Name), typed: "Maximum Security Block East"));
			World.Draw(camera, typeof(ITab_PMarker_Name));
			// After the next draw the stored name keeps only its first 20 characters.
			Assert.Equal("Maximum Security Blo", camera.markerName);
		}
	}
}
