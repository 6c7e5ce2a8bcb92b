/*
 * Holds one shared static MemoryDictionary slot, at its default until assigned.
 */
using Newtonsoft.Json;
using Seldevel.Settings;

namespace WebInterface
{
    internal sealed class AspectContextSymbolDictionary
    {
        internal static CoreLib.MemoryDictionary colorInstance;
    }
}
