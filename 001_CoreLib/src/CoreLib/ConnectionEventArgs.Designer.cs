using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ConnectionEventArgs
    {
        internal static List<DirectoryType> colorInstance;
    }
}
