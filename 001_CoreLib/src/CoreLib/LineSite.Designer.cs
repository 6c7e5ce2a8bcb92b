namespace CoreLib
{
    internal sealed class LineSite
    {
        internal static StoreScope colorInstance;
    }
}
