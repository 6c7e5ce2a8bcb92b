using System.IO;

namespace CoreLib
{
    internal sealed class PaneLoader
    {
        internal static FileStream colorInstance;
    }
}
