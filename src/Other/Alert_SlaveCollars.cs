/*
 * Raises a medium alert that names the first secure prisoner marked for enslavement when no
 * SlaveCollar on the map is unforbidden to the colony.
 */
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;

namespace Slavers.Other
{
	class Alert_SlaveCollars : Alert_Medium
	{
		public override string FullLabel
		{
			get { return "Need slave collars"; }
		}

		public override string FullExplanation
		{
			get { return "One or more prisoners are marked for enslavement, but you have no available slave collars. Make some from leather at a tailor's workbench."; }
		}

		public override AlertReport Report
		{
			get
			{
				foreach (Pawn pawn in Find.ListerPawns.PrisonersOfColony)
				{
					// Only the first matching prisoner matters, because the collar check returns
					// either way; a single unforbidden collar anywhere silences the alert no
					// matter how many prisoners are waiting.
					if (pawn.guest.PrisonerIsSecure && (int)pawn.guest.interactionMode == WorkGiver_SlaverWarden.PRISONER_ENSLAVE)
					{
						foreach (Thing collar in Find.ListerThings.ThingsMatching(ThingRequest.ForDef(ThingDef.Named("SlaveCollar"))))
						{
							if (!collar.IsForbidden(Faction.OfColony))
							{
								return AlertReport.Inactive;
							}
						}

						return AlertReport.CulpritIs(pawn);
					}
				}

				return AlertReport.Inactive;
			}
		}
	}
}
