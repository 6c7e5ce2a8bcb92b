namespace CoreLib
{
    internal sealed class ConnectionManager
    {
        internal static StreamTable colorInstance;
    }
}
