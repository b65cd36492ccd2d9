/*
 * Runs the base prisoner-release toils and then one more toil that un-enslaves target A. Concat
 * adds it lazily, so it only runs after every base toil.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	class JobDriver_ReleaseSlave : JobDriver_ReleasePrisoner
	{
		public JobDriver_ReleaseSlave(Pawn pawn) : base(pawn)
		{
		}

		// We use Linq to add it to the end of the normal toils
		protected override IEnumerable<Toil> MakeNewToils()
		{
			var v = base.MakeNewToils();
			v = v.Concat(GetUnEnslave(pawn)); 
			return v;
		}

		// Un enslave this motherfucker
		protected IEnumerable<Toil> GetUnEnslave(Pawn p)
		{
			// Acts on TargetA and not on the p argument, so the released pawn is un-enslaved and
			// not the worker.
			yield return Toil_EnslavePrisoner.UnEnslavePrisoner((Pawn)( this.TargetA.Thing ));
		}
	}
}
