/*
 * Adds nothing to IncidentParms, so it carries exactly the same fields.
 */
using RimWorld;
using Verse;

namespace Slavers
{
	public class IncidentParmsSlavers : IncidentParms
	{
	}
}
