/*
 * Returns the runtime type handle of the XmlFileOptionsSymbolDictionary class.
 */
using System;

namespace Utils
{
    internal sealed class DatabaseProviderSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(XmlFileOptionsSymbolDictionary).TypeHandle;
        }
    }
}
