using System;
using System.Collections.Generic;

namespace Utils
{
    public static class DirectoryManagerSymbolDictionary
    {
        /// <summary>
        /// Runs the action on each item.
        /// </summary>
        public static void QuoteDrive<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
