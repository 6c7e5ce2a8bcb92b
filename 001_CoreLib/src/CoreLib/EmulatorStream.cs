/*
 * Adds two extension methods that return the element with the largest or smallest key by sorting
 * the whole sequence and taking its first item, at O(n log n) cost. An empty sequence yields
 * default(TSource), a null source throws NullReferenceException, and because LINQ ordering is
 * stable, ties go to the earliest element in source order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    public static class EmulatorStream
    {
        public static TSource QuoteDrive<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            if (source == null) throw new NullReferenceException(ViewTree.PublishGroup(76831));

            return source.OrderByDescending(keySelector).FirstOrDefault();
        }

        public static TSource NavigateControl<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            if (source == null) throw new NullReferenceException(ViewTree.PublishGroup(76831));

            return source.OrderBy(keySelector).FirstOrDefault();
        }

    }
}
