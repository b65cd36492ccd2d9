/*
 * Builds instant toils that add mood thoughts to the pawn running the job. One adds a given
 * thought. The other adds Labored until the pawn holds five or more Labored thoughts and the game
 * has passed tick 576000; it then sets each Labored thought's age to 99999999 and adds Toiled
 * instead.
 */
using System;
using System.Linq;
using Verse;
using Verse.AI;
using RimWorld;
using System.Runtime;
using UnityEngine;

namespace Slavers
{
	class Toil_GainThought
	{
		private static int MAX_LABORED_THOUGHTS = 5;
		private static int TOILED_ACTIVATION_TICK = 576000;

		public static Toil GainThought(ThoughtDef toGain)
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Pawn actor = toil.actor;
				actor.needs.mood.thoughts.TryGainThought(toGain);
			};
			toil.defaultCompleteMode = ToilCompleteMode.Instant;
			return toil;
		}

		public static Toil GainLabored()
		{
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Pawn actor = toil.actor;
				int laboredThoughts = Enumerable.Count(actor.needs.mood.thoughts.ThoughtsOfDef(ThoughtDef.Named("Labored")));
				// Both conditions must hold, so before tick 576000 a pawn keeps gaining Labored
				// however many it already has.
				if (laboredThoughts >= MAX_LABORED_THOUGHTS && Find.TickManager.TicksGame >= TOILED_ACTIVATION_TICK)
				{
					foreach (Thought thought in actor.needs.mood.thoughts.ThoughtsOfDef(ThoughtDef.Named("Labored")))
					{
						thought.age = 99999999;
					}
					actor.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("Toiled"));
				}
				else
				{
					actor.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("Labored"));
				}
			};
			toil.defaultCompleteMode = ToilCompleteMode.Instant;
			return toil;
		}
	}
}
