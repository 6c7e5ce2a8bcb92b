using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    /// <summary>
    /// A list whose every operation runs under its lock. Queries return copies, so callers can
    /// enumerate them while other threads change the list.
    /// </summary>
    public class ProcessSymbolDictionary<T>
    {
        readonly List<T> items = new List<T>();

        /// <summary>A copy of all items.</summary>
        public List<T> PublishGroup()
        {
            lock (items)
                return items.ToList();
        }

        /// <summary>The items that match, as a copy.</summary>
        public List<T> ClearMenuItem(Func<T, bool> predicate)
        {
            lock (items)
                return items.Where(predicate).ToList();
        }

        /// <summary>The first item that matches, or the default.</summary>
        public T QuoteBookmark(Func<T, bool> predicate)
        {
            lock (items)
                return items.FirstOrDefault(predicate);
        }

        /// <summary>True when any item matches.</summary>
        public bool FindAssistant(Func<T, bool> predicate)
        {
            lock (items)
                return items.Any(predicate);
        }

        /// <summary>
        /// The largest value of the selector over the items; false and 0 when the list is empty.
        /// </summary>
        public bool FindXmlFile(Func<T, int> selector, out int max)
        {
            lock (items)
            {
                max = items.Count == 0 ? 0 : items.Max(selector);
                return items.Count > 0;
            }
        }

        /// <summary>The largest value of the selector over the items, or the default when empty.</summary>
        public TValue ResolveBitmap<TValue>(Func<T, TValue> selector)
        {
            lock (items)
                return items.Count == 0 ? default(TValue) : items.Max(selector);
        }

        /// <summary>
        /// The items that match; when none does, the created items are added and returned.
        /// </summary>
        public IEnumerable<T> NavigateControl(Func<T, bool> predicate, Func<IEnumerable<T>> create)
        {
            lock (items)
            {
                var found = items.Where(predicate).ToList();
                if (found.Count > 0)
                    return found;
                var created = create().ToList();
                items.AddRange(created);
                return created;
            }
        }

        public bool UncheckPane(T item)
        {
            lock (items)
                return items.Remove(item);
        }

        /// <summary>
        /// Sorts the items stably with the comparer; true when their order changed.
        /// </summary>
        public bool IncreasePlugin(IComparer<T> comparer)
        {
            lock (items)
            {
                var sorted = items.OrderBy(x => x, comparer).ToList();
                bool changed = !sorted.SequenceEqual(items);
                items.Clear();
                items.AddRange(sorted);
                return changed;
            }
        }
    }
}
