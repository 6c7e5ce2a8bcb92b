/*
 * Holds one shared static string slot, null until some code assigns it.
 */
using Newtonsoft.Json;

namespace WebInterface
{
    internal sealed class EmulatorServiceSymbolDictionary
    {
        internal static string colorInstance;
    }
}
