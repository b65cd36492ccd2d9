/*
 * Empty thing component that adds no state or behaviour of its own.
 */
using Verse;

namespace Slavers
{
    public class CompNonTickBasedThoughts : ThingComp
    {
     
    }
    
}
