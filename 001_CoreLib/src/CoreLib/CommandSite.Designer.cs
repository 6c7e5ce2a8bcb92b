using System;

namespace CoreLib
{
    internal sealed class CommandSite
    {
        internal static OperationCanceledException colorInstance;
    }
}
