namespace CoreLib
{
    internal sealed class MenuItemInvoker
    {
        internal static BookmarkEventArgs colorInstance;
    }
}
