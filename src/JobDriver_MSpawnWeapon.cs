/*
 * Makes a pawn wait 300 ticks, then creates a weapon picked by one random roll and adds it to the
 * pawn's equipment.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;
using UnityEngine;
using System;

namespace Slavers {
    class JobDriver_MSpawnWeapon : JobDriver {
        public JobDriver_MSpawnWeapon(Pawn p) : base(p) {

        }

        protected override IEnumerable<Toil> MakeNewToils() {
            yield return Toils_General.Wait(300);

            var toil = new Toil();

            toil.initAction = SpawnWeapon;
            toil.defaultCompleteMode = ToilCompleteMode.Instant;

            yield return toil;
        }

        private void SpawnWeapon() {
            // Rolls below 90 make a steel shiv and the rest make a molotov. For example, 42 gives
            // the shiv and 95 gives the molotov.
            int percentage = Rand.Range(0, 100);

            Thing spawnWep = null;

            if (percentage < 90)
            {
                spawnWep = ThingMaker.MakeThing(ThingDef.Named("MeleeWeapon_Shiv"), ThingDef.Named("Steel"));
            }
            else
            {
                spawnWep = ThingMaker.MakeThing(ThingDef.Named("Weapon_GrenadeMolotov"));
            }

            if (spawnWep != null)
            {
                // The new weapon goes straight into the pawn's equipment and is never spawned on
                // the map here.
                pawn.equipment.AddEquipment((Equipment)spawnWep);
            }
        }
    }
}
