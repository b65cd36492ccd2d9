/*
 * Pays out silver or gold from stacks lying in cells cardinally adjacent to a powered building
 * that also hold a Money_Hopper. MoneyInHopper finds the first such cell that holds both a hopper
 * and a currency stack. TotalValueOfMoneyInHoppers sums the market value of currency in every
 * adjacent cell that holds a hopper. DispenseMoney checks power and that total, then
 * uses up stacks one after another. powerComp is only set in SpawnSetup, so the power-dependent
 * properties need the building spawned first.
 */
using System.Linq;
using System;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using RimWorld;

namespace Slavers
{
	class Building_ATM : Building
	{
		// Time to collect from the ATM
		public static int CollectDuration = 50;

		CompPowerTrader powerComp;

		public bool CanDispenseNow
		{
			get
			{
				if (powerComp.PowerOn)
					return HasMoneyInHopper;
				return false;
			}
		}

		public bool Powered
		{
			get
			{
				return powerComp.PowerOn;
			}
		}

		public bool HasMoneyInHopper
		{
			get
			{
				return MoneyInHopper != null;
			}
		}

		Thing MoneyInHopper
		{
			get
			{
				ThingDef moneyHopper = ThingDef.Named("Money_Hopper");

				// Returns the currency from the first cell that qualifies; if one cell holds
				// several currency stacks, the last one listed is the one returned.
				foreach (IntVec3 cell in GenAdj.CellsAdjacentCardinal(this))
				{
					Thing currency = null;
					Thing hopper = null;
					foreach (Thing thing in Find.ThingGrid.ThingsAt(cell))
					{
						if (thing.def.Equals(ThingDefOf.Silver) || thing.def.Equals(ThingDef.Named("Gold")))
							currency = thing;
						if (thing.def == moneyHopper)
							hopper = thing;
					}
					if (currency != null && hopper != null)
						return currency;
				}

				return null;
			}
		}

		public int TotalValueOfMoneyInHoppers()
		{
			ThingDef moneyHopper = ThingDef.Named("Money_Hopper");
			int moneytotal = 0;
			foreach (IntVec3 cell in GenAdj.CellsAdjacentCardinal(this))
			{
				if (!Find.ThingGrid.ThingsAt(cell).Any(t => t.def == moneyHopper))
					continue;
				foreach (Thing thing in Find.ThingGrid.ThingsAt(cell))
				{
					if (thing.def.Equals(ThingDefOf.Silver) || thing.def.Equals(ThingDef.Named("Gold")))
					{
						// Each stack's value is rounded on its own, e.g. 7 units worth 1 each add
						// 7.
						moneytotal += Mathf.RoundToInt(thing.MarketValue * thing.stackCount);
					}
				}
			}
			return moneytotal;
		}

		public Building AdjacentReachableHopper(Pawn reacher)
		{
			ThingDef moneyHopper = ThingDef.Named("Money_Hopper");
			foreach (IntVec3 cell in GenAdj.CellsAdjacentCardinal(this))
			{
				Building build = cell.GetEdifice();
				// Only the edifice in each cell is checked, and it must be touch-reachable with
				// some danger allowed.
				if (build != null && build.def == moneyHopper && reacher.CanReach(build, PathMode.Touch, Danger.Some))
				{
					return build;
				}
			}

			return null;
		}

		public override void SpawnSetup()
		{
			base.SpawnSetup();
			powerComp = GetComp<CompPowerTrader>();
		}

		public bool DispenseMoney(int amountToPay)
		{
			if (!CanDispenseNow)
				return false;
			if (TotalValueOfMoneyInHoppers() < amountToPay)
				return false;
			Thing money = MoneyInHopper;
			while (true)
			{
				float oneOfTotalOnStack = money.MarketValue * money.stackCount;
				if (oneOfTotalOnStack >= amountToPay)
				{
					// The amount owed is rounded up to whole units, e.g. owing 25 from units worth
					// 2 each takes CeilToInt(12.5) = 13 units.
					int amountToTake = Mathf.CeilToInt(amountToPay / money.MarketValue);
					money.SplitOff(amountToTake);
					def.building.soundDispense.PlayOneShot(base.Position);
					return true;
				}
				// A stack worth less than what is owed is subtracted at its truncated value and
				// destroyed whole, e.g. owing 100 from a stack worth 60 leaves 40 for the next
				// stack.
				amountToPay -= (int)oneOfTotalOnStack;
				money.Destroy();
				money = MoneyInHopper;
				if (money == null)
					return false;
			}
		}

	}
}
