/*
 * Holds one shared static MemoryStream field, which stays null until it is assigned.
 */
using System.IO;

namespace Utils
{
    internal sealed class PaneManagerSymbolDictionary
    {
        internal static MemoryStream colorInstance;
    }
}
