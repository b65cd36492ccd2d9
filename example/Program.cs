// The host's part: loads the mod into the stand-in game, lays out a small colony, ticks it for some
// days and prints what the mod did. The mod is reached only through its data, the tick and its tabs.
using System;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

static class Program
{
	/// <summary>
	/// Generates a pawn of the given kind and faction and places it at (x, 0, z); the cast treats
	/// the spawned thing as that pawn.
	/// </summary>
	static Pawn Spawn(PawnKindDef kind, Faction faction, int x, int z)
	{
		return (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(kind, faction), new IntVec3(x, 0, z));
	}

	/// <summary>
	/// Selects the thing, stores click and typed in GUI, then draws the first resolved tab on its
	/// def whose class name equals tabClass. First throws when there is no such tab. Both GUI
	/// fields are set on every call, so a null argument clears whatever an earlier call left there.
	/// </summary>
	static void Draw(Thing selected, string tabClass, string click = null, string typed = null)
	{
		Find.Selector.Select(selected);
		GUI.Click = click;
		GUI.Typed = typed;
		selected.def.inspectorTabsResolved.First(t => t.GetType().Name == tabClass).DoTabGUI();
	}

	static void Main()
	{
		Log.Print = false;
		Rand.Seed = 42;
		// Reads defs and English keyed strings from under the program's own folder and adds the
		// Slavers assembly, so its type names can be used in the XML. This has to come before any
		// Named lookup.
		PlayDataLoader.LoadAllPlayData(AppContext.BaseDirectory, "Slavers");
		Game.StartNew(30, 30);
		Find.TickManager.DoSingleTick();
		Console.WriteLine("GameStartDialog".Translate());
		Console.WriteLine();

		// A roofed prison, walls from (2,2) to (8,8), with a cell door, a prisoner bed and a camera.
		ThingDef wall = ThingDef.Named("Wall");
		// Of the 7 by 7 cells, the 24 border cells become 23 walls plus the door at (5, 8), and
		// the 25 inner cells from 3 to 7 are roofed.
		for (int x = 2; x <= 8; x++)
			for (int z = 2; z <= 8; z++)
			{
				var c = new IntVec3(x, 0, z);
				if (x == 2 || z == 2 || x == 8 || z == 8) GenSpawn.Spawn(c == new IntVec3(5, 0, 8) ? ThingDef.Named("Celldoor") : wall, c);
				else Find.Map.roofed.Add(c);
			}
		((Building_Bed)GenSpawn.Spawn(ThingDef.Named("Bed"), new IntVec3(3, 0, 3))).ForPrisoners = true;
		Thing camera = GenSpawn.Spawn(ThingDef.Named("PMarker"), new IntVec3(7, 0, 7));
		Draw(camera, "ITab_PMarker_Name", typed: "Cell Block A");

		Faction colony = Faction.OfColony, outlanders = Find.FactionManager.FirstFactionOfDef(FactionDef.Named("Outlander"));
		var colonists = new[] { Spawn(PawnKindDefOf.Colonist, colony, 15, 15), Spawn(PawnKindDefOf.Colonist, colony, 16, 15), Spawn(PawnKindDefOf.Colonist, colony, 17, 15) };
		Pawn captive = Spawn(DefDatabase<PawnKindDef>.GetNamed("Villager"), outlanders, 4, 5), prisoner = Spawn(DefDatabase<PawnKindDef>.GetNamed("Villager"), outlanders, 6, 5);
		foreach (Pawn p in new[] { captive, prisoner }) p.guest.SetGuestStatus(colony, true);
		GenSpawn.Spawn(ThingDef.Named("SlaveCollar"), new IntVec3(12, 0, 12));
		// Presses Enslave on one prisoner's tab and Transfer prisoner on the other, then picks the
		// first option of the menu on top of the layer stack.
		Draw(captive, "Itab_pawn_prisoner_slavers", "Enslave");
		Draw(prisoner, "Itab_pawn_prisoner_slavers", "Transfer prisoner");
		((Layer_FloatMenu)Find.LayerStack.layers.Last()).options.First().Chosen();

		// A powered ATM with a money hopper beside it, and a shelf of silver to fill the hopper from.
		GenSpawn.Spawn(ThingDef.Named("Building_ATM"), new IntVec3(20, 0, 20));
		GenSpawn.Spawn(ThingDef.Named("Money_Hopper"), new IntVec3(21, 0, 20));
		GenSpawn.Spawn(ThingDef.Named("Shelf"), new IntVec3(24, 0, 24));
		GenSpawn.Spawn(ThingDefOf.Silver, new IntVec3(24, 0, 24), 400);

		// Counts of letters and history events already printed, so each day shows only those added
		// since the day before.
		int letters = 0, events = 0;
		for (int day = 1; day <= 26; day++)
		{
			// Each printed day is 24000 ticks, making 26 days in all.
			Find.TickManager.DoTicks(24000);
			Console.WriteLine("Day " + day + " (tick " + Find.TickManager.TicksGame + ")");
			foreach (Letter l in Find.LetterStack.letters.Skip(letters)) Console.WriteLine("  Letter: " + l.text.Split('\n')[0]);
			foreach (GameEvent e in Find.History.events.Skip(events)) Console.WriteLine("  History: " + e.text.Split('\n')[0]);
			letters = Find.LetterStack.letters.Count;
			events = Find.History.events.Count;
			foreach (Pawn p in Find.ListerPawns.AllPawns)
			{
				Console.WriteLine("  " + p.Name + ": " + p.kindDef + (p.IsPrisonerOfColony ? ", prisoner" : "") + " at " + p.Position + ", job " + (p.CurJob == null ? "none" : p.CurJob.ToString())
					+ ", thoughts " + string.Join(" ", p.needs.mood.thoughts.DistinctThoughtDefs));
				// On days 1, 6, 11, 16, 21 and 26 each colonist's tab is drawn.
				if (p.IsColonist && day % 5 == 1)
				{
					GUI.Drawn.Clear();
					Draw(p, p.kindDef == PawnKindDefOf.Slave ? "ITab_pawn_Slave" : "ITab_Pawn_Slavers_Character");
					// Matching iscipline catches both Discipline and discipline.
					Console.WriteLine("    " + string.Join(", ", GUI.Drawn.Where(s => s.StartsWith("Wages") || s.StartsWith("Payday") || s.Contains("iscipline") || s.StartsWith("Mischief"))));
				}
			}
			Console.WriteLine("  Silver: " + string.Join(", ", Find.ListerThings.ThingsOfDef(ThingDefOf.Silver).Select(t => t.stackCount + " at " + t.Position)));
		}
	}
}
