namespace CoreLib
{
    internal sealed class AddinSite
    {
        internal static ConfigList colorInstance;
    }
}
