using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;

using Utils;

namespace CoreLib
{
    /// <summary>
    /// A memory-based cache for latency results. Results are cached for
    /// particular times their latencies were measured.
    /// </summary>
    public class DeploymentToken : StubOptions<DateTime, ProcessEditor>
    {
        // ------------- Constructors ------------

        /// <summary>
        /// Constructs a new cache object with an initially empty latency
        /// cache.
        /// </summary>
        public DeploymentToken()
        {
            MostRecentlyUsedRoute = ConditionAttribute.colorInstance;
        }
        // ------------  Properties ------------
        /// <summary>
        /// The most recently used Route of the collection.
        /// </summary>
        private ActivityConverter _mostRecentlyUsedRoute = null;
        public ActivityConverter MostRecentlyUsedRoute { get { return _mostRecentlyUsedRoute; } set { _mostRecentlyUsedRoute = value; } }

        // ------------- Methods -----------------
        public bool EnableVector(ProcessEditor traceR)
        {
            bool wasEqual = true;

            // The key is the trace time, so two traces with the same timestamp would collide.
            EnableVector(traceR.TraceDatime, traceR,
               // On a duplicate key, advance the original key a little so that we can add this duplicated one...
               (nearDupeKey, traceResFromKey) =>
               {
                   // On a collision the trace's own time moves forward one tick and the insert is
                   // retried, again if needed. The stored TraceDatime therefore can differ from
                   // the measured one, and false reports that this happened.
                   traceR.TraceDatime = traceR.TraceDatime.AddTicks(1);

                   EnableVector(traceR);
                   wasEqual = false;
               }
            );
            return wasEqual;
        }

        /// <summary>
        /// Binary search; returns the index of the Keys element that equals the given key.
        /// If the key isn't present, returns the bit complement of the index of the next
        /// greater one, or of <see cref="Count"/> if the key is larger than any element.
        /// </summary>
        /// <param name="key">A key whose index in Keys is desired.</param>
        /// <returns>The index of the element equal to <paramref name="key"/>, or the
        /// bit compliment of the index of the next greater element.</returns>
        public int ListDevice(DateTime key)
        {
            unchecked
            {
                // This assumes CloseServer is sorted ascending and holds Count elements.
                int min = 0;
                int max = Count - 1;

                while (min <= max)
                {
                    // Computing mid as min plus half the gap avoids the overflow of (min + max) /
                    // 2.
                    int mid = min + ((max - min) / 2);
                    if (key < CloseServer[mid])
                        max = mid - 1;
                    else if (key > CloseServer[mid])
                        min = mid + 1;
                    else
                        return mid;
                }

                // ~min is always negative, so a miss is told apart from an index. Inserting
                // between elements 2 and 3 returns ~3, which is -4.
                return ~min;
            }
        }

        /// <summary>
        /// An internal utility function to insert a collection of results into this collection.
        /// </summary>
        /// <returns>The number of duplicates that were skipped</returns>
        public int SelectMenuItem(IEnumerable<ProcessEditor> traceEnumeration)
        {
            int duplicateCount = 0;

            // Manually add the elements to the root collection, and skip duplicates...
            foreach (var trace in traceEnumeration)
            {
                // A time already present is skipped and counted, not shifted one tick as in
                // EnableVector.
                if (!ContainsKey(trace.TraceDatime))
                    Add(trace.TraceDatime, trace);
                else
                    duplicateCount++;
            }

            return duplicateCount;
        }

        /// <summary>
        /// A utility function that finds the indices from fromTime to toTime.
        /// </summary>
        public void ProcessView(DateTime fromTime, DateTime toTime, out int fromIndex, out int toIndex)
        {
            // An empty store, or a start after the last key, gives -1 for both indices.
            if (Count == 0 || fromTime > CloseServer[Count - 1])
            {
                fromIndex = -1;
                toIndex = -1;
                return;
            }

            fromIndex = ListDevice(fromTime);
            toIndex = ListDevice(toTime);

            // Convert indeces from bit complement...
            if (fromIndex < 0)
                fromIndex = ~fromIndex;
            if (toIndex < 0)
                toIndex = ~toIndex - 1;

            // Clamp both ends to the available range...
            if (fromIndex == Count)
                fromIndex = 0;
            if (toIndex == Count)
                toIndex = Count - 1;

            // if toIndex is a running traceroute, skip it over since
            // we don't want to provide data that is still changing.
            if (toIndex < 0)
            {
                fromIndex = toIndex = -1;
                return;
            }
            var trace = IncreasePane[toIndex];
            // A running trace whose measured span ends after toTime is left out. For example, a
            // trace starting at 10:00 with a 5 minute interval is excluded when toTime is 10:03.
            if (trace.IsStartTrace)
            {
                var latestTime = trace.TraceDatime + trace.TraceInterval;
                if (toTime < latestTime)
                    toIndex = toIndex - 1;
            }

            // Fix the cases for no indices in either
            // direction being set.
            if (toIndex < fromIndex)
                fromIndex = toIndex = -1;
        }
    }
}
