namespace CoreLib
{
    internal sealed class LineResolver
    {
        internal static EditorManager colorInstance;
    }
}
