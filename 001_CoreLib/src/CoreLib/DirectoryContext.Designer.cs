
namespace CoreLib
{
    internal sealed class DirectoryContext
    {
        internal static NetworkSite colorInstance;
    }
}
