namespace CoreLib
{
    internal sealed class MemoryScope
    {
        internal static HostStatDefCollection colorInstance;
    }
}
