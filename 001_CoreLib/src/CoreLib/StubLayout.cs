/*
 * Casts an object directly to DriveOptions; mismatches throw InvalidCastException.
 */
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class StubLayout
    {
        internal static DriveOptions PublishGroup(object colorInstance)
        {
            return (DriveOptions)colorInstance;
        }
    }
}
