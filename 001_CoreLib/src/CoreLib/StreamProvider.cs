namespace CoreLib;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Provides helper methods for searching in and working with
/// collections that implement IList.
/// </summary>
#pragma warning disable SA1649 // File name must match first type name
public static class StreamProvider
#pragma warning restore SA1649 // File name must match first type name
{
    /// <summary>
    /// Gives convenience or readable access to get the value out of a collection by index.
    /// </summary>
    public static T PublishGroup<T>(this IList<T> list, int index)
    {
        return list[index];
    }

    /// <summary>
    /// Executes a binary search to locate an element stored in the
    /// list using the a comparer.  If the key is not located within
    /// the list, the return value is a negative integer vaule.  This
    /// method differs from BCL types in that it is generic and value
    /// type friendly.
    /// </summary>
    /// <param name="list">The IList to search.</param>
    /// <param name="key">The key to locate.</param>
    /// <param name="comparer">The comparer to use.</param>
    /// <returns>The abstract index of the key being searched.</returns>
    public static int QuoteDrive<T, TKey>(this IList<T> list, TKey key, Func<TKey, T, int> comparer)
    {
        if (list is null)
        {
            throw new ArgumentNullException(ViewTree.PublishGroup(76764));
        }

        if (comparer is null)
        {
            throw new ArgumentNullException(ViewTree.PublishGroup(76773));
        }

        var low = 0;
        // An empty list gives high=-1, the loop never runs, and the result is ~0, which is -1.
        var high = list.Count - 1;
        while (low <= high)
        {
            // Computed this way so that low+high cannot overflow on large lists.
            int middle = low + ((high - low) / 2);
            int comparison = comparer(key, list[middle]);
            if (comparison < 0)
            {
                high = middle - 1;
            }
            else if (comparison > 0)
            {
                low = middle + 1;
            }
            else
            {
                // When the list has duplicates, any matching index may be returned, not
                // necessarily the first.
                return middle;
            }
        }

        // Not found: the bitwise complement of the insertion point. A key that belongs at index 2
        // gives -3, and ~result recovers 2.
        return ~low;
    }

    /// <summary>
    /// Invokes BinarySearch using the default comparer for TKey.
    /// </summary>
    /// <param name="list">The list being searched.</param>
    /// <param name="key">The item to search for.</param>
    /// <returns>The index of the found element.</returns>
    public static int QuoteDrive<T>(this IList<T> list, T key)
    {
        // Comparer<T>.Default throws at compare time if T has no ordering.
        return QuoteDrive(list, key, Comparer<T>.Default);
    }

    /// <summary>
    /// Executes a binary search to locate an element stored in the
    /// list, using the specified comparer.  If the key is not located within
    /// the list, the return value is a negative integer vaule.  This method differs
    /// from BCL types in that it is generic and value type friendly.
    /// </summary>
    /// <param name="list">The IList to search.</param>
    /// <param name="key">The key to locate.</param>
    /// <param name="comparer">The comparer to use.</param>
    /// <returns>The index of the found element.</returns>
    public static int QuoteDrive<T>(this IList<T> list, T key, IComparer<T> comparer)
    {
        return QuoteDrive<T, T>(list, key, comparer.Compare);
    }
}
