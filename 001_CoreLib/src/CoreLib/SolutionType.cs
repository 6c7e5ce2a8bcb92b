/*
 * Casts an object directly to DisplaySettingsChangedHandler; an object of an incompatible type
 * throws InvalidCastException.
 */
using System.Runtime.CompilerServices;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SolutionType
    {
        internal static DisplaySettingsChangedHandler PublishGroup(object colorInstance)
        {
            return (DisplaySettingsChangedHandler)colorInstance;
        }
    }
}
