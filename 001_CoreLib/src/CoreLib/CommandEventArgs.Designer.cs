namespace CoreLib
{
    internal sealed class CommandEventArgs
    {
        internal static ServerFactory colorInstance;
    }
}
