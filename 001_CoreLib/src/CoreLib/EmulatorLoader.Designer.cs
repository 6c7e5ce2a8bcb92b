using Seldevel.Model;

namespace CoreLib
{
    internal sealed class EmulatorLoader
    {
        internal static IProgressInfo colorInstance;
    }
}
