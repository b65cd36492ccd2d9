// Stand-in for the game: the game and its map, cells, grids, listers, rooms, reachability and sight.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.SquadAI;
using Verse.AI;

namespace Verse
{
	public struct IntVec3 : IEquatable<IntVec3>
	{
		public int x, y, z;
		public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
		public bool IsValid { get { return y >= 0; } }
		public int LengthHorizontalSquared { get { return x * x + z * z; } }
		public static IntVec3 operator +(IntVec3 a, IntVec3 b) { return new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static IntVec3 operator -(IntVec3 a, IntVec3 b) { return new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static bool operator ==(IntVec3 a, IntVec3 b) { return a.Equals(b); }
		public static bool operator !=(IntVec3 a, IntVec3 b) { return !a.Equals(b); }
		public bool Equals(IntVec3 o) { return x == o.x && y == o.y && z == o.z; }
		public override bool Equals(object o) { return o is IntVec3 && Equals((IntVec3)o); }
		public override int GetHashCode() { return x * 7919 + z * 31 + y; }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }

		public static IntVec3 FromString(string s)
		{
			int[] v = s.Trim('(', ')').Split(',').Select(int.Parse).ToArray();
			return new IntVec3(v[0], v[1], v[2]);
		}
	}

	public struct IntRot
	{
		public int rotInt;
	}

	public static class GridsUtility
	{
		public static bool InBounds(this IntVec3 c) { return c.x >= 0 && c.z >= 0 && c.x < Find.Map.Size.x && c.z < Find.Map.Size.z; }
		public static Room GetRoom(this IntVec3 c) { return Find.Map.RoomAt(c); }
		public static Room GetRoom(this Thing t) { return t.Spawned ? Find.Map.RoomAt(t.Position) : null; }
		public static Building GetEdifice(this IntVec3 c) { return Find.Map.EdificeAt(c); }
	}

	public class ThingGrid
	{
		readonly Dictionary<IntVec3, List<Thing>> cells = new Dictionary<IntVec3, List<Thing>>();

		public void Register(Thing t)
		{
			List<Thing> list;
			if (!cells.TryGetValue(t.Position, out list)) cells[t.Position] = list = new List<Thing>();
			list.Add(t);
		}

		public void Deregister(Thing t)
		{
			List<Thing> list;
			if (cells.TryGetValue(t.Position, out list)) list.Remove(t);
		}

		public List<Thing> ThingsListAt(IntVec3 c)
		{
			List<Thing> list;
			return cells.TryGetValue(c, out list) ? list : new List<Thing>();
		}

		public IEnumerable<Thing> ThingsAt(IntVec3 c) { return ThingsListAt(c).ToList(); }
	}

	public enum ThingRequestGroup { Undefined, Everything, Pawn, TurretOrTrap, AttackTarget, ProcessorHopperable, HaulableEver }

	public struct ThingRequest
	{
		public ThingDef singleDef;
		public ThingRequestGroup group;
		public static ThingRequest ForDef(ThingDef def) { return new ThingRequest { singleDef = def }; }
		public static ThingRequest ForGroup(ThingRequestGroup g) { return new ThingRequest { group = g }; }

		public bool Accepts(Thing t)
		{
			if (singleDef != null) return t.def == singleDef;
			switch (group)
			{
				case ThingRequestGroup.Everything: return true;
				case ThingRequestGroup.Pawn: return t is Pawn;
				case ThingRequestGroup.TurretOrTrap: return t.def.eType == EntityType.Building_Turret;
				case ThingRequestGroup.AttackTarget: return t is Pawn || t is Building;
				case ThingRequestGroup.ProcessorHopperable: return t.def.IsFood;
				case ThingRequestGroup.HaulableEver: return t.def.category == ThingCategory.Item;
			}
			return false;
		}
	}

	public class ListerThings
	{
		public readonly List<Thing> AllThings = new List<Thing>();
		public List<Thing> ThingsMatching(ThingRequest req) { return AllThings.Where(req.Accepts).ToList(); }
		public List<Thing> ThingsInGroup(ThingRequestGroup g) { return ThingsMatching(ThingRequest.ForGroup(g)); }
		public List<Thing> ThingsOfDef(ThingDef def) { return ThingsMatching(ThingRequest.ForDef(def)); }
	}

	public class ListerPawns
	{
		public IEnumerable<Pawn> AllPawns { get { return Find.ListerThings.AllThings.OfType<Pawn>(); } }
		public IEnumerable<Pawn> FreeColonists { get { return AllPawns.Where(p => p.IsColonist && !p.IsPrisonerOfColony); } }
		public int FreeColonistsCount { get { return FreeColonists.Count(); } }
		public IEnumerable<Pawn> PrisonersOfColony { get { return AllPawns.Where(p => p.IsPrisonerOfColony); } }
	}

	public class ListerBuildings
	{
		public IEnumerable<T> AllBuildingsColonistOfClass<T>() where T : Building
		{
			return Find.ListerThings.AllThings.OfType<T>().Where(b => b.Faction == Faction.OfColony);
		}
	}

	public abstract class MapComponent
	{
		public virtual void MapComponentTick() { }
		public virtual void ExposeData() { }
	}

	public class Map
	{
		public IntVec3 Size;
		public ThingGrid thingGrid = new ThingGrid();
		public ListerThings listerThings = new ListerThings();
		public ListerPawns listerPawns = new ListerPawns();
		public ListerBuildings listerBuildings = new ListerBuildings();
		public ReservationManager reservations = new ReservationManager();
		public SlotGroupManager slotGroupManager = new SlotGroupManager();
		public HashSet<IntVec3> roofed = new HashSet<IntVec3>();
		public List<MapComponent> components;
		public int version;
		readonly Dictionary<IntVec3, Room> rooms = new Dictionary<IntVec3, Room>();
		int roomsVersion = -1, edificesVersion = -1;
		Building[] edifices;

		public Map(int sizeX, int sizeZ)
		{
			Size = new IntVec3(sizeX, 1, sizeZ);
			components = GenTypes.AllTypes.Where(t => t.IsSubclassOf(typeof(MapComponent)) && !t.IsAbstract)
				.Select(t => (MapComponent)Activator.CreateInstance(t)).ToList();
		}

		public IEnumerable<IntVec3> AllCells
		{
			get
			{
				for (int x = 0; x < Size.x; x++)
					for (int z = 0; z < Size.z; z++)
						yield return new IntVec3(x, 0, z);
			}
		}

		public void RegisterThing(Thing t)
		{
			listerThings.AllThings.Add(t);
			thingGrid.Register(t);
			if (t is Building) version++;
		}

		public void DeregisterThing(Thing t)
		{
			listerThings.AllThings.Remove(t);
			thingGrid.Deregister(t);
			if (t is Building) version++;
		}

		public Building EdificeAt(IntVec3 c)
		{
			if (!c.InBounds()) return null;
			if (edificesVersion != version)
			{
				edifices = new Building[Size.x * Size.z];
				foreach (Building b in listerThings.AllThings.OfType<Building>().Reverse()) edifices[b.Position.x * Size.z + b.Position.z] = b;
				edificesVersion = version;
			}
			return edifices[c.x * Size.z + c.z];
		}

		static bool BlocksRoom(IntVec3 c)
		{
			Building e = c.GetEdifice();
			return e != null && (e is Building_Door || e.def.passability == Traversability.Impassable);
		}

		public Room RoomAt(IntVec3 c)
		{
			if (roomsVersion != version)
			{
				rooms.Clear();
				roomsVersion = version;
			}
			if (!c.InBounds() || BlocksRoom(c)) return null;
			Room room;
			if (rooms.TryGetValue(c, out room)) return room;
			room = new Room();
			foreach (IntVec3 cell in Reachability.Flood(c, x => !BlocksRoom(x)))
			{
				rooms[cell] = room;
				room.Cells.Add(cell);
			}
			return room;
		}
	}

	public class Room
	{
		public List<IntVec3> Cells = new List<IntVec3>();
		public int CellCount { get { return Cells.Count; } }
		public bool TouchesMapEdge { get { return Cells.Any(c => c.x == 0 || c.z == 0 || c.x == Find.Map.Size.x - 1 || c.z == Find.Map.Size.z - 1); } }
		public bool IsHuge { get { return CellCount > 300; } }
		public bool PsychologicallyOutdoors { get { return TouchesMapEdge || !Cells.Any(Find.Map.roofed.Contains); } }
		public IEnumerable<Thing> AllContainedThings { get { return Cells.SelectMany(c => Find.ThingGrid.ThingsAt(c)).ToList(); } }
		public IEnumerable<Building_Bed> ContainedBeds { get { return AllContainedThings.OfType<Building_Bed>().ToList(); } }
		public bool isPrisonCell { get { return ContainedBeds.Any() && ContainedBeds.All(b => b.ForPrisoners); } }
	}

	public static class RoomQuery
	{
		public static Room RoomAt(IntVec3 c) { return Find.Map.RoomAt(c); }
	}

	public enum Danger { None, Some, Deadly }

	public class TraverseParms
	{
		public Pawn pawn;
		public Danger maxDanger;
		/// <summary>
		/// canBash is dropped here, while the game's TraverseParms keeps it so a path may go
		/// through a door the pawn would bash down.
		/// </summary>
		public static TraverseParms For(Pawn pawn, Danger maxDanger = Danger.Deadly, bool canBash = false) { return new TraverseParms { pawn = pawn, maxDanger = maxDanger }; }
	}

	public static class Reachability
	{
		static HashSet<IntVec3> cached;
		static object cacheKey;

		public static IEnumerable<IntVec3> Adjacent(IntVec3 c, bool diagonals)
		{
			for (int dx = -1; dx <= 1; dx++)
				for (int dz = -1; dz <= 1; dz++)
					if ((dx != 0 || dz != 0) && (diagonals || dx == 0 || dz == 0)) yield return new IntVec3(c.x + dx, c.y, c.z + dz);
		}

		public static HashSet<IntVec3> Flood(IntVec3 start, Predicate<IntVec3> passable)
		{
			IntVec3 size = Find.Map.Size;
			var seen = new HashSet<IntVec3> { start };
			var open = new Queue<IntVec3>();
			open.Enqueue(start);
			while (open.Count > 0)
			{
				IntVec3 c = open.Dequeue();
				for (int i = 0; i < 4; i++)
				{
					var n = new IntVec3(c.x + (i == 0 ? 1 : i == 1 ? -1 : 0), 0, c.z + (i == 2 ? 1 : i == 3 ? -1 : 0));
					if (n.x >= 0 && n.z >= 0 && n.x < size.x && n.z < size.z && !seen.Contains(n) && passable(n))
					{
						seen.Add(n);
						open.Enqueue(n);
					}
				}
			}
			return seen;
		}

		public static bool Passable(IntVec3 c, Pawn pawn)
		{
			if (!c.InBounds()) return false;
			Building e = c.GetEdifice();
			if (e == null) return true;
			var door = e as Building_Door;
			if (door != null) return pawn == null || door.WillOpenFor(pawn);
			return e.def.passability != Traversability.Impassable;
		}

		public static HashSet<IntVec3> ReachableCells(IntVec3 start, Pawn pawn)
		{
			var key = Tuple.Create(start, pawn, Find.Map.version, Find.TickManager.TicksGame, Find.Map);
			if (!key.Equals(cacheKey))
			{
				cached = Flood(start, c => Passable(c, pawn));
				cacheKey = key;
			}
			return cached;
		}

		public static bool CanReach(IntVec3 start, TargetInfo dest, PathMode mode, TraverseParms tp)
		{
			HashSet<IntVec3> cells = ReachableCells(start, tp.pawn);
			if (cells.Contains(dest.Cell)) return true;
			return mode != PathMode.OnCell && mode != PathMode.OnSquare && Adjacent(dest.Cell, true).Any(cells.Contains);
		}
	}

	public static class ReachabilityUtility
	{
		public static bool CanReach(this Pawn pawn, TargetInfo dest, PathMode mode, Danger maxDanger)
		{
			return pawn.Spawned && Reachability.CanReach(pawn.Position, dest, mode, TraverseParms.For(pawn, maxDanger));
		}

		public static bool CanReserveAndReach(this Pawn pawn, TargetInfo target, ReservationType type, PathMode mode, Danger maxDanger)
		{
			return pawn.CanReserve(target, type) && pawn.CanReach(target, mode, maxDanger);
		}

		public static bool CanReserve(this Pawn pawn, TargetInfo target, ReservationType type = ReservationType.Total)
		{
			return Find.Reservations.CanReserve(pawn, target, type);
		}

		// The stand-in keeps no danger grid: reachability ignores danger, so every pawn allows some.
		public static Danger NormalMaxDanger(this Pawn p) { return Danger.Some; }
	}

	public static class GenSight
	{
		public static bool LineOfSight(IntVec3 a, IntVec3 b, bool skipFirstCell = false)
		{
			int steps = Math.Max(Math.Abs(b.x - a.x), Math.Abs(b.z - a.z));
			for (int i = 1; i < steps; i++)
			{
				var c = new IntVec3((int)Math.Round(a.x + (b.x - a.x) * (double)i / steps), 0, (int)Math.Round(a.z + (b.z - a.z) * (double)i / steps));
				Building e = c.GetEdifice();
				if (e != null && e.def.passability == Traversability.Impassable) return false;
			}
			return true;
		}
	}

	public static class GenRadial
	{
		public static readonly IntVec3[] RadialPattern = Enumerable.Range(-12, 25).SelectMany(x => Enumerable.Range(-12, 25).Select(z => new IntVec3(x, 0, z)))
			.OrderBy(c => c.LengthHorizontalSquared).ToArray();
	}

	public static class GenAdj
	{
		public static IEnumerable<IntVec3> CellsAdjacentCardinal(Thing t) { return Reachability.Adjacent(t.Position, false); }
	}

	public static class GenClosest
	{
		/// <summary>
		/// searchRegionsMax is ignored. Every matching thing within maxDistance is sorted by
		/// straight-line distance, then checked for the validator and reachability in that order.
		/// The game instead searches outward from root region by region.
		/// </summary>
		public static Thing ClosestThingReachable(IntVec3 root, ThingRequest req, PathMode pathMode, TraverseParms traverseParams, float maxDistance = 9999f,
			Predicate<Thing> validator = null, IEnumerable<Thing> customGlobalSearchSet = null, int searchRegionsMax = -1)
		{
			return (customGlobalSearchSet ?? Find.ListerThings.ThingsMatching(req))
				.Where(t => t.Spawned && (t.Position - root).LengthHorizontalSquared <= maxDistance * maxDistance)
				.OrderBy(t => (t.Position - root).LengthHorizontalSquared)
				.FirstOrDefault(t => (validator == null || validator(t)) && Reachability.CanReach(root, t, pathMode, traverseParams));
		}
	}

	public class TickManager
	{
		public const int ThoughtIntervalTicks = 250;
		public int ticksGameInt;
		public int TicksGame { get { return ticksGameInt; } }

		public void DoSingleTick()
		{
			ticksGameInt++;
			Map map = Find.Map;
			foreach (MapComponent c in map.components) c.MapComponentTick();
			foreach (Pawn p in map.listerPawns.AllPawns.ToList())
				if (p.Spawned) p.Tick();
			if (ticksGameInt % ThoughtIntervalTicks == 0)
				foreach (Pawn p in map.listerPawns.AllPawns.ToList())
					if (p.Spawned) p.needs.mood.thoughts.ThoughtInterval();
			UnityEngine.MonoBehaviour.RunFrame();
			Find.AlertsReadout.AlertsReadoutUpdate();
		}

		public void DoTicks(int n)
		{
			for (int i = 0; i < n; i++) DoSingleTick();
		}
	}

	public class Game
	{
		public TickManager tickManager = new TickManager();
		public FactionManager factionManager = new FactionManager();
		public History history = new History();
		public LetterStack letterStack = new LetterStack();
		public LayerStack layerStack = new LayerStack();
		public Selector selector = new Selector();
		public BrainManager brainManager = new BrainManager();
		public AlertsReadout alertsReadout;
		public Map map;

		public static Game StartNew(int sizeX, int sizeZ)
		{
			var g = new Game();
			Current.Game = g;
			g.factionManager.allFactions = DefDatabase<FactionDef>.AllDefs.Select((d, i) => new Faction { def = d, loadID = i }).ToList();
			g.map = new Map(sizeX, sizeZ);
			g.alertsReadout = new AlertsReadout();
			return g;
		}
	}

	public static class Current
	{
		public static Game Game;
	}

	public static class Find
	{
		public static Map Map { get { return Current.Game.map; } }
		public static TickManager TickManager { get { return Current.Game.tickManager; } }
		public static ThingGrid ThingGrid { get { return Map.thingGrid; } }
		public static ListerThings ListerThings { get { return Map.listerThings; } }
		public static ListerPawns ListerPawns { get { return Map.listerPawns; } }
		public static ListerBuildings ListerBuildings { get { return Map.listerBuildings; } }
		public static ReservationManager Reservations { get { return Map.reservations; } }
		public static SlotGroupManager SlotGroupManager { get { return Map.slotGroupManager; } }
		public static FactionManager FactionManager { get { return Current.Game.factionManager; } }
		public static History History { get { return Current.Game.history; } }
		public static LetterStack LetterStack { get { return Current.Game.letterStack; } }
		public static LayerStack LayerStack { get { return Current.Game.layerStack; } }
		public static Selector Selector { get { return Current.Game.selector; } }
		public static AlertsReadout AlertsReadout { get { return Current.Game.alertsReadout; } }
		public static BrainManager BrainManager { get { return Current.Game.brainManager; } }
	}
}
