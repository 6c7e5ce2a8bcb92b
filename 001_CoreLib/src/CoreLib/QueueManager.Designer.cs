using System;

namespace CoreLib
{
    internal sealed class QueueManager
    {
        internal static Action colorInstance;
    }
}
