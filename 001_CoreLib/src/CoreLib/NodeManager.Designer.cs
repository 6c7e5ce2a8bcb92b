namespace CoreLib
{
    internal sealed class NodeManager
    {
        internal static ContextHelper colorInstance;
    }
}
