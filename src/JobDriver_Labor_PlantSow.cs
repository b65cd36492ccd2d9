/*
 * Runs the stock sowing job and then adds one closing toil from Toil_GainThought.GainLabored after
 * every base sowing toil.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace Slavers
{
    internal class JobDriver_Labor_PlantSow : JobDriver_PlantSow
    {
        public JobDriver_Labor_PlantSow(Pawn pawn) : base(pawn)
        {
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            var list = base.MakeNewToils();
            // Because Concat chains lazily, this toil runs only after sowing's own toils.
            list = list.Concat(GetLabored());
            return list;
        }

        protected IEnumerable<Toil> GetLabored()
        {
            yield return Toil_GainThought.GainLabored();
        }
    }
}
