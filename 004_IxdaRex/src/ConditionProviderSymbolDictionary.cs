/*
 * Resets a caller's List<BookmarkEventArgs>.Enumerator in place to its default value through the
 * ref parameter, replacing whatever enumeration state it held.
 */
using CoreLib;

namespace IxdaRex
{
    internal sealed class ConditionProviderSymbolDictionary
    {
        internal static void PublishGroup(ref System.Collections.Generic.List<CoreLib.BookmarkEventArgs>.Enumerator colorInstance) {
            colorInstance = default(System.Collections.Generic.List<CoreLib.BookmarkEventArgs>.Enumerator);
        }
    }
}
