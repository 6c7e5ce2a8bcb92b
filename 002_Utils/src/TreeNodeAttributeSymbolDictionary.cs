/*
 * Holds one shared static FieldInfo array, which stays null until it is assigned.
 */
using System.Reflection;

namespace Utils
{
    internal sealed class TreeNodeAttributeSymbolDictionary
    {
        internal static FieldInfo[] colorInstance;
    }
}
