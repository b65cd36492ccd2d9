// Stand-in for the game: pawns and their trackers, and a plain pawn generator.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public enum Gender { Male, Female }

	public class Pawn : ThingWithComps
	{
		public PawnKindDef kindDef;
		public string Name;
		public Gender gender;
		public Pawn_NeedsTracker needs;
		public Pawn_HealthTracker healthTracker;
		public Pawn_StoryTracker story = new Pawn_StoryTracker();
		public Pawn_SkillTracker skills = new Pawn_SkillTracker();
		public Pawn_ApparelTracker apparel;
		public Pawn_EquipmentTracker equipment = new Pawn_EquipmentTracker();
		public Pawn_InventoryTracker inventory = new Pawn_InventoryTracker();
		public Pawn_CarryHands carryHands;
		public Pawn_GuestTracker guest;
		public Pawn_MindState mindState = new Pawn_MindState();
		public Pawn_JobTracker jobs;
		public Pawn_PathFollower pather;
		public Pawn_NativeVerbs natives;
		public Pawn_Ownership ownership = new Pawn_Ownership();

		public Pawn()
		{
			needs = new Pawn_NeedsTracker(this);
			guest = new Pawn_GuestTracker(this);
			healthTracker = new Pawn_HealthTracker(this);
			apparel = new Pawn_ApparelTracker(this);
			carryHands = new Pawn_CarryHands(this);
			jobs = new Pawn_JobTracker(this);
			pather = new Pawn_PathFollower(this);
			natives = new Pawn_NativeVerbs(this);
		}

		public bool IsColonist { get { return Faction != null && Faction == Faction.OfColony; } }
		public bool IsPrisonerOfColony { get { return guest.IsPrisoner && guest.HostFaction == Faction.OfColony; } }
		public Faction JailerFaction { get { return guest.HostFaction; } }
		public bool Downed { get { return healthTracker.Downed; } }
		public bool Dead { get { return healthTracker.Dead; } }
		public Job CurJob { get { return jobs.curJob; } }
		public BrokenStateDef BrokenStateDef { get { return mindState.broken.CurStateDef; } }
		public RaceProperties RaceProps { get { return def.race; } }

		public void SetJailerFaction(Faction f) { guest.SetGuestStatus(f, f != null); }

		public override void SetFaction(Faction f)
		{
			base.SetFaction(f);
			if (f == Faction.OfColony) guest.SetGuestStatus(null);
		}

		public Building_Bed CurrentBed() { return Spawned ? Find.ThingGrid.ThingsAt(Position).OfType<Building_Bed>().FirstOrDefault() : null; }
		public bool InBed() { return CurrentBed() != null; }

		/// <summary>
		/// Hunger is handled directly here. A pawn whose food need wants satisfying eats one unit
		/// of the first food in its room on the spot. The game makes the pawn take an ingest job
		/// instead. A downed pawn has its job ended on every tick and does nothing more.
		/// </summary>
		public void Tick()
		{
			needs.food.CurLevel = Math.Max(0f, needs.food.CurLevel - Need_Food.FallPerTick);
			if (Downed)
			{
				jobs.EndCurrentJob(JobCondition.InterruptForced);
				return;
			}
			pather.PatherTick();
			jobs.JobTrackerTick();
			Room room = needs.food.ShouldTrySatisfy ? this.GetRoom() : null;
			Thing food = room == null ? null : Find.ListerThings.AllThings.FirstOrDefault(t => t.def.IsFood && t.GetRoom() == room);
			if (food == null) return;
			needs.food.CurLevel = Math.Min(Need_Food.MaxLevel, needs.food.CurLevel + food.def.nutrition);
			food.SplitOff(1).Destroy();
		}

		public override void DeSpawn()
		{
			jobs.EndCurrentJob(JobCondition.InterruptForced);
			base.DeSpawn();
		}

		/// <summary>
		/// Pawn damage is kept as plain hit points in this stub. A blow to a part whose amount
		/// meets that part's hit points kills outright. The game records injuries per body part.
		/// </summary>
		public override void TakeDamage(DamageInfo dinfo)
		{
			if (Dead) return;
			HitPoints -= dinfo.Amount;
			if (dinfo.Part != null && dinfo.Part.part != null && dinfo.Amount >= dinfo.Part.part.hitPoints) HitPoints = 0;
			if (HitPoints <= 0) Kill();
		}

		public void Kill()
		{
			IntVec3 pos = Position;
			bool spawned = Spawned;
			healthTracker.Dead = true;
			Destroy();
			if (!spawned) return;
			var corpse = (Corpse)ThingMaker.MakeThing(ThingDef.Named(def.defName + "_Corpse"));
			corpse.innerPawn = this;
			GenSpawn.Spawn(corpse, pos);
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Defs.LookDef(ref kindDef, "kindDef");
			Scribe_Values.LookValue(ref Name, "name");
			Scribe_Values.LookValue(ref gender, "gender");
			guest.ExposeData();
			foreach (SkillDef sd in DefDatabase<SkillDef>.AllDefs)
			{
				SkillRecord sr = skills.skills.FirstOrDefault(s => s.def == sd);
				int level = sr == null ? -1 : sr.level;
				Scribe_Values.LookValue(ref level, "skill" + sd.defName, -1);
				if (Scribe.mode == LoadSaveMode.LoadingVars && level >= 0) skills.skills.Add(new SkillRecord { def = sd, level = level });
			}
			List<Thing> worn = apparel.WornApparel.Cast<Thing>().ToList(), carried = inventory.container.innerList.ToList();
			List<Thing> equipped = equipment.Primary == null ? new List<Thing>() : new List<Thing> { equipment.Primary };
			Scribe.LookThings(worn, "apparel");
			Scribe.LookThings(equipped, "equipment");
			Scribe.LookThings(carried, "inventory");
			if (Scribe.mode != LoadSaveMode.LoadingVars) return;
			foreach (Apparel a in worn) apparel.Wear(a);
			foreach (Equipment e in equipped) equipment.AddEquipment(e);
			foreach (Thing t in carried) inventory.container.TryAdd(t);
		}

		public override string ToString() { return Name; }
	}

	public static class GenderUtility
	{
		public static string GetPossessive(this Gender g) { return g == Gender.Male ? "his" : "her"; }
	}

	public class Pawn_NeedsTracker
	{
		public Need_Mood mood;
		public Need_Food food = new Need_Food();
		public Pawn_NeedsTracker(Pawn p) { mood = new Need_Mood { thoughts = new ThoughtHandler(p) }; }
	}

	public class Need_Mood
	{
		public ThoughtHandler thoughts;
	}

	public class Need_Food
	{
		public const float MaxLevel = 100f;
		public const float FallPerTick = 0.002f;
		public float CurLevel = MaxLevel;
		public bool ShouldTrySatisfy { get { return CurLevel < MaxLevel * 0.3f; } }
		public float NutritionWanted { get { return MaxLevel - CurLevel; } }
	}

	public class Pawn_HealthTracker
	{
		readonly Pawn pawn;
		public bool Dead;
		public PawnActivitySet activities;
		public HediffSet hediffSet = new HediffSet();

		public Pawn_HealthTracker(Pawn p)
		{
			pawn = p;
			activities = new PawnActivitySet(p);
		}

		public bool Downed { get { return !Dead && pawn.HitPoints < pawn.def.maxHitPoints * 0.3f; } }
		public bool CanUseMedicalBed { get { return !Dead; } }
		public bool PrisonerShouldStayInBedBecauseSick { get { return pawn.HitPoints < pawn.def.maxHitPoints / 2; } }
	}

	public class PawnActivitySet
	{
		readonly Pawn pawn;
		public List<PawnActivityDef> lost = new List<PawnActivityDef>();
		public PawnActivitySet(Pawn p) { pawn = p; }
		public bool CapableOf(PawnActivityDef def) { return !pawn.Downed && !lost.Contains(def); }
	}

	public class HediffSet
	{
		readonly BodyPartRecord brain = new BodyPartRecord { name = "Brain", hitPoints = 10 };
		/// <summary>
		/// Each pawn gets one fixed part with 10 hit points. The game takes the brain from the
		/// pawn's body.
		/// </summary>
		public BodyPartRecord GetBrain() { return brain; }
	}

	public class Pawn_SkillTracker
	{
		public List<SkillRecord> skills = new List<SkillRecord>();
	}

	public class SkillRecord
	{
		public SkillDef def;
		public int level;
	}

	public class Pawn_ApparelTracker
	{
		readonly Pawn pawn;
		readonly List<Apparel> worn = new List<Apparel>();
		public Pawn_ApparelTracker(Pawn p) { pawn = p; }
		public List<Apparel> WornApparel { get { return worn; } }

		/// <summary>
		/// dropReplacedApparel is ignored and nothing already worn is taken off. The game removes
		/// worn apparel that conflicts with the new piece.
		/// </summary>
		public void Wear(Apparel a, bool dropReplacedApparel = true)
		{
			if (a.Spawned) a.DeSpawn();
			if (a.holder != null) a.holder.Remove(a);
			worn.Add(a);
		}

		public bool TryDrop(Apparel a, out Apparel result, IntVec3 cell, bool forbid = true)
		{
			result = null;
			if (!worn.Remove(a)) return false;
			a.forbidden = forbid;
			result = (Apparel)GenSpawn.Spawn(a, cell);
			return true;
		}
	}

	public class Pawn_EquipmentTracker
	{
		public Equipment Primary;
		public void AddEquipment(Equipment e) { Primary = e; }
		public bool HasAnything() { return Primary != null; }
	}

	public class Pawn_InventoryTracker
	{
		public ThingContainer container = new ThingContainer();
	}

	public class Pawn_CarryHands
	{
		readonly Pawn pawn;
		public ThingContainer container = new ThingContainer();
		public Pawn_CarryHands(Pawn p) { pawn = p; }
		public Thing CarriedThing { get { return container.First; } }

		/// <summary>
		/// The place mode is ignored and the thing is spawned exactly on cell. The game places it
		/// according to the mode, possibly on a nearby cell.
		/// </summary>
		public bool TryDropCarriedThing(IntVec3 cell, ThingPlaceMode mode, out Thing result)
		{
			result = CarriedThing;
			if (result == null) return false;
			container.Remove(result);
			GenSpawn.Spawn(result, cell);
			return true;
		}
	}

	public class Pawn_GuestTracker
	{
		readonly Pawn pawn;
		Faction hostFaction;
		bool isPrisoner;
		public bool getsFood = true;
		public bool tryRecruit;
		public bool doctorsCare = true;
		public bool getsMedicine = true;
		public PrisonerInteractionMode interactionMode;
		public int lastWardenVisitTime = -99999;
		public float recruitDifficulty;

		public Pawn_GuestTracker(Pawn p) { pawn = p; }
		public bool IsPrisoner { get { return isPrisoner; } }
		public Faction HostFaction { get { return hostFaction; } }
		public float PrisonerRecruitDifficulty { get { return recruitDifficulty; } }
		public bool PrisonerIsSecure { get { return isPrisoner && pawn.mindState.broken.CurStateDef == null; } }
		public bool PrisonerScheduledForInteraction { get { return Find.TickManager.TicksGame >= lastWardenVisitTime + 2500; } }

		public void ExposeData()
		{
			Scribe_References.LookReference(ref hostFaction, "hostFaction");
			Scribe_Values.LookValue(ref isPrisoner, "isPrisoner");
			Scribe_Values.LookValue(ref interactionMode, "prisonerInteractionMode");
		}

		public void SetGuestStatus(Faction host, bool prisoner = false)
		{
			hostFaction = host;
			isPrisoner = host != null && prisoner;
		}
	}

	public enum PrisonerInteractionMode { NoInteraction, AttemptRecruit, Release, Execution }

	public static class PrisonerInteractionModeUtility
	{
		public static string GetLabel(this PrisonerInteractionMode mode)
		{
			return ("PrisonerInteraction_" + mode).Translate();
		}
	}

	public class Pawn_MindState
	{
		public BrokenStateHandler broken = new BrokenStateHandler();
		public Pawn closeThreat;
		public int lastCloseThreatHarmTime = -99999;
		public int lastOutdoorsTick;
	}

	public class BrokenStateHandler
	{
		public BrokenStateDef CurStateDef;
		public void StartBrokenState(BrokenStateDef def) { CurStateDef = def; }
		public void Reset() { CurStateDef = null; }
	}

	public class Pawn_Ownership
	{
		public Building_Bed ownedBed;
	}

	public class Pawn_NativeVerbs
	{
		readonly Pawn pawn;
		public Pawn_NativeVerbs(Pawn p) { pawn = p; }

		public bool TryMeleeAttack(Thing target)
		{
			if (target == null || !target.Spawned || (target.Position - pawn.Position).LengthHorizontalSquared > 2) return false;
			var victim = target as Pawn;
			if (victim != null)
			{
				victim.mindState.closeThreat = pawn;
				victim.mindState.lastCloseThreatHarmTime = Find.TickManager.TicksGame;
			}
			target.TakeDamage(new DamageInfo(DamageDefOf.Blunt, Rand.Range(5, 11), pawn));
			return true;
		}
	}

	public static class PawnGenerator
	{
		static readonly string[] Names = { "Ash", "Bo", "Cole", "Dana", "Eli", "Fern", "Gus", "Hana", "Ivo", "June", "Kit", "Lev" };

		public static Pawn GeneratePawn(PawnKindDef kind, Faction faction)
		{
			var p = (Pawn)ThingMaker.MakeThing(kind.race ?? ThingDef.Named("Human"));
			p.kindDef = kind;
			p.SetFaction(faction);
			p.gender = Rand.Value < 0.5f ? Gender.Male : Gender.Female;
			p.Name = Names[Rand.Range(0, Names.Length)] + " " + p.thingIDNumber;
			p.guest.recruitDifficulty = Rand.Range(30f, 90f);
			foreach (SkillDef sd in DefDatabase<SkillDef>.AllDefs)
				p.skills.skills.Add(new SkillRecord { def = sd, level = Rand.Range(0, 11) });
			return p;
		}
	}
}
