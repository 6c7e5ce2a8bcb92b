namespace CoreLib
{
    internal sealed class AddinSet
    {
        internal static StoreSet colorInstance;
    }
}
