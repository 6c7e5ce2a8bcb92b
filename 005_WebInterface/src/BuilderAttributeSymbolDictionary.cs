/*
 * Holds one shared static ServerSet slot, at its default until assigned.
 */
using Newtonsoft.Json;
using Seldevel.Settings;

namespace WebInterface
{
    internal sealed class BuilderAttributeSymbolDictionary
    {
        internal static CoreLib.ServerSet colorInstance;
    }
}
