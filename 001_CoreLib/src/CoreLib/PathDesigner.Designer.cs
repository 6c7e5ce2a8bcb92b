namespace CoreLib
{
    internal sealed class PathDesigner
    {
        internal static ServerProvider colorInstance;
    }
}
