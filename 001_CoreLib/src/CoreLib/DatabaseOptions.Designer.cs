namespace CoreLib
{
    internal sealed class DatabaseOptions
    {
        internal static ResourceSettings colorInstance;
    }
}
