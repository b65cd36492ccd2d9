// Stand-in for the game: randomness, the log, letters, history, factions, incidents, squad brains,
// alerts, traders, placement and sounds.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.SquadAI;
using Verse.AI;

namespace Verse
{
	public static class Rand
	{
		static Random random = new Random(0);
		public static int Seed { set { random = new Random(value); } }
		public static float Value { get { return (float)random.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
		public static float Range(float min, float max) { return min + Value * (max - min); }

		public static T RandomElement<T>(this IEnumerable<T> source)
		{
			List<T> list = source.ToList();
			return list.Count == 0 ? default(T) : list[Range(0, list.Count)];
		}

		public static IEnumerable<T> InRandomOrder<T>(this IEnumerable<T> source)
		{
			List<T> list = source.ToList();
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Range(0, i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
			foreach (T t in list) yield return t;
		}
	}

	public static class Log
	{
		public static readonly List<string> Messages = new List<string>();
		public static bool Print = true;

		static void Add(string level, string text)
		{
			Messages.Add(level + text);
			if (Print) Console.WriteLine(level + text);
		}

		public static void Message(string text) { Add("", text); }
		public static void Warning(string text) { Add("Warning: ", text); }
		public static void Error(string text) { Add("Error: ", text); }
	}

	public enum GameEventType { Misc, Good, BadNonUrgent, BadUrgent, Combat }

	public class Letter
	{
		public string text;
		public GameEventType type;
		public Letter(string text, GameEventType type) { this.text = text; this.type = type; }
	}

	public class LetterStack
	{
		public readonly List<Letter> letters = new List<Letter>();
		public void ReceiveLetter(Letter l) { letters.Add(l); }
	}

	public class GameEvent
	{
		public string text;
		public GameEventType type;
		public Thing target;
	}

	public class History
	{
		public readonly List<GameEvent> events = new List<GameEvent>();

		public void AddGameEvent(string text, GameEventType type, bool sendLetter, Thing target, string tooltip)
		{
			events.Add(new GameEvent { text = text, type = type, target = target });
			if (sendLetter) Find.LetterStack.ReceiveLetter(new Letter(text, type));
		}

		public void AddGameEvent(string text, GameEventType type, bool sendLetter, string tooltip)
		{
			AddGameEvent(text, type, sendLetter, null, tooltip);
		}
	}

	public enum KnowledgeAmount { SmallInteraction, SpecificInteraction, Total }

	public static class ConceptDatabase
	{
		public static readonly Dictionary<ConceptDef, int> Demonstrated = new Dictionary<ConceptDef, int>();

		/// <summary>
		/// The amount is ignored, and each call adds one to the concept's count. The game raises
		/// the concept's knowledge by a value that depends on the amount.
		/// </summary>
		public static void KnowledgeDemonstrated(ConceptDef concept, KnowledgeAmount amount)
		{
			int n;
			Demonstrated.TryGetValue(concept, out n);
			Demonstrated[concept] = n + 1;
		}
	}

	public struct AcceptanceReport
	{
		public bool Accepted;
		public string Reason;
		public static implicit operator AcceptanceReport(bool b) { return new AcceptanceReport { Accepted = b }; }
		public static implicit operator AcceptanceReport(string reason) { return new AcceptanceReport { Reason = reason }; }
	}

	public abstract class PlaceWorker
	{
		public abstract AcceptanceReport AllowsPlacing(EntityDef checkingDef, IntVec3 loc, IntRot rot);
	}

	public static class GenConstruct
	{
		/// <summary>
		/// Only the single cell at loc is checked, for bounds and an existing edifice, before the
		/// place workers run. The game checks the def's whole rotated footprint.
		/// </summary>
		public static AcceptanceReport CanPlaceBlueprintAt(ThingDef def, IntVec3 loc, IntRot rot)
		{
			if (!loc.InBounds() || loc.GetEdifice() != null) return "Space already occupied.";
			foreach (PlaceWorker pw in def.placeWorkersResolved)
			{
				AcceptanceReport r = pw.AllowsPlacing(def, loc, rot);
				if (!r.Accepted) return r;
			}
			return true;
		}
	}
}

namespace Verse.Sound
{
	public static class SoundStarter
	{
		public static readonly List<SoundDef> Played = new List<SoundDef>();
		/// <summary>
		/// No sound is played here: the def is only appended to Played, and a null def is skipped.
		/// </summary>
		public static void PlayOneShot(this SoundDef def, IntVec3 cell) { if (def != null) Played.Add(def); }
	}
}

namespace RimWorld
{
	using Verse;

	public class Faction : ILoadReferenceable
	{
		public FactionDef def;
		public int loadID;
		public static Faction OfColony { get { return Find.FactionManager.allFactions.First(f => f.def.isPlayer); } }
		public string GetUniqueLoadID() { return "Faction_" + loadID; }
		public override string ToString() { return def.defName; }
	}

	public class FactionManager
	{
		public List<Faction> allFactions = new List<Faction>();
		public Faction FirstFactionOfDef(FactionDef def) { return allFactions.FirstOrDefault(f => f.def == def); }
	}

	public enum PawnsArriveMode { Undecided, EdgeWalkIn }

	public class IncidentParms
	{
		public Faction faction;
		public bool generateFightersOnly;
		public PawnsArriveMode raidArrivalMode;
		public float points;
		public IntVec3 spawnCenter = IntVec3.Invalid;
	}

	public abstract class IncidentWorker
	{
		public IncidentDef def;
		public virtual bool StorytellerCanUseNow() { return Find.ListerPawns.FreeColonistsCount > 0; }
		public abstract bool TryExecute(IncidentParms parms);
	}

	public abstract class IncidentWorker_NeutralGroup : IncidentWorker
	{
		protected bool TryResolveParms(IncidentParms parms)
		{
			if (parms.faction == null) parms.faction = Find.FactionManager.allFactions.Where(f => !f.def.isPlayer && f.def.basicMemberKind != null).RandomElement();
			Map map = Find.Map;
			parms.spawnCenter = map.AllCells.Where(c => (c.x == 0 || c.z == 0 || c.x == map.Size.x - 1 || c.z == map.Size.z - 1) && Reachability.Passable(c, null)).RandomElement();
			return parms.faction != null && parms.spawnCenter.IsValid;
		}

		protected List<Pawn> SpawnPawns(IncidentParms parms)
		{
			var list = new List<Pawn>();
			PawnKindDef kind = parms.faction.def.basicMemberKind;
			for (float points = parms.points; points >= kind.combatPower || list.Count == 0; points -= kind.combatPower)
				list.Add((Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(kind, parms.faction), parms.spawnCenter));
			return list;
		}
	}

	public abstract class Alert
	{
		public abstract string FullLabel { get; }
		public abstract string FullExplanation { get; }
		public abstract AlertReport Report { get; }
	}

	public abstract class Alert_Medium : Alert { }

	public struct AlertReport
	{
		public bool active;
		public Thing culprit;
		public static AlertReport Inactive { get { return new AlertReport(); } }
		public static AlertReport CulpritIs(Thing t) { return new AlertReport { active = t != null, culprit = t }; }
	}

	public class AlertsReadout
	{
		public readonly List<Alert> AllAlerts = GenTypes.AllTypes.Where(t => t.IsSubclassOf(typeof(Alert)) && !t.IsAbstract)
			.Select(t => (Alert)Activator.CreateInstance(t)).ToList();
		public readonly Dictionary<Alert, AlertReport> activeAlerts = new Dictionary<Alert, AlertReport>();

		public void AlertsReadoutUpdate()
		{
			foreach (Alert a in AllAlerts)
			{
				AlertReport r = a.Report;
				if (r.active) activeAlerts[a] = r;
				else activeAlerts.Remove(a);
			}
		}
	}

	public abstract class StockGenerator
	{
		public abstract bool HandlesThingDef(ThingDef thingDef);
	}

	public class StockGenerator_Slaves : StockGenerator
	{
		public override bool HandlesThingDef(ThingDef thingDef) { return thingDef.category == ThingCategory.Pawn && thingDef.race != null && thingDef.race.humanlike; }
	}
}

namespace RimWorld.SquadAI
{
	using Verse;

	public class StateGraph
	{
		public Faction faction;
		public IntVec3 chillSpot;
	}

	public static class GraphMaker
	{
		public static StateGraph VisitColonyGraph(Faction faction, IntVec3 chillSpot) { return new StateGraph { faction = faction, chillSpot = chillSpot }; }
	}

	public class Brain
	{
		public Faction faction;
		public StateGraph graph;
		public List<Pawn> ownedPawns;
	}

	public class BrainManager
	{
		public readonly List<Brain> allBrains = new List<Brain>();
	}

	public static class BrainMaker
	{
		public static Brain MakeNewBrain(Faction faction, StateGraph graph, IEnumerable<Pawn> pawns)
		{
			var b = new Brain { faction = faction, graph = graph, ownedPawns = pawns.ToList() };
			Find.BrainManager.allBrains.Add(b);
			return b;
		}
	}
}
