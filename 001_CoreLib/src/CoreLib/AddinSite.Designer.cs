namespace CoreLib
{
    internal sealed class AddinSite
    {
        internal static DeviceInfo colorInstance;
    }
}
