namespace CoreLib
{
    internal sealed class ImageResolver
    {
        internal static DialogQueue colorInstance;
    }
}
