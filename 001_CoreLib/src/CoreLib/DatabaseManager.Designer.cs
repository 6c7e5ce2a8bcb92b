using System.Reflection;

namespace CoreLib
{
    internal sealed class DatabaseManager
    {
        internal static PropertyInfo colorInstance;
    }
}
