/*
 * Returns the runtime type handle of object (System.Object).
 */
using System;

namespace Utils
{
    internal sealed class BookmarkInfoSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(object).TypeHandle;
        }
    }
}
