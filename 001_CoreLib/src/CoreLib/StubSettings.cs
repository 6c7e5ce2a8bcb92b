/*
 * Converts an object to RouteChangedCondition with as, so null or any other type quietly yields
 * null.
 */
using Seldevel.Alerts.Conditions;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class StubSettings
    {
        internal static RouteChangedCondition PublishGroup(object colorInstance)
        {
            return colorInstance as RouteChangedCondition;
        }
    }
}
