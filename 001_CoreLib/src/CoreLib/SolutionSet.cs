/*
 * Casts an object directly to ConfigEditor; an object of an incompatible type throws
 * InvalidCastException rather than yielding null.
 */
using System;
using System.Runtime.CompilerServices;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SolutionSet
    {
        internal static ConfigEditor PublishGroup(Object colorInstance)
        {
            return (ConfigEditor)colorInstance;
        }
    }
}
