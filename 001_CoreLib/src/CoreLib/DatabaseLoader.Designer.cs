namespace CoreLib
{
    internal sealed class DatabaseLoader
    {
        internal static PartitionSite colorInstance;
    }
}
