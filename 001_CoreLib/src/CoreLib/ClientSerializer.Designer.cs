using SQLitePCL;

namespace CoreLib
{
    internal sealed class ClientSerializer
    {
        internal static ISQLite3Provider colorInstance;
    }
}
