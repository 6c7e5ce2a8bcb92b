/*
 * Converts an object to MenuLoader with as, giving null on mismatch.
 */
using System;

namespace CoreLib
{
    internal sealed class ProcessOptions
    {
        internal static MenuLoader PublishGroup(Object colorInstance)
        {
            return colorInstance as MenuLoader;
        }
    }
}
