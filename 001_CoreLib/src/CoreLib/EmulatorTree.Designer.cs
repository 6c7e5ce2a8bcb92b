using System;

namespace CoreLib
{
    internal sealed class EmulatorTree
    {
        internal static AggregateException colorInstance;
    }
}
