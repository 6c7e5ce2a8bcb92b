/*
 * Returns true when the first DateTime is strictly later than the second; equal values give false.
 */
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class RegistryType
    {
        internal static bool PublishGroup(System.DateTime colorInstance, System.DateTime nextAddress)
        {
            return colorInstance > nextAddress;
        }
    }
}
