namespace CoreLib
{
    internal sealed class DialogSite
    {
        internal static object[] colorInstance;
    }
}
