/*
 * Holds one shared static object field, which stays null until it is assigned.
 */
namespace Utils
{
    internal sealed class PartitionLayoutSymbolDictionary
    {
        internal static object colorInstance;
    }
}
