using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class DriveService
    {
        internal static IEnumerable<ViewScope> colorInstance;
    }
}
