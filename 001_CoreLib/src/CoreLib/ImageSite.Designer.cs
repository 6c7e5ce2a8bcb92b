namespace CoreLib
{
    internal sealed class ImageSite
    {
        internal static AspectContext colorInstance;
    }
}
