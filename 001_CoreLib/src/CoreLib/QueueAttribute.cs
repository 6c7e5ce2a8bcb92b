/*
 * Casts an object directly to DeploymentFactory; an object of an incompatible type throws
 * InvalidCastException.
 */
using Seldevel.PacketGenerator;
using Seldevel.Utils;
using Utils;

namespace CoreLib
{
    internal sealed class QueueAttribute
    {
        internal static DeploymentFactory PublishGroup(object colorInstance)
        {
            return (DeploymentFactory)colorInstance;
        }
    }
}
