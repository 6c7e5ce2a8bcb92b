using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class DialogHelper
    {
        internal static IHostEvents colorInstance;
    }
}
