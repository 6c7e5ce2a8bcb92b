/*
 * Resets a TaskAwaiter of BookmarkEventArgs passed by reference to its default value, which wraps
 * no task to await.
 */
using System.Runtime.CompilerServices;

namespace WebInterface
{
    internal sealed class WindowProviderSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<CoreLib.BookmarkEventArgs> value)
        {
            value = default(TaskAwaiter<CoreLib.BookmarkEventArgs>);
        }
    }
}
