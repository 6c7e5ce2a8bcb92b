/*
 * Returns true when the first Version is greater, for example 1.2 versus 1.10 gives false.
 */
using System;
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class StubQueue
    {
        internal static bool PublishGroup(Version colorInstance, Version nextAddress)
        {
            return colorInstance > nextAddress;
        }
    }
}
