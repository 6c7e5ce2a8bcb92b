using Seldevel.Model;

namespace CoreLib
{
    internal sealed class GroupTree
    {
        internal static IHostStatDef[] colorInstance;
    }
}
