namespace CoreLib
{
    internal sealed class ContextOptions
    {
        internal static ToolboxList colorInstance;
    }
}
