// Stand-in for the game: defs, the XML def loader, DefOf binding and keyed languages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public class Def
	{
		public string defName;
		public string label;
		public override string ToString() { return defName; }
		public virtual void ResolveReferences() { }
	}

	public static class DefDatabase<T> where T : Def
	{
		static readonly Dictionary<string, T> byName = new Dictionary<string, T>();
		static readonly List<T> defs = new List<T>();
		public static IEnumerable<T> AllDefs { get { return defs; } }

		public static void Add(T def)
		{
			T old;
			if (byName.TryGetValue(def.defName, out old)) defs.Remove(old);
			byName[def.defName] = def;
			defs.Add(def);
		}

		public static T GetNamed(string defName, bool errorOnFail = true)
		{
			T def;
			if (defName != null && byName.TryGetValue(defName, out def)) return def;
			if (errorOnFail) Log.Error("Failed to find " + typeof(T).Name + " named " + defName);
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DefOf : Attribute { }

	public enum ThingCategory { None, Pawn, Item, Building, Filth }
	public enum Traversability { Standable, Impassable }
	public enum EntityType { Undefined, Building_Turret }

	public class EntityDef : Def { }

	public class ThingDef : EntityDef
	{
		public Type thingClass = typeof(ThingWithComps);
		public ThingCategory category;
		public Traversability passability;
		public EntityType eType;
		public bool combatTargetBuilding;
		public float marketValue;
		public int stackLimit = 1;
		public int maxHitPoints = 100;
		public float nutrition;
		public bool MadeFromStuff;
		public List<CompProperties> comps = new List<CompProperties>();
		public List<Type> inspectorTabs = new List<Type>();
		public List<Type> placeWorkers = new List<Type>();
		public List<VerbProperties> verbs = new List<VerbProperties>();
		public BuildingProperties building;
		public RaceProperties race;
		public List<ITab> inspectorTabsResolved = new List<ITab>();
		public List<PlaceWorker> placeWorkersResolved = new List<PlaceWorker>();

		public bool IsFood { get { return nutrition > 0f; } }

		public static ThingDef Named(string defName) { return DefDatabase<ThingDef>.GetNamed(defName); }

		public override void ResolveReferences()
		{
			inspectorTabsResolved = inspectorTabs.Select(t => ITab.GetSharedInstance(t)).ToList();
			placeWorkersResolved = placeWorkers.Select(t => (PlaceWorker)Activator.CreateInstance(t)).ToList();
		}
	}

	public class BuildingProperties
	{
		public SoundDef soundDispense;
		public StorageSettings defaultStorageSettings;
	}

	public class RaceProperties
	{
		public bool humanlike;
		public bool CanEat(Thing t) { return t.def.IsFood; }
	}

	public class VerbProperties { public Type verbClass; }

	public class PawnKindDef : Def
	{
		public ThingDef race;
		public float combatPower = 35f;
	}

	public class SoundDef : Def { }
	public class SkillDef : Def { }
	public class DamageDef : Def { }
	public class PawnActivityDef : Def { }
	public class BrokenStateDef : Def { }
	public class ConceptDef : Def { }

	public class JobDef : Def
	{
		public Type driverClass;
	}

	public class ThinkTreeDef : Def
	{
		public ThinkNode thinkRoot;
	}

	public class WorkGiverDef : Def
	{
		public Type giverClass;
		WorkGiver worker;
		public WorkGiver Worker { get { return worker ?? (worker = (WorkGiver)Activator.CreateInstance(giverClass, this)); } }
	}

	public static class GenTypes
	{
		public static readonly List<Assembly> GameAssemblies = new List<Assembly> { typeof(Def).Assembly };

		public static IEnumerable<Type> AllTypes { get { return GameAssemblies.SelectMany(a => a.GetTypes()); } }

		public static Type GetTypeInAnyAssembly(string name)
		{
			Type t = AllTypes.FirstOrDefault(x => x.FullName == name) ?? AllTypes.FirstOrDefault(x => x.Name == name);
			if (t == null) Log.Error("Could not find a type named " + name);
			return t;
		}
	}

	// Loads the stand-in's own data from Core/ beside this assembly, then the mod's: an element's
	// name is its def class, children are fields, <li> makes list items, Class picks a subclass.
	public static class PlayDataLoader
	{
		public static bool Loaded;
		static readonly List<Action> crossRefs = new List<Action>();

		/// <summary>
		/// Unlike the game, which loads every active mod from its mods folder, this stub loads Core
		/// plus the one folder and assembly passed in.
		/// </summary>
		public static void LoadAllPlayData(string modFolder, string modAssembly)
		{
			if (Loaded) return;
			Loaded = true;
			GenTypes.GameAssemblies.Add(Assembly.Load(modAssembly));
			string core = Path.Combine(Path.GetDirectoryName(typeof(Def).Assembly.Location), "Core");
			var defs = new List<Def>();
			foreach (string folder in new[] { core, modFolder })
				foreach (string file in Files(Path.Combine(folder, "Defs")))
					foreach (XmlElement el in Load(file).DocumentElement.ChildNodes.OfType<XmlElement>())
						defs.Add(LoadDef(el));
			foreach (Action a in crossRefs) a();
			crossRefs.Clear();
			foreach (Type t in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(DefOf), false)))
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
					f.SetValue(null, GetDef(f.FieldType, f.Name));
			// Only English keyed files are read, into a new language that becomes active, whereas
			// the game uses the language chosen in its settings.
			LanguageDatabase.activeLanguage = new LoadedLanguage();
			foreach (string folder in new[] { core, modFolder })
				foreach (string file in Files(Path.Combine(folder, "Languages", "English", "Keyed")))
					foreach (XmlElement el in Load(file).DocumentElement.ChildNodes.OfType<XmlElement>())
						LanguageDatabase.activeLanguage.keyedReplacements[el.Name] = el.InnerText;
			foreach (Def d in defs) d.ResolveReferences();
		}

		static IEnumerable<string> Files(string dir)
		{
			return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
		}

		static XmlDocument Load(string file)
		{
			var doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		static Def LoadDef(XmlElement el)
		{
			Type baseType = GenTypes.GetTypeInAnyAssembly(el.Name);
			var def = (Def)Fill(Create(el, baseType), el);
			typeof(DefDatabase<>).MakeGenericType(baseType).GetMethod("Add").Invoke(null, new object[] { def });
			return def;
		}

		public static Def GetDef(Type defType, string defName)
		{
			return (Def)typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("GetNamed").Invoke(null, new object[] { defName, true });
		}

		static object Create(XmlElement el, Type type)
		{
			string cls = el.GetAttribute("Class");
			return Activator.CreateInstance(cls.Length > 0 ? GenTypes.GetTypeInAnyAssembly(cls) : type);
		}

		static object Fill(object obj, XmlElement el)
		{
			foreach (XmlElement child in el.ChildNodes.OfType<XmlElement>())
			{
				FieldInfo field = obj.GetType().GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (field == null)
				{
					Log.Error("No field " + child.Name + " in " + obj.GetType().Name);
					continue;
				}
				if (typeof(Def).IsAssignableFrom(field.FieldType))
				{
					object target = obj;
					crossRefs.Add(() => field.SetValue(target, GetDef(field.FieldType, child.InnerText.Trim())));
				}
				else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type item = field.FieldType.GetGenericArguments()[0];
					var list = (System.Collections.IList)Activator.CreateInstance(field.FieldType);
					foreach (XmlElement li in child.ChildNodes.OfType<XmlElement>())
					{
						if (typeof(Def).IsAssignableFrom(item))
						{
							int index = list.Count;
							list.Add(null);
							crossRefs.Add(() => list[index] = GetDef(item, li.InnerText.Trim()));
						}
						else list.Add(ParseValue(item, li));
					}
					field.SetValue(obj, list);
				}
				else field.SetValue(obj, ParseValue(field.FieldType, child));
			}
			return obj;
		}

		static object ParseValue(Type type, XmlElement el)
		{
			string text = el.InnerText.Trim();
			if (type == typeof(Type)) return GenTypes.GetTypeInAnyAssembly(text);
			if (type == typeof(string)) return el.InnerText;
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type.IsPrimitive) return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
			return Fill(Create(el, type), el);
		}
	}

	public class LoadedLanguage
	{
		public Dictionary<string, string> keyedReplacements = new Dictionary<string, string>();
	}

	public static class LanguageDatabase
	{
		public static LoadedLanguage activeLanguage;
	}

	public static class Translator
	{
		public static string Translate(this string key)
		{
			string text;
			if (LanguageDatabase.activeLanguage != null && LanguageDatabase.activeLanguage.keyedReplacements.TryGetValue(key, out text)) return text;
			return key;
		}
	}
}

namespace RimWorld
{
	using Verse;

	public class ThoughtStage
	{
		public string label;
		public float baseMoodEffect;
	}

	public class ThoughtDef : Def
	{
		public Type workerClass;
		public float durationDays;
		public List<ThoughtStage> stages = new List<ThoughtStage>();
		ThoughtWorker worker;

		public ThoughtWorker Worker
		{
			get
			{
				if (worker == null && workerClass != null)
				{
					worker = (ThoughtWorker)Activator.CreateInstance(workerClass);
					worker.def = this;
				}
				return worker;
			}
		}

		public static ThoughtDef Named(string defName) { return DefDatabase<ThoughtDef>.GetNamed(defName); }
	}

	public class TraitDef : Def
	{
		public static TraitDef Named(string defName) { return DefDatabase<TraitDef>.GetNamed(defName); }
	}

	public class FactionDef : Def
	{
		public bool isPlayer;
		public PawnKindDef basicMemberKind;
		public static FactionDef Named(string defName) { return DefDatabase<FactionDef>.GetNamed(defName); }
	}

	public class IncidentDef : Def
	{
		public Type workerClass;
		IncidentWorker worker;

		public IncidentWorker Worker
		{
			get
			{
				if (worker == null)
				{
					worker = (IncidentWorker)Activator.CreateInstance(workerClass);
					worker.def = this;
				}
				return worker;
			}
		}

		public static IncidentDef Named(string defName) { return DefDatabase<IncidentDef>.GetNamed(defName); }
	}

	public class TraderKindDef : Def
	{
		public List<StockGenerator> stockGenerators = new List<StockGenerator>();
		public bool WillTrade(ThingDef td) { return stockGenerators.Any(g => g.HandlesThingDef(td)); }
	}

	[DefOf]
	public static class ThingDefOf
	{
		public static ThingDef Silver;
		public static ThingDef DoorKey;
	}

	[DefOf]
	public static class PawnKindDefOf
	{
		public static PawnKindDef Colonist;
		public static PawnKindDef Slave;
	}

	[DefOf]
	public static class JobDefOf
	{
		public static JobDef HaulToCell;
		public static JobDef Equip;
		public static JobDef AttackMelee;
		public static JobDef PrisonerExecution;
		public static JobDef EscortPrisonerToBed;
		public static JobDef TakeWoundedPrisonerToBed;
		public static JobDef FeedPatient;
		public static JobDef DeliverFood;
		public static JobDef ReleasePrisoner;
		public static JobDef PrisonerFriendlyChat;
	}

	[DefOf]
	public static class BrokenStateDefOf
	{
		public static BrokenStateDef Psychotic;
		public static BrokenStateDef PanicFlee;
	}

	[DefOf]
	public static class DamageDefOf
	{
		public static DamageDef Blunt;
	}

	[DefOf]
	public static class PawnActivityDefOf
	{
		public static PawnActivityDef Moving;
		public static PawnActivityDef Manipulation;
	}

	[DefOf]
	public static class ConceptDefOf
	{
		public static ConceptDef PrisonerTab;
	}
}
