using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class BuilderTree
    {
        internal static Squad colorInstance;
    }
}
