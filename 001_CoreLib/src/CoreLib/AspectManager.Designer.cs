namespace CoreLib
{
    internal sealed class AspectManager
    {
        internal static SelectionDictionary colorInstance;
    }
}
