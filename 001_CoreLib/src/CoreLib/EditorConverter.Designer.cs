using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class EditorConverter
    {
        internal static LayoutInfo colorInstance;
    }
}
