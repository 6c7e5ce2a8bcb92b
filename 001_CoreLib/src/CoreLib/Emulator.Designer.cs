using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class Emulator
    {
        internal static ICollector colorInstance;
    }
}
