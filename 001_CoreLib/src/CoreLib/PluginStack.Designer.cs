namespace CoreLib
{
    internal sealed class PluginStack
    {
        internal static MemoryDictionary colorInstance;
    }
}
