/*
 * Holds one shared static MemoryStream reference, null until code assigns it.
 */
using System.IO;

namespace WebInterface
{
    internal sealed class PaneResolverSymbolDictionary
    {
        internal static MemoryStream colorInstance;
    }
}
