/*
 * Lets a thought worker act only outside the periodic thought update: when the stack trace
 * mentions ThoughtInterval it reports Inactive. Otherwise it calls OnGainThought, which subclasses
 * must override because the base throws.
 */
using RimWorld;
using System;
using System.Linq;
using Verse;

namespace Slavers {
    public class NonTickBasedThoughtWorker : ThoughtWorker {
        public override ThoughtState CurrentState(Pawn p) {
            if (Environment.StackTrace.Contains("ThoughtInterval")) {
                return ThoughtState.Inactive;
            }

            return OnGainThought(p);
        }

        public virtual ThoughtState OnGainThought(Pawn p) {
            throw new NotSupportedException("you need to override this ya dingus");
        }
    }

}
