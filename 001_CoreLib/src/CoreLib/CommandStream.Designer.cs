using Seldevel.Model;

namespace CoreLib
{
    internal sealed class CommandStream
    {
        internal static IHost colorInstance;
    }
}
