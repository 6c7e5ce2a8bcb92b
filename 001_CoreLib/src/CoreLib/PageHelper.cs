/*
 * Caches AspectContext results for one view session, host and bucket size in a list sorted by
 * timestamp. AddResults merges new results and records the requested window. RemoveObsolete then
 * trims the entries outside that window. GetResults returns the entries that pass two bound checks
 * against the start and end. Every member locks on the instance, and adds and reads refresh
 * LastUsedTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CoreLib
{
    class PageHelper
    {
        private DateTime _lastRequestedStartTime;
        private DateTime _lastRequestedEndTime;
        private string _viewSessionId;
        private TimeSpan _bucketSize;
        private ViewScope _host;
        private SortedList<DateTime, AspectContext> _results = new SortedList<DateTime, AspectContext>();
        private DateTime _lastUsedTime = DateTime.UtcNow;

        public PageHelper(string sessionId, ViewScope stats, TimeSpan interval)
        {
            ViewSessionID = sessionId;
            Host = stats;
            BucketSize = interval;
        }

        public DateTime LastRequestedStartTime
        {
            get { return _lastRequestedStartTime; }
            private set { _lastRequestedStartTime = value; }
        }

        public DateTime LastRequestedEndTime
        {
            get { return _lastRequestedEndTime; }
            private set { _lastRequestedEndTime = value; }
        }

        public string ViewSessionID
        {
            get { return _viewSessionId; }
            private set { _viewSessionId = value; }
        }

        public TimeSpan BucketSize
        {
            get { return _bucketSize; }
            private set { _bucketSize = value; }
        }

        public ViewScope Host
        {
            get { return _host; }
            private set { _host = value; }
        }

        public DateTime LastUsedTime
        {
            get { return _lastUsedTime; }
            private set { _lastUsedTime = value; }
        }

        public void AddResults(DateTime startTime, DateTime endTime, IEnumerable<AspectContext> results = null)
        {
            lock (this)
            {
                _lastUsedTime = DateTime.UtcNow;
                if (results != null)
                {
                    foreach (var result in results)
                    {
                        // The indexer overwrites any entry with the same Timestamp, so adding a
                        // bucket again replaces it instead of throwing.
                        _results[result.Timestamp] = result;
                    }
                }
                // RemoveObsolete prunes against the window stored here, so results outside the
                // latest range are dropped as soon as they are added.
                LastRequestedStartTime = startTime;
                LastRequestedEndTime = endTime;

                RemoveObsolete();
            }
        }

        public List<AspectContext> GetResults(DateTime startTime, DateTime endTime)
        {
            lock (this)
            {
                _lastUsedTime = DateTime.UtcNow;
                // Keeps the entries whose key passes PaneProvider.PublishGroup against startTime
                // and VectorResolver.PublishGroup against endTime; the list is a fresh copy.
                return _results.Where(p => PaneProvider.PublishGroup(p.Key, startTime) && VectorResolver.PublishGroup(p.Key, endTime)).Select(p => p.Value).ToList();
            }
        }

        public void RemoveObsolete()
        {
            // The lock on this is re-entrant, so a call from AddResults, which already holds it,
            // does not block.
            lock (this)
            {
                // SortedList keeps its keys in ascending order, so this loop trims from the oldest
                // end and stops at the first key that fails the FileStack check. The next loop
                // trims from the newest end against the window end in the same way.
                while (_results.Count > 0 && FileStack.PublishGroup(_results.Keys[0], LastRequestedStartTime))
                {
                    _results.RemoveAt(0);
                }

                while (_results.Count > 0 && RegistryType.PublishGroup(_results.Keys.Last(), LastRequestedEndTime))
                {
                    _results.RemoveAt(_results.Count - 1);
                }
            }
        }
    }
}
