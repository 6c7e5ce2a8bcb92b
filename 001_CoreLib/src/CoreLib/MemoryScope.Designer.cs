namespace CoreLib
{
    internal sealed class MemoryScope
    {
        internal static FormCollection colorInstance;
    }
}
