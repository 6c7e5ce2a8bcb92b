using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class ControlSettings
    {
        internal static ISquad colorInstance;
    }
}
