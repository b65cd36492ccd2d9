/*
 * Keeps the tick of a pawn's last payment, saved with the game, and reports the time left until
 * the next payday, one 288000-tick period after lastPaidTick, counting days as 24000 ticks.
 */
using System.Linq;
using Verse;
using Verse.AI;
using RimWorld;
using System;

namespace Slavers
{
	class CompExpectsWages : ThingComp
	{
		public int lastPaidTick = 0;
		
		// 12 days in;
		private static int TICK_FIRST_PAYDAY = 288000;
		
		public override void PostExposeData()
		{
			base.PostExposeData();

			Scribe_Values.LookValue<int>(ref this.lastPaidTick, "lastPaidTick", 0, false);
		}

		public override void PostSpawnSetup()
		{
			// Zero means the value was never set, so a new pawn's first period starts at whichever
			// is later, now or tick 288000.
			if (this.lastPaidTick == 0)
			{
				// have it accrue through the first pay period to avoid immediate payment
				this.lastPaidTick = Math.Max(Find.TickManager.TicksGame, TICK_FIRST_PAYDAY);
			}
		}

		public string TimeToNextPayday()
		{
			double rawdays = (this.lastPaidTick + ThoughtWorker_GetPay.PAY_SATISFIED_DURATION - Find.TickManager.TicksGame) / 24000d;
			if (rawdays <= 0.0)
			{
				return "0 days";
			}
			else
			{
				// Keeps at most one decimal, so 1.04 days prints as "1 day", 0.5 as "0.5 days" and
				// 0.04 as "0 days".
				string formattedValue = String.Format("{0:0.#}", rawdays);
					if (formattedValue.Equals("1"))
					{
						formattedValue = formattedValue + " day";
					}
					else
					{
						formattedValue = formattedValue + " days";
					}
					
					return formattedValue;
			}
		}
	}
}
