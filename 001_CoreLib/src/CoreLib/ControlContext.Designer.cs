namespace CoreLib
{
    internal sealed class ControlContext
    {
        internal static PathStack colorInstance;
    }
}
