namespace CoreLib
{
    internal sealed class PackageScope
    {
        internal static string colorInstance;
    }
}
