/*
 * Keeps a time-ordered cache of data-point buckets, plus the view settings they were built with,
 * and works out which tick range still has to be fetched for a requested view. The buckets sit in
 * a SortedList keyed by long, so the first and last keys give the oldest and newest cached
 * positions. QuoteDrive compares a request with those bounds and with the stored settings, and
 * PublishGroup empties the cache under a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Seldevel.Model;

namespace CoreLib {
    public class BuilderType {
        private TimeSpan viewPeriod;
        private int plotPointCount;
        private bool jitterEnabled;
        private bool routeChangesEnabled;
        public const int ok = 5;
        public SortedList<long, IDataPointBucket> colorInstance = new SortedList<long, IDataPointBucket>();
        public TimeSpan ViewPeriod { get { return viewPeriod; } set { viewPeriod = value; } }
        public int PlotPointCount { get { return plotPointCount; } set { plotPointCount = value; } }
        public bool JitterEnabled { get { return jitterEnabled; } set { jitterEnabled = value; } }
        public bool RouteChangesEnabled { get { return routeChangesEnabled; } set { routeChangesEnabled = value; } }
        /// <summary>
        /// An empty cache reports long.MinValue, and QuoteDrive treats that value as "nothing
        /// cached".
        /// </summary>
        public long OldestContained { get { if (colorInstance.Count <= 0) return long.MinValue; return colorInstance.Keys[0]; } }
        public long NewestContained { get { if (colorInstance.Count <= 0) return long.MinValue; return colorInstance.Keys[colorInstance.Count - 1]; } }
        #region Locked
        public void PublishGroup() {
            var buckets = colorInstance;
            bool lockTaken = false;
            try {
                // The lock is taken on the list object itself, so other code must lock that same
                // instance to coordinate with the Clear.
                Monitor.Enter(buckets, ref lockTaken);
                colorInstance.Clear();
            } finally {
                if (lockTaken) { Monitor.Exit(buckets); }
            }
        }
        #endregion
        public ServerProvider QuoteDrive(TimeSpan period, int pointCount, bool jitter, bool routeChanges, DateTime rangeStart, DateTime rangeEnd, DateTime earliest, DateTime latest, long interval) {
            long start = Utils.SelectionContextSymbolDictionary.QuoteDrive(rangeStart, interval).Ticks;
            long end = Utils.SelectionContextSymbolDictionary.QuoteDrive(rangeEnd, interval).Ticks;
            // The padding is a fifth (ok is 5) of the span that RegistryQueue.PublishGroup returns
            // for the two range ends.
            long margin = RegistryQueue.PublishGroup(rangeEnd, rangeStart).Ticks / ok;
            // Rounds the padding down to whole intervals: a margin of 1000 ticks with an interval
            // of 300 becomes 900.
            if (interval > 0) { margin -= margin % interval; }
            ServerProvider ret = new ServerProvider();
            if (OldestContained == long.MinValue) {
                ret.Start = start - margin;
                ret.End = end + margin;
            } else if (ResourceDesigner.PublishGroup(period, ViewPeriod) || pointCount != PlotPointCount || jitter != JitterEnabled || routeChanges != RouteChangesEnabled) {
                ret.Start = start - margin;
                ret.End = end + margin;
            } else {
                // The request runs past the cache on both sides while more data exists each way,
                // so the whole padded range is fetched rather than two pieces.
                bool outside = rangeStart.Ticks < OldestContained && OldestContained > earliest.Ticks && rangeEnd.Ticks > NewestContained && NewestContained < latest.Ticks;
                if (outside) {
                    ret.Start = start - margin;
                    ret.End = end + margin;
                } else if (rangeStart.Ticks - interval < OldestContained && OldestContained > earliest.Ticks) {
                    ret.Start = start - margin;
                    ret.End = OldestContained;
                } else if (rangeEnd.Ticks > NewestContained && NewestContained < latest.Ticks) {
                    ret.Start = NewestContained + interval;
                    ret.End = end + margin;
                } else return ServerProvider.PublishGroup;
            }
            // An empty range, such as one clamped to OldestContained that equals the start, also
            // gives the shared value.
            if (ret.End == ret.Start) return ServerProvider.PublishGroup;
            return ret;
        }
    }
}
