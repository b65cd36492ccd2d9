using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Slavers;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Slavers.Tests
{
	// Lays out a test colony in the stand-in game the way a host does.
	static class World
	{
		public static void New(int size = 30)
		{
			Log.Print = false;
			Rand.Seed = 1;
			PlayDataLoader.LoadAllPlayData(AppContext.BaseDirectory, "Slavers");
			Game.StartNew(size, size);
			GUI.Drawn.Clear();
		}

		public static Thing Spawn(string def, int x, int z, int count = 1) { return GenSpawn.Spawn(ThingDef.Named(def), new IntVec3(x, 0, z), count); }

		public static Pawn Pawn(PawnKindDef kind, Faction faction, int x, int z)
		{
			return (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(kind, faction), new IntVec3(x, 0, z));
		}

		public static Pawn Colonist(int x, int z) { return Pawn(PawnKindDefOf.Colonist, Faction.OfColony, x, z); }
		public static Faction Outlanders { get { return Find.FactionManager.FirstFactionOfDef(FactionDef.Named("Outlander")); } }

		public static Pawn Prisoner(int x, int z)
		{
			Pawn p = Pawn(DefDatabase<PawnKindDef>.GetNamed("Villager"), Outlanders, x, z);
			p.guest.SetGuestStatus(Faction.OfColony, true);
			return p;
		}

		// A slave as enslaving leaves one: collar worn, origin kept in CompSlavers.
		public static Pawn Slave(int x, int z)
		{
			Pawn p = Pawn(PawnKindDefOf.Slave, Faction.OfColony, x, z);
			p.GetComp<CompSlavers>().originalFaction = Outlanders;
			p.GetComp<CompSlavers>().originalPawnKind = DefDatabase<PawnKindDef>.GetNamed("Villager");
			p.apparel.Wear((RimWorld.Apparel)ThingMaker.MakeThing(ThingDef.Named("SlaveCollar")));
			return p;
		}

		// Walls around the rectangle, an optional door, and a roof over the inside unless open.
		public static void Room(int x0, int z0, int x1, int z1, string door = null, bool roofed = true)
		{
			for (int x = x0; x <= x1; x++)
				for (int z = z0; z <= z1; z++)
				{
					bool edge = x == x0 || z == z0 || x == x1 || z == z1;
					if (edge) Spawn(door != null && x == (x0 + x1) / 2 && z == z1 ? door : "Wall", x, z);
					else if (roofed) Find.Map.roofed.Add(new IntVec3(x, 0, z));
				}
		}

		// Draws the tab for the selected thing; input comes in a frame after one drawn without it.
		public static List<string> Draw(Thing selected, Type tab, string click = null, string typed = null)
		{
			Find.Selector.Select(selected);
			if (click != null || typed != null) Draw(selected, tab);
			GUI.Drawn.Clear();
			GUI.Click = click;
			GUI.Typed = typed;
			selected.def.inspectorTabsResolved.First(t => t.GetType() == tab).DoTabGUI();
			return GUI.Drawn.ToList();
		}

		public static void Tick(int n) { Find.TickManager.DoTicks(n); }

		public static void TickUntil(Func<bool> done, int max = 5000)
		{
			for (int i = 0; i < max && !done(); i++) Find.TickManager.DoSingleTick();
			Assert.True(done(), "not reached within " + max + " ticks");
		}

		public static bool HasThought(Pawn p, string def) { return p.needs.mood.thoughts.DistinctThoughtDefs.Contains(ThoughtDef.Named(def)); }
	}
}
