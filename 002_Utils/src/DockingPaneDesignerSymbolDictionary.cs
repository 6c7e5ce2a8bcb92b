/*
 * Returns the runtime type handle of sbyte (System.SByte).
 */
using System;

namespace Utils
{
    internal sealed class DockingPaneDesignerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(sbyte).TypeHandle;
        }
    }
}
