
namespace CoreLib
{
    internal sealed class DeploymentTable
    {
        internal static ProcessEditor colorInstance;
    }
}
