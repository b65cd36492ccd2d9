// Stand-in for the game: thoughts, thought workers, the thought interval and traits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
	public struct ThoughtState
	{
		public bool Active;
		public int StageIndex;
		public static ThoughtState Inactive { get { return new ThoughtState(); } }
		public static ThoughtState ActiveDefault { get { return ActiveAtStage(0); } }
		public static ThoughtState ActiveAtStage(int stage) { return new ThoughtState { Active = true, StageIndex = stage }; }
	}

	public abstract class ThoughtWorker
	{
		public ThoughtDef def;
		public abstract ThoughtState CurrentState(Pawn p);
	}

	public class Thought
	{
		public ThoughtDef def;
		public int age;
		public int CurStageIndex;
		public bool situational;
	}

	public class ThoughtHandler
	{
		readonly Pawn pawn;
		public readonly List<Thought> thoughts = new List<Thought>();
		public ThoughtHandler(Pawn p) { pawn = p; }

		public IEnumerable<ThoughtDef> DistinctThoughtDefs { get { return thoughts.Select(t => t.def).Distinct().ToList(); } }
		public IEnumerable<Thought> ThoughtsOfDef(ThoughtDef def) { return thoughts.Where(t => t.def == def).ToList(); }

		public void TryGainThought(ThoughtDef def)
		{
			if (def.Worker != null && !def.Worker.CurrentState(pawn).Active) return;
			// Adds another copy each call, with no limit; the game caps copies of one thought def
			// at that def's stack limit.
			thoughts.Add(new Thought { def = def });
		}

		// Keeps one situational thought per active worker-backed def, and ages memories.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ThoughtInterval()
		{
			foreach (ThoughtDef def in DefDatabase<ThoughtDef>.AllDefs.Where(d => d.workerClass != null).ToList())
			{
				ThoughtState state = def.Worker.CurrentState(pawn);
				Thought cur = thoughts.FirstOrDefault(t => t.def == def && t.situational);
				if (!state.Active)
				{
					thoughts.Remove(cur);
					continue;
				}
				if (cur == null) thoughts.Add(cur = new Thought { def = def, situational = true });
				cur.CurStageIndex = state.StageIndex;
			}
			foreach (Thought t in thoughts.Where(t => !t.situational)) t.age += TickManager.ThoughtIntervalTicks;
			thoughts.RemoveAll(t => !t.situational && t.age > t.def.durationDays * 24000f);
		}
	}

	public class ThoughtWorker_CabinFever : ThoughtWorker
	{
		public const int TicksIndoorsForFever = 60000;

		public override ThoughtState CurrentState(Pawn p)
		{
			Room room = p.GetRoom();
			if (room == null || room.PsychologicallyOutdoors) p.mindState.lastOutdoorsTick = Find.TickManager.TicksGame;
			return Find.TickManager.TicksGame - p.mindState.lastOutdoorsTick > TicksIndoorsForFever ? ThoughtState.ActiveDefault : ThoughtState.Inactive;
		}
	}

	public static class ThoughtUtility
	{
		public static void GiveThoughtsForPrisonerExecuted(Pawn victim)
		{
			foreach (Pawn p in Find.ListerPawns.FreeColonists.Where(p => p != victim).ToList())
				p.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("KnowPrisonerExecuted"));
		}
	}

	public class Trait
	{
		public TraitDef def;
		public Trait(TraitDef def) { this.def = def; }
	}

	public class TraitSet
	{
		public List<Trait> allTraits = new List<Trait>();
		public bool HasTrait(TraitDef def) { return allTraits.Any(t => t.def == def); }
		public void GainTrait(Trait t) { allTraits.Add(t); }
	}

	[Flags]
	public enum WorkTags { None = 0, Violent = 1 }

	public class Pawn_StoryTracker
	{
		public TraitSet traits = new TraitSet();
		public WorkTags disabledWorkTags;
		public bool WorkTagIsDisabled(WorkTags w) { return (disabledWorkTags & w) != 0; }
	}
}
