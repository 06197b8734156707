/*
 * Stand-in for the paid Aspose libraries, which are not part of this build. This assembly holds
 * only the Aspose types and members the program calls; whatever would do Aspose's own work throws.
 */
using System;

namespace Aspose
{
    internal static class StandIn
    {
        public static NotSupportedException NotInBuild()
        {
            return new NotSupportedException("Aspose is not part of this build.");
        }
    }
}
