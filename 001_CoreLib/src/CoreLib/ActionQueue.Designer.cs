using NGraphics;

namespace CoreLib
{
    internal sealed class ActionQueue
    {
        internal static Brush colorInstance;
    }
}
