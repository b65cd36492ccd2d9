// Stand-in for the game: things, comps, buildings, containers, spawning and damage.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public interface ILoadReferenceable
	{
		string GetUniqueLoadID();
	}

	public class Thing : ILoadReferenceable
	{
		public static int nextID = 1;
		public ThingDef def;
		public int thingIDNumber;
		public int stackCount = 1;
		public int HitPoints;
		public bool Spawned;
		public bool forbidden;
		public ThingContainer holder;
		internal ThingDef stuffInt;
		Faction factionInt;
		IntVec3 positionInt;
		bool destroyed;

		public IntVec3 Position
		{
			get { return positionInt; }
			set
			{
				if (Spawned) Find.Map.thingGrid.Deregister(this);
				positionInt = value;
				if (Spawned) Find.Map.thingGrid.Register(this);
			}
		}

		public ThingDef Stuff { get { return stuffInt; } }
		public Faction Faction { get { return factionInt; } }
		public float MarketValue { get { return def.marketValue; } }
		public int Health { get { return HitPoints; } }
		public bool Destroyed { get { return destroyed; } }

		public virtual void SetFaction(Faction f) { factionInt = f; }

		public virtual void SpawnSetup()
		{
			Spawned = true;
			Find.Map.RegisterThing(this);
		}

		public virtual void DeSpawn()
		{
			Find.Map.DeregisterThing(this);
			Spawned = false;
		}

		public virtual void Destroy()
		{
			if (Spawned) DeSpawn();
			if (holder != null) holder.Remove(this);
			destroyed = true;
		}

		public Thing SplitOff(int count)
		{
			if (count >= stackCount)
			{
				if (Spawned) DeSpawn();
				if (holder != null) holder.Remove(this);
				return this;
			}
			stackCount -= count;
			// The new piece gets full hit points from MakeThing; the game's SplitOff gives the
			// piece the hit points of the stack it came from.
			Thing piece = ThingMaker.MakeThing(def, stuffInt);
			piece.stackCount = count;
			return piece;
		}

		public virtual void TakeDamage(DamageInfo dinfo)
		{
			// Takes the whole amount off hit points, with no damage worker or armor; the game
			// passes damage through the damage def's worker.
			HitPoints -= dinfo.Amount;
			if (HitPoints <= 0) Destroy();
		}

		public virtual void ExposeData()
		{
			IntVec3 pos = positionInt;
			Scribe_Defs.LookDef(ref def, "def");
			Scribe_Values.LookValue(ref thingIDNumber, "id");
			Scribe_Values.LookValue(ref pos, "pos");
			Scribe_Values.LookValue(ref stackCount, "stackCount", 1);
			Scribe_Values.LookValue(ref HitPoints, "hp");
			Scribe_References.LookReference(ref factionInt, "faction");
			positionInt = pos;
		}

		public string GetUniqueLoadID() { return "Thing_" + thingIDNumber; }
		public override string ToString() { return def.defName + thingIDNumber; }
	}

	public class ThingWithComps : Thing
	{
		public List<ThingComp> comps = new List<ThingComp>();

		public void InitializeComps()
		{
			foreach (CompProperties cp in def.comps)
			{
				var comp = (ThingComp)Activator.CreateInstance(cp.compClass);
				comp.parent = this;
				comp.props = cp;
				comps.Add(comp);
			}
		}

		public T GetComp<T>() where T : ThingComp { return comps.OfType<T>().FirstOrDefault(); }

		public override void SpawnSetup()
		{
			base.SpawnSetup();
			foreach (ThingComp c in comps) c.PostSpawnSetup();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			foreach (ThingComp c in comps) c.PostExposeData();
		}
	}

	public class CompProperties
	{
		public Type compClass;
	}

	public abstract class ThingComp
	{
		public ThingWithComps parent;
		public CompProperties props;
		public virtual void PostSpawnSetup() { }
		public virtual void PostExposeData() { }
	}

	public class ThingContainer
	{
		public readonly List<Thing> innerList = new List<Thing>();
		public Thing First { get { return innerList.FirstOrDefault(); } }
		public bool Contains(ThingDef def) { return innerList.Any(t => t.def == def); }

		public void TryAdd(Thing t)
		{
			if (t.Spawned) t.DeSpawn();
			innerList.Add(t);
			t.holder = this;
		}

		public void Remove(Thing t)
		{
			innerList.Remove(t);
			t.holder = null;
		}
	}

	public class Building : ThingWithComps
	{
		public override void SpawnSetup()
		{
			base.SpawnSetup();
			SetFaction(Faction ?? Faction.OfColony);
		}
	}

	public class Building_Door : Building
	{
		public bool lockedInt;
		public virtual bool WillOpenFor(Pawn p) { return GenAI.MachinesLike(Faction, p); }
	}

	public class Filth : Thing { }

	public class Equipment : ThingWithComps
	{
		public VerbTracker verbTracker;
	}

	public class VerbTracker
	{
		public Verb PrimaryVerb;
	}

	public class Verb { }
	public class Verb_Shoot : Verb { }
	public class Verb_MeleeAttack : Verb { }

	public static class ThingMaker
	{
		public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
		{
			var t = (Thing)Activator.CreateInstance(def.thingClass);
			t.def = def;
			t.thingIDNumber = Thing.nextID++;
			t.HitPoints = def.maxHitPoints;
			var withComps = t as ThingWithComps;
			if (withComps != null) withComps.InitializeComps();
			var eq = t as Equipment;
			if (eq != null)
			{
				VerbProperties vp = def.verbs.FirstOrDefault();
				eq.verbTracker = new VerbTracker { PrimaryVerb = vp == null ? null : (Verb)Activator.CreateInstance(vp.verbClass) };
			}
			t.stuffInt = stuff;
			return t;
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(Thing t, IntVec3 cell)
		{
			t.Position = cell;
			t.SpawnSetup();
			return t;
		}

		public static Thing Spawn(ThingDef def, IntVec3 cell, int count = 1)
		{
			Thing t = ThingMaker.MakeThing(def);
			t.stackCount = count;
			return Spawn(t, cell);
		}
	}

	public class BodyPartRecord
	{
		public string name;
		public int hitPoints;
	}

	public class BodyPartDamageInfo
	{
		public BodyPartRecord part;
		public BodyPartDamageInfo(BodyPartRecord part) { this.part = part; }
	}

	public class DamageInfo
	{
		public DamageDef Def;
		public int Amount;
		public Thing Instigator;
		public BodyPartDamageInfo Part;

		public DamageInfo(DamageDef def, int amount, Thing instigator = null, BodyPartDamageInfo part = null)
		{
			Def = def;
			Amount = amount;
			Instigator = instigator;
			Part = part;
		}
	}

	public enum ThingPlaceMode { Direct, Near }

	public static class ForbidUtility
	{
		public static bool IsForbidden(this Thing t, Faction faction) { return t.forbidden && faction == Faction.OfColony; }
	}

	public static class FilthMaker
	{
		public static void MakeFilth(IntVec3 cell, ThingDef def, int count)
		{
			Thing existing = Find.ThingGrid.ThingsAt(cell).FirstOrDefault(t => t.def == def);
			if (existing != null) existing.stackCount += count;
			else GenSpawn.Spawn(def, cell, count);
		}
	}
}

namespace RimWorld
{
	using Verse;

	public class Apparel : ThingWithComps { }

	public class Corpse : ThingWithComps
	{
		public Pawn innerPawn;
	}

	public class CompPowerTrader : ThingComp
	{
		public bool PowerOn = true;
		public bool DesirePowerOn = true;
	}

	public class Building_TurretGun : Building { }

	public class Building_Bed : Building
	{
		public bool ForPrisoners;
		public bool Medical;
		public Pawn owner;
		public Pawn CurOccupant { get { return Find.ThingGrid.ThingsAt(Position).OfType<Pawn>().FirstOrDefault(); } }
	}

	public enum StoragePriority { Unstored, Low, Normal, Preferred, Important, Critical }

	public class StorageSettings
	{
		public StoragePriority Priority = StoragePriority.Normal;
		public List<ThingDef> thingDefs = new List<ThingDef>();
		/// <summary>
		/// Accepts by exact def only; the game's storage settings filter with categories, stuff,
		/// quality and hit points.
		/// </summary>
		public bool AllowedToAccept(Thing t) { return thingDefs.Contains(t.def); }
	}

	public interface SlotGroupParent
	{
		SlotGroup GetSlotGroup();
	}

	public class SlotGroup
	{
		public SlotGroupParent parent;
		public StorageSettings Settings;
	}

	public class Building_Storage : Building, SlotGroupParent
	{
		public SlotGroup slotGroup;

		public override void SpawnSetup()
		{
			StorageSettings d = def.building.defaultStorageSettings;
			slotGroup = new SlotGroup { parent = this, Settings = new StorageSettings { Priority = d.Priority, thingDefs = d.thingDefs.ToList() } };
			base.SpawnSetup();
		}

		public SlotGroup GetSlotGroup() { return slotGroup; }
	}

	public class SlotGroupManager
	{
		public SlotGroup SlotGroupAt(IntVec3 c)
		{
			Building_Storage s = Find.ThingGrid.ThingsAt(c).OfType<Building_Storage>().FirstOrDefault();
			return s == null ? null : s.slotGroup;
		}
	}

	public static class StoreUtility
	{
		public static bool IsValidStorageFor(IntVec3 c, Thing t)
		{
			SlotGroup sg = Find.SlotGroupManager.SlotGroupAt(c);
			return sg != null && sg.Settings.AllowedToAccept(t);
		}
	}
}
