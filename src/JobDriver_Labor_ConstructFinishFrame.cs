/*
 * Finishes a construction frame the way the base job does, then adds one toil from
 * Toil_GainThought.GainLabored after all the base toils.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	class JobDriver_Labor_ConstructFinishFrame : JobDriver_ConstructFinishFrame
	{
		public JobDriver_Labor_ConstructFinishFrame(Pawn pawn) : base(pawn)
		{
		}

		protected override IEnumerable<Toil> MakeNewToils()
		{
			var v = base.MakeNewToils();
			v = v.Concat(GetLabored()); 
			return v;
		}

		protected IEnumerable<Toil> GetLabored()
		{
			yield return Toil_GainThought.GainLabored();
		}
	}
}
