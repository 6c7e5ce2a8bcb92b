/*
 * Subtracts right from left; the result is negative when left is earlier.
 */
using System;

namespace Utils
{
    internal sealed class BookmarkSettingsSymbolDictionary
    {
        internal static TimeSpan PublishGroup(DateTime left, DateTime right)
        {
            return left - right;
        }
    }
}
