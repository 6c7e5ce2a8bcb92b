namespace CoreLib
{
    internal sealed class BookmarkHelper
    {
        internal static PageProvider colorInstance;
    }
}
