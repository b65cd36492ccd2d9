// Stand-in for the game: saving and loading a game (the map's things with their comps, and the map
// components) as XML. References are kept by load ID and resolved after everything has loaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using RimWorld;

namespace Verse
{
	public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs }

	public static class Scribe
	{
		public static LoadSaveMode mode;
		public static XmlElement curNode;
		static readonly Dictionary<string, ILoadReferenceable> loaded = new Dictionary<string, ILoadReferenceable>();

		internal static string Read(string label)
		{
			XmlElement el = curNode[label];
			return el == null ? null : el.InnerText;
		}

		internal static void Write(string label, string value)
		{
			XmlElement el = curNode.OwnerDocument.CreateElement(label);
			el.InnerText = value;
			curNode.AppendChild(el);
		}

		internal static ILoadReferenceable Resolve(string id)
		{
			ILoadReferenceable r;
			return id != null && loaded.TryGetValue(id, out r) ? r : null;
		}

		// Things saved inside the current node: the map's things, or what a pawn wears, wields or carries.
		public static void LookThings(List<Thing> list, string label)
		{
			XmlElement parent = curNode;
			if (mode == LoadSaveMode.Saving)
			{
				XmlElement node = parent.OwnerDocument.CreateElement(label);
				parent.AppendChild(node);
				foreach (Thing t in list) Expose(Child(node, t.GetType()), t.ExposeData);
			}
			else if (parent[label] != null)
			{
				int i = 0;
				foreach (XmlElement li in parent[label].ChildNodes)
				{
					curNode = li;
					Thing t = mode == LoadSaveMode.LoadingVars ? ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(Read("def"))) : list[i++];
					Expose(li, t.ExposeData);
					if (mode != LoadSaveMode.LoadingVars) continue;
					loaded[t.GetUniqueLoadID()] = t;
					list.Add(t);
				}
			}
			curNode = parent;
		}

		static void Expose(XmlElement node, Action expose)
		{
			curNode = node;
			expose();
		}

		public static void SaveGame(string path)
		{
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("savegame");
			doc.AppendChild(root);
			mode = LoadSaveMode.Saving;
			curNode = root;
			Map map = Find.Map;
			Write("ticksGame", Find.TickManager.TicksGame.ToString());
			Write("size", map.Size.ToString());
			Write("roofed", string.Join(";", map.roofed));
			LookThings(map.listerThings.AllThings, "things");
			XmlElement comps = doc.CreateElement("components");
			root.AppendChild(comps);
			foreach (MapComponent c in map.components)
				Expose(Child(comps, c.GetType()), c.ExposeData);
			mode = LoadSaveMode.Inactive;
			doc.Save(path);
		}

		static XmlElement Child(XmlElement parent, Type type)
		{
			XmlElement li = parent.OwnerDocument.CreateElement("li");
			li.SetAttribute("Class", type.FullName);
			parent.AppendChild(li);
			return li;
		}

		public static void LoadGame(string path)
		{
			var doc = new XmlDocument();
			doc.Load(path);
			XmlElement root = doc.DocumentElement;
			curNode = root;
			IntVec3 size = IntVec3.FromString(Read("size"));
			Game game = Game.StartNew(size.x, size.z);
			game.tickManager.ticksGameInt = int.Parse(Read("ticksGame"));
			foreach (string c in Read("roofed").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) game.map.roofed.Add(IntVec3.FromString(c));
			loaded.Clear();
			foreach (Faction f in game.factionManager.allFactions) loaded[f.GetUniqueLoadID()] = f;
			mode = LoadSaveMode.LoadingVars;
			var things = new List<Thing>();
			LookThings(things, "things");
			Thing.nextID = loaded.Values.OfType<Thing>().Select(t => t.thingIDNumber).DefaultIfEmpty(0).Max() + 1;
			var comps = root["components"].ChildNodes.OfType<XmlElement>().Select(li =>
				new KeyValuePair<MapComponent, XmlElement>(game.map.components.First(c => c.GetType().FullName == li.GetAttribute("Class")), li)).ToList();
			foreach (var kv in comps) Expose(kv.Value, kv.Key.ExposeData);
			mode = LoadSaveMode.ResolvingCrossRefs;
			curNode = root;
			LookThings(things, "things");
			foreach (var kv in comps) Expose(kv.Value, kv.Key.ExposeData);
			mode = LoadSaveMode.Inactive;
			foreach (Thing t in things) GenSpawn.Spawn(t, t.Position);
		}
	}

	public static class Scribe_Values
	{
		public static void LookValue<T>(ref T value, string label, T defaultValue = default(T), bool forceSave = false)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				// Writes every non-null value, so one equal to its default is still saved, and
				// forceSave is ignored; the game's LookValue skips a value equal to its default
				// unless forceSave is set.
				if (value != null) Scribe.Write(label, Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				string text = Scribe.Read(label);
				if (text == null) value = defaultValue;
				else if (typeof(T).IsEnum) value = (T)Enum.Parse(typeof(T), text);
				else if (typeof(T) == typeof(IntVec3)) value = (T)(object)IntVec3.FromString(text);
				else value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
			}
		}
	}

	public static class Scribe_References
	{
		public static void LookReference<T>(ref T refee, string label) where T : class, ILoadReferenceable
		{
			if (Scribe.mode == LoadSaveMode.Saving && refee != null) Scribe.Write(label, refee.GetUniqueLoadID());
			else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs) refee = Scribe.Resolve(Scribe.Read(label)) as T;
		}
	}

	public static class Scribe_Defs
	{
		public static void LookDef<T>(ref T value, string label) where T : Def
		{
			if (Scribe.mode == LoadSaveMode.Saving && value != null) Scribe.Write(label, value.defName);
			else if (Scribe.mode == LoadSaveMode.LoadingVars) value = DefDatabase<T>.GetNamed(Scribe.Read(label), false);
		}
	}
}
