/*
 * Returns the runtime type handle of bool (System.Boolean).
 */
using System;

namespace Utils
{
    internal sealed class DockingPaneCollectionSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(bool).TypeHandle;
        }
    }
}
