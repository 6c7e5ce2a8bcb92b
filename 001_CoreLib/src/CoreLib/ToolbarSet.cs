/*
 * Casts an object directly to SelectionContext; mismatched types throw InvalidCastException.
 */
using System;

using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class ToolbarSet
    {
        internal static SelectionContext PublishGroup(Object colorInstance)
        {
            return (SelectionContext)colorInstance;
        }
    }
}
