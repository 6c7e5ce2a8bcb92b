/*
 * Casts an object to Exception; non-exceptions throw InvalidCastException, null stays null.
 */
using System;

namespace CoreLib
{
    internal sealed class ToolbarAttribute
    {
        internal static Exception PublishGroup(object colorInstance)
        {
            return (Exception)colorInstance;
        }
    }
}
