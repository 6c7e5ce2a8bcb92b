using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class CommandConverter
    {
        internal static MagHubService colorInstance;
    }
}
