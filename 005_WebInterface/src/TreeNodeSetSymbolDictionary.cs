/*
 * Holds one shared static ICollection of strings, null until some code assigns it.
 */
using System.Collections.Generic;
using CoreLib;
using Newtonsoft.Json;
using Utils;

namespace WebInterface
{
    internal sealed class TreeNodeSetSymbolDictionary
    {
        internal static System.Collections.Generic.ICollection<string> colorInstance;
    }
}
