using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class EmulatorScope
    {
        internal static ProjectManager colorInstance;
    }
}
