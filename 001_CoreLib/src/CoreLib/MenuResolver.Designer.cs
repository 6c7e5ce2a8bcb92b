using MetaUI;

namespace CoreLib
{
    internal sealed class MenuResolver
    {
        internal static DatabaseProvider colorInstance;
    }
}
