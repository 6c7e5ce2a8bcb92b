using System;
using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// A list kept sorted by key. Its keys and values read by index through CloseServer and
    /// IncreasePane.
    /// </summary>
    public class StubOptions<TKey, TValue> : SortedList<TKey, TValue>
    {
        public IList<TKey> CloseServer => Keys;

        public IList<TValue> IncreasePane => Values;

        /// <summary>
        /// Adds the pair. When the key is already present the pair is not added and the callback
        /// gets the key and the value stored under it.
        /// </summary>
        public void EnableVector(TKey key, TValue value, Action<TKey, TValue> onDuplicate)
        {
            if (TryGetValue(key, out var existing))
            {
                onDuplicate(key, existing);
                return;
            }
            Add(key, value);
        }

        /// <summary>
        /// Removes count entries from the given index on; a count of zero or less removes nothing.
        /// </summary>
        public void DeleteBitmap(int index, int count)
        {
            for (int i = 0; i < count; i++)
                RemoveAt(index);
        }
    }
}
