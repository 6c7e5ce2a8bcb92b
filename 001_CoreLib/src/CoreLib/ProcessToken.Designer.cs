using Seldevel.Model;

namespace CoreLib
{
    internal sealed class ProcessToken
    {
        internal static IComment colorInstance;
    }
}
