/*
 * Walks a pawn around the room of its A target three times. Each round paths to a random cell of
 * that room and then pauses 180 ticks.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;
using UnityEngine;

namespace Slavers {
    class JobDriver_PSeekFreshAir : JobDriver {
        public const TargetIndex TurretTargetIndex = TargetIndex.A;

        public JobDriver_PSeekFreshAir(Pawn p) : base(p) {

        }


        protected override IEnumerable<Toil> MakeNewToils() {
            for (int i = 0; i < 3; i++) {
                Room r = this.TargetA.Thing.GetRoom();
                // Room and cell are picked while the toils are built, not when the toil starts.
                // Because cellA and toil are declared inside the loop, each lambda keeps its own
                // round's values.
                IntVec3 cellA = r.Cells.RandomElement();


                var toil = new Toil();

                toil.initAction = () => {
                    Pawn actor = toil.actor;
                    actor.pather.StartPath(cellA, PathMode.OnSquare);
                };

                toil.defaultCompleteMode = ToilCompleteMode.PatherArrival;

                yield return toil;

                // wait a few sec at spot
                yield return Toils_General.Wait(180);
            }
        }
    }
}
