namespace CoreLib
{
    internal sealed class BitmapSettings
    {
        internal static ProcessEditor[] colorInstance;
    }
}
