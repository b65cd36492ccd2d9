/*
 * Map component that posts up to three kinds of letter about the settling-in period: an opening
 * notice near game start, a wages warning shortly before TOILED_ACTIVATION_TICK, and a final
 * notice once that tick is reached. After the final notice it stops for good. Checks run only when
 * a countdown expires, every 12000 ticks, and the countdown and both flags are saved.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace Slavers.Other
{
    internal class MapComponent_LaborThoughtsMessage : MapComponent
    {
        private static int TOILED_ACTIVATION_TICK = 576000;
        /// <summary>
        /// The warning window opens 4 × 12000 = 48000 ticks before activation, that is, at tick
        /// 528000.
        /// </summary>
        private static int WAGES_SOON = TOILED_ACTIVATION_TICK - (12000*4);

        public int delay = 0;
        public bool done = false;
        public bool didWagesAlert = false;
        
        public override void MapComponentTick()
        {
            if (done)
                return;

            // The countdown drops by one each map tick. At zero a check runs and delay resets to
            // 12000, so checks are 12000 ticks apart; because delay starts at 0, the first check
            // runs on the first tick.
            delay--;
            if (delay <= 0)
            {
                // The opening letter appears only if a check lands at or before tick 8000, which
                // the first tick of a new game does.
                if (Find.TickManager.TicksGame <= 8000)
                {
                    Find.LetterStack.ReceiveLetter(new Letter("Due to your situation, the slavers will not get too angry with working yet. However, within two months (24 days), they will become very angry with having to work. Ensure you have enough slaves to support the colony before then.\n\nWages will not be paid until the end of the second month (24 days from now).", GameEventType.Good));
                }
                else if (Find.TickManager.TicksGame > WAGES_SOON && Find.TickManager.TicksGame <= TOILED_ACTIVATION_TICK && !didWagesAlert)
                {
                    Find.LetterStack.ReceiveLetter(new Letter("The colonists have been grumbling about wages. Pirates don't stay together for any reason other than silver, and you'll need to start paying soon. The first payday is coming up in a few days, make sure you build an ATM with money hoppers full of gold or silver.", GameEventType.BadNonUrgent));
                    didWagesAlert = true;
                }
                else if (Find.TickManager.TicksGame >= TOILED_ACTIVATION_TICK)
                {
                    Find.LetterStack.ReceiveLetter(new Letter("Two months have passed and the slavers are settling into their old ways. They now expect their needs to be taken care of by slaves and will become very angry if they have to work.", GameEventType.BadNonUrgent));
                    // Once done is set, the early return at the top skips all further work and
                    // delay is no longer reset.
                    done = true;
                    return;
                }

                delay = 12000;
            }
        }

        public override void ExposeData()
        {
            Scribe_Values.LookValue(ref delay, "delay");
            // done and didWagesAlert load as false when they are absent from a save.
            Scribe_Values.LookValue(ref done, "done", false, false);
            Scribe_Values.LookValue(ref didWagesAlert, "didWagesAlert", false, false);
        }
    }
}
