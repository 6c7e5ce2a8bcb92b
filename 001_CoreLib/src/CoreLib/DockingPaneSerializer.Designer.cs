namespace CoreLib
{
    internal sealed class DockingPaneSerializer
    {
        internal static Activator colorInstance;
    }
}
