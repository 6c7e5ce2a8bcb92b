using System;

namespace Utils
{
    internal sealed class StoreResolverSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            // Returns the runtime type handle of char.
            return typeof(char).TypeHandle;
        }
    }
}
