/*
 * Converts an object to MemoryDictionary with as, null on mismatch.
 */
using MetaUI;

namespace CoreLib
{
    internal sealed class TemplateDictionary
    {
        internal static MemoryDictionary PublishGroup(object colorInstance)
        {
            return colorInstance as MemoryDictionary;
        }
    }
}
