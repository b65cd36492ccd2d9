/*
 * Makes a pawn stand idle for 120 ticks and then drops one unit of graffiti filth on the pawn's
 * own cell. The second toil runs its action once and finishes at once.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;
using UnityEngine;

namespace Slavers {
    class JobDriver_MSpawnLitter : JobDriver {
        public JobDriver_MSpawnLitter(Pawn p) : base(p) {

        }


        protected override IEnumerable<Toil> MakeNewToils() {
            yield return Toils_General.Wait(120);

            var toil = new Toil();

            toil.initAction = SpawnLitter;
            toil.defaultCompleteMode = ToilCompleteMode.Instant;

            yield return toil;
        }

        private void SpawnLitter() {
            FilthMaker.MakeFilth(this.pawn.Position, ThingDef.Named("FilthGraffiti"), 1);
        }
    }
}
