using Seldevel.Model;

namespace CoreLib
{
    internal sealed class DeploymentStack
    {
        internal static ProgressInfo colorInstance;
    }
}
