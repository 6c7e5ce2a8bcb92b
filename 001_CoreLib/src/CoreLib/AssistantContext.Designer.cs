using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class AssistantContext
    {
        internal static BaseConfiguration colorInstance;
    }
}
