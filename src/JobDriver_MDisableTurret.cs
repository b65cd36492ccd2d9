/*
 * Walks a pawn onto the target turret's own cell and waits 60 ticks. Then it sets both PowerOn and
 * DesirePowerOn false on the turret's CompPowerTrader. The job fails if the turret is burning.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers
{
	internal class JobDriver_MDisableTurret : JobDriver
	{
		public JobDriver_MDisableTurret(Pawn p) : base(p)
		{
		}

		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnBurningImmobile(TargetIndex.A);
			yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.OnCell);
			yield return Toils_General.Wait(60);
			Toil DisableTurret = new Toil();
			DisableTurret.initAction = delegate()
			{
				Building building = (Building)DisableTurret.actor.CurJob.GetTarget(TargetIndex.A).Thing;
				building.GetComp<CompPowerTrader>().PowerOn = false;
				building.GetComp<CompPowerTrader>().DesirePowerOn = false;
			};
			DisableTurret.defaultCompleteMode = ToilCompleteMode.Instant;
			yield return DisableTurret;
			yield break;
		}

		public const TargetIndex TurretTargetIndex = TargetIndex.A;
	}
}
