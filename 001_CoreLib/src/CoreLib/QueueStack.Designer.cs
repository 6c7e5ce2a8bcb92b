using System;

namespace CoreLib
{
    internal sealed class QueueStack
    {
        internal static Action<Exception> colorInstance;
    }
}
