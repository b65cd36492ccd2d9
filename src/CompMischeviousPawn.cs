/*
 * Holds a pawn's misbehaviour and discipline state, all saved in PostExposeData. Discipline is
 * kept as undisciplinedAfterTick: SetDisciplined only ever moves it later and clears a slacking
 * broken state, while isDisciplined and the duration string compare the current tick against it.
 * The Calc...Bonus methods score the pawn's situation: members of its original faction in the same
 * room, a missing collar, a weapon, and a room that touches the map edge. UnEnslavePawn restores
 * the faction and pawn kind saved in CompSlavers, clears them, and can make a pawn that does not
 * belong to the colony panic and flee.
 */
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;
using System;

namespace Slavers
{
	class CompMischeviousPawn : ThingComp
	{
		/// <summary>
		/// Tick counts; DISCIPLINE_DAY is also the divisor that turns ticks into days.
		/// </summary>
		public static int DISCIPLINE_DAY = 24000;
		public static int DISCIPLINE_HALFDAY = 12000;
		public static int QUARTER_DAY = 6000;
		
		public bool isDisciplined(int ticksNow)
		{
			if(ticksNow < undisciplinedAfterTick)
			{
				return true;
			}
			return false;
		}

		public string getDisciplinedDurationString(long ticksNow)
		{
			if (ticksNow >= undisciplinedAfterTick)
			{
				return "0s";
			}
			// e.g. 36000 ticks remaining gives 1.5, shown as "1.5 days".
			double rawdays = ((double)undisciplinedAfterTick - ticksNow) / DISCIPLINE_DAY;
			string formattedValue = String.Format("{0:0.#}", rawdays);
			if (formattedValue.Equals("1"))
			{
				formattedValue = formattedValue + " day";
			}
			else
			{
				formattedValue = formattedValue + " days";
			}

			return formattedValue;
		}
		
		public void SetDisciplined(int tick, string reason)
		{
			// tick is a duration counted from now, not an absolute tick.
			int targetTime = Find.TickManager.TicksGame + tick;
			// A discipline period that ends before the current one leaves both the end tick and
			// the reason unchanged.
			if (targetTime > this.undisciplinedAfterTick)
			{
				// end the slacking mental state now that they are disciplined
				Pawn pawn = this.parent as Pawn;
				if (pawn != null)
				{
					if (pawn.mindState.broken.CurStateDef == DefDatabase<BrokenStateDef>.GetNamed("slacking"))
					{
						pawn.mindState.broken.Reset();
					}
				}
				this.undisciplinedAfterTick = targetTime;
				this.disciplinedReason = reason;
			}
		}
		
		public int CalcFactionPrisonerBonus(Pawn p)
		{
			int num = 0;
			Room room = p.GetRoom();
			// Scores zero for a pawn in no room, a pawn without a faction, or a pawn in a huge
			// room.
			if (room == null || p.Faction == null || room.IsHuge)
			{
				return 0;
			}
			CompSlavers cs = p.GetComp<CompSlavers>();
			if (cs.originalFaction == null)
			{
				return 0;
			}
			Faction originalFaction = cs.originalFaction;
			foreach (Thing current in room.AllContainedThings)
			{
				Pawn pawn = current as Pawn;
				if (pawn != null)
				{
					if (pawn.Faction != null && pawn.Faction == originalFaction)
					{
						num++;
					}
				}
			}
			// One point for every three matching pawns, rounded down, e.g. 7 pawns give 2.
			return Mathf.FloorToInt(num / 3f);
		}

		public int CalcNoCollarBonus(Pawn p)
		{
			foreach (Thing current in p.apparel.WornApparel)
			{
				if (current.def == ThingDef.Named("SlaveCollar"))
				{
					return 0;
				}
			}
			// 25 when no worn item is a SlaveCollar, otherwise 0.
			return 25;
		}

		public int CalcArmedBonus(Pawn p)
		{
			// A primary whose main verb shoots scores 25, any other primary 10, and no primary 0.
			if (p.equipment.Primary != null && p.equipment.Primary.verbTracker.PrimaryVerb is Verb_Shoot)
			{
				return 25;
			}
			if (p.equipment.Primary != null)
			{
				return 10;
			}
			return 0;
		}

		internal int CalcOutsideBonus(Pawn pawn)
		{
			// A room that touches the map edge counts as outside and scores 10.
			if (pawn.GetRoom() != null && pawn.GetRoom().TouchesMapEdge)
			{
				return 10;
			}
			return 0;
		}

		public int lastMischeviousTickCheck = 0;
		public int chanceForMischeif = 0;
		/// <summary>
		/// Discipline ends at this tick; at zero, isDisciplined is false for every non-negative
		/// tick.
		/// </summary>
		public int undisciplinedAfterTick = 0;
		public int lastMischeifEventTimestamp = 0;
		public string disciplinedReason = null;
		public int originalEnslavementDate = 0;

		public SLAVE_INTERACTIONS interactionMode = SLAVE_INTERACTIONS.NONE;
		public int lastGuardInteractionTime = 0;

		/// <summary>
		/// Display text for each interaction mode, with "unknown" for any value that has no case.
		/// </summary>
		public static string GetLabel(SLAVE_INTERACTIONS si)
		{
			switch (si)
			{
				case SLAVE_INTERACTIONS.NONE:
					return "No interaction";
				case SLAVE_INTERACTIONS.BEATING:
					return "Beating";
				case SLAVE_INTERACTIONS.EXECUTION:
					return "Execution";
				case SLAVE_INTERACTIONS.FREEDOM:
					return "Release";
			}
			return "unknown";
		}

		public override void PostExposeData()
		{
			base.PostExposeData();

			Scribe_Values.LookValue<int>(ref this.lastMischeviousTickCheck, "lastMischeviousTickCheck", 0, false);
			Scribe_Values.LookValue<int>(ref this.chanceForMischeif, "chanceForMischeif", 0, false);
			Scribe_Values.LookValue<int>(ref this.undisciplinedAfterTick, "undisciplinedAfterTick", 0, false);
			Scribe_Values.LookValue<int>(ref this.lastMischeifEventTimestamp, "lastMischeifEventTimestamp", 0, false);
			Scribe_Values.LookValue<string>(ref this.disciplinedReason, "disciplinedReason", null, false);
			Scribe_Values.LookValue<SLAVE_INTERACTIONS>(ref this.interactionMode, "interactionMode", SLAVE_INTERACTIONS.NONE, false);
			Scribe_Values.LookValue<int>(ref this.lastGuardInteractionTime, "lastGuardInteractionTime", 0, false);
			Scribe_Values.LookValue<int>(ref this.originalEnslavementDate, "originalEnslavementDate", 0, false);
		}

		public override void PostSpawnSetup()
		{
			// Zero marks a new comp, so the check clock starts at spawn time; a loaded nonzero
			// value is kept.
			if (this.lastMischeviousTickCheck == 0)
			{
				this.lastMischeviousTickCheck = Find.TickManager.TicksGame;
			}
		}

		public void UnEnslavePawn(Pawn pawn, bool doPanicFlee = true, bool ignoreNotSlave = false)
		{
			// Logs an error and does nothing for non-slaves unless ignoreNotSlave is set.
			if (pawn.kindDef != PawnKindDefOf.Slave && !ignoreNotSlave)
			{
				Log.Error("Tried to un-enslave a non-slave: " + pawn.Name);
				return;
			}
			
			if(pawn.JailerFaction != null)
			{
				pawn.SetJailerFaction(null);
			}

			CompSlavers cs = pawn.GetComp<CompSlavers>();
			if (cs != null)
			{
				if (cs.originalFaction != null)
				{		
					pawn.SetFaction( cs.originalFaction );
				}
				if (cs.originalPawnKind != null)
				{
					pawn.kindDef = cs.originalPawnKind;
				}
				// Clearing after the restore means a repeat call finds both null and changes
				// neither faction nor kind.
				cs.originalFaction = null;
				cs.originalPawnKind = null;
			}
			else
			{
				Log.Error("Tried to un-enslave pawn with no CompSlavers; " + pawn.Name);
				return;
			}

			// pawns that don't belong to the colony panic and flee
			if (doPanicFlee && pawn.Faction != Faction.OfColony )
			{
				// Runs after the faction is restored, so it tests the restored faction; a pawn
				// with no saved faction keeps its current one.
				pawn.mindState.broken.StartBrokenState(BrokenStateDefOf.PanicFlee);
			}
		}

	}
}
