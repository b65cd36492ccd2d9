using RimWorld;
using System;
using System.Diagnostics;
using System.Linq;
using Verse;

namespace Slavers {
    public class NonTickBasedThoughtWorker : ThoughtWorker {
        public override ThoughtState CurrentState(Pawn p) {
            var st = Environment.StackTrace;
            var contains = st.Contains("ThoughtInterval");
            if (contains) {
                var frame = new StackFrame();
                return ThoughtState.Inactive;
            }

            return OnGainThought(p);
        }

        public virtual ThoughtState OnGainThought(Pawn p) {
            throw new NotSupportedException("you need to override this ya dingus");
        }
    }

}
