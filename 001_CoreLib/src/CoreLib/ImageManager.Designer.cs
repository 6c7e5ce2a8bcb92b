namespace CoreLib
{
    internal sealed class ImageManager
    {
        internal static MemoryContext colorInstance;
    }
}
