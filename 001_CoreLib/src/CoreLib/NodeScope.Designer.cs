namespace CoreLib
{
    internal sealed class NodeScope
    {
        internal static DiskInfo colorInstance;
    }
}
