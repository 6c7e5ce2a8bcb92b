using Seldevel.PacketGenerator;
using System.Collections.Generic;

using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class DeploymentSettings
    {
        internal static List<ProcessEditor> colorInstance;
    }
}
