namespace CoreLib
{
    internal sealed class LineSerializer
    {
        internal static ViewScope[] colorInstance;
    }
}
