/*
 * A storage building for corpses; slaves that see a human corpse on its cell are disciplined.
 */
using RimWorld;

namespace Slavers
{
	class Building_GibbetCage : Building_Storage
	{
	}
}
