namespace CoreLib
{
    internal sealed class DriveFactory
    {
        internal static MenuLoader colorInstance;
    }
}
