// Stand-in for the engine and the game's screens: nothing is rendered. What is drawn is recorded as
// text in GUI.Drawn, and input is simulated: GUI.Click names the control to click on the next draw,
// GUI.Typed is typed into the next text field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
	public static class Mathf
	{
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public float yMax { get { return y + height; } }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }

	public class GUIStyle
	{
		public TextAnchor alignment;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { alignment = other.alignment; }
	}

	public static class GUI
	{
		public static readonly List<string> Drawn = new List<string>();
		public static string Click;
		public static string Typed;
		public static Color contentColor = new Color(1, 1, 1, 1);

		public static void Label(Rect r, string text) { Drawn.Add(text); }
		public static void Label(Rect r, string text, GUIStyle style) { Drawn.Add(text); }
		public static void BeginGroup(Rect r) { }
		public static void EndGroup() { }

		public static bool Clicked(string label, string shownAs = null)
		{
			Drawn.Add(shownAs ?? label);
			if (Click != label) return false;
			Click = null;
			return true;
		}
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect r) { }
		public static void EndArea() { }
	}

	public static class Debug
	{
		public static void Log(object o) { Verse.Log.Message(o.ToString()); }
	}

	public class Object
	{
		/// <summary>
		/// Takes a component out of the update list at once; Unity delays the actual destruction
		/// until after the current Update loop.
		/// </summary>
		public static void Destroy(Object o) { if (o is GameObject) ((GameObject)o).components.ForEach(Destroy); else MonoBehaviour.live.Remove(o as MonoBehaviour); }
	}

	public class Component : Object
	{
		public GameObject gameObject;
	}

	public class MonoBehaviour : Component
	{
		internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

		public static void RunFrame()
		{
			// Only Update is called; Unity also calls Awake, OnEnable and Start, and the other
			// frame callbacks.
			foreach (MonoBehaviour b in live.ToList())
			{
				MethodInfo update = b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (update != null) update.Invoke(b, null);
			}
		}
	}

	public class GameObject : Object
	{
		public readonly List<Component> components = new List<Component>();

		public T AddComponent<T>() where T : Component, new()
		{
			// No Awake or OnEnable runs here, unlike Unity's AddComponent, which runs Awake on the
			// new component.
			var c = new T { gameObject = this };
			components.Add(c);
			if (c is MonoBehaviour) MonoBehaviour.live.Add(c as MonoBehaviour);
			return c;
		}
	}
}

namespace Verse
{
	using RimWorld;

	public enum GameFont { Tiny, Small, Medium }

	public static class Text
	{
		public static GameFont Font;
		/// <summary>
		/// Ignores Font and returns a new default style on each call, while the game's style
		/// depends on the current font.
		/// </summary>
		public static GUIStyle CurFontStyle { get { return new GUIStyle(); } }
	}

	public static class Widgets
	{
		public static void Label(Rect r, string text) { GUI.Label(r, text); }
		public static bool TextButton(Rect r, string label) { return GUI.Clicked(label); }
		public static bool LabelRadioButton(Rect r, string label, bool chosen) { return GUI.Clicked(label, label + (chosen ? " (x)" : " ( )")); }

		public static void LabelCheckbox(Rect r, string label, ref bool checkOn, bool disabled = false)
		{
			if (GUI.Clicked(label, label + (checkOn ? " [x]" : " [ ]")) && !disabled) checkOn = !checkOn;
		}

		public static string TextField(Rect r, string text)
		{
			if (GUI.Typed != null)
			{
				text = GUI.Typed;
				GUI.Typed = null;
			}
			GUI.Drawn.Add(text);
			return text;
		}

		public static void DrawMenuSection(Rect r, bool drawTop) { }
		public static void DrawLineHorizontal(float x, float y, float length) { }
	}

	public static class GenUI
	{
		public static Rect ContractedBy(this Rect r, float margin) { return new Rect(r.x + margin, r.y + margin, r.width - 2 * margin, r.height - 2 * margin); }
		public static Rect GetInnerRect(Rect r) { return r.ContractedBy(5f); }
		public static string ToStringPercent(this float f) { return (f * 100f).ToString("F0") + "%"; }

		public static void AbsorbAllInput()
		{
			GUI.Click = null;
			GUI.Typed = null;
		}
	}

	public abstract class ITab
	{
		static readonly Dictionary<Type, ITab> shared = new Dictionary<Type, ITab>();
		public Vector2 size;
		public string labelKey;

		public static ITab GetSharedInstance(Type t)
		{
			ITab tab;
			if (!shared.TryGetValue(t, out tab)) shared[t] = tab = (ITab)Activator.CreateInstance(t);
			return tab;
		}

		public Thing SelThing { get { return Find.Selector.SingleSelectedThing; } }
		public Pawn SelPawn { get { return SelThing as Pawn; } }
		public virtual bool IsVisible { get { return true; } }
		protected abstract void FillTab();
		public void DoTabGUI() { FillTab(); }
	}

	public class Selector
	{
		public Thing SingleSelectedThing;
		public void Select(Thing t) { SingleSelectedThing = t; }
	}

	public class FloatMenuOption
	{
		public string label;
		public Action action;
		public FloatMenuOption(string label, Action action) { this.label = label; this.action = action; }
		public void Chosen() { if (action != null) action(); }
	}

	public abstract class Layer { }

	public class Layer_FloatMenu : Layer
	{
		public List<FloatMenuOption> options;
		public Layer_FloatMenu(List<FloatMenuOption> options, bool vanishIfMouseDistant) { this.options = options; }
	}

	public class LayerStack
	{
		public readonly List<Layer> layers = new List<Layer>();
		public void Add(Layer l) { layers.Add(l); }
	}
}

namespace RimWorld
{
	using Verse;

	public class ITab_Pawn_Character : ITab
	{
		protected override void FillTab()
		{
			Widgets.Label(new Rect(0, 0, 300, 30), SelPawn.Name);
			foreach (SkillRecord sr in SelPawn.skills.skills) Widgets.Label(new Rect(0, 0, 200, 20), sr.def.defName + ": " + sr.level);
		}
	}

	public abstract class ITab_Pawn_Prisoner : ITab
	{
		public override bool IsVisible { get { return SelPawn.IsPrisonerOfColony; } }
	}
}
