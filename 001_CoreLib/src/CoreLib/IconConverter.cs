/*
 * Serves lists of MenuConverter points for a key and time window from a per-key cache. On a miss,
 * or when the cached window's bounds fail the checks, it loads from the DomainTree source. Results
 * are then filtered to the window, reduced to one point per timestamp and sorted by time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib {
    public class IconConverter : BitmapLayout {
        private readonly int id;
        private readonly StoreProvider<int, CachedRange> cache;
        private readonly DomainTree source;

        const int CacheMinutes = 6;

        public IconConverter (int id, DomainTree source) {
            this.id = id;
            // Entries are held in a StoreProvider created with a six-minute span.
            cache = new StoreProvider<int, CachedRange> (TimeSpan.FromMinutes (CacheMinutes));
            ActivityEventArgs.QuoteDrive.NavigateControl(cache);
            this.source = source;
        }

        public int PublishGroup {
            get {
                return this.id;
            }
        }

        public void NavigateControl () {
            this.cache.NavigateControl();
        }

        private class CachedRange {
            public List<MenuConverter> DataPoints { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }

        public List<MenuConverter> QuoteDrive (int key, DateTime start, DateTime end) {
            var c = this.cache.QuoteDrive (key,
                k => {
                    return new CachedRange () {
                        DataPoints = this.source.PublishGroup (this.id, key, start, end),
                            Start = start,
                            End = end
                    };
                }, (k, existing) => {
                    // Reload when either bound check returns true; the returned entry records the
                    // newly requested window, which the next call compares against.
                    if (RegistryType.PublishGroup (existing.Start, start) || FileStack.PublishGroup (existing.End, end)) {
                        return new CachedRange () {
                            DataPoints = this.source.PublishGroup (this.id, key, start, end),
                                Start = start,
                                End = end
                        };
                    }
                    return existing;
                });

            // Keep only points that pass both the start and end checks; the cached count sets the
            // capacity as an upper bound.
            var v = new List<MenuConverter> (c.DataPoints.Count);
            foreach (var t in c.DataPoints) {
                if (PaneProvider.PublishGroup (t.Timestamp, start)) {
                    if (VectorResolver.PublishGroup (t.Timestamp, end)) {
                        v.Add (t);
                    }
                }
            }
            // When timestamps repeat, the first point in cached order is kept; the result is then
            // sorted ascending by timestamp.
            return v.GroupBy (p => p.Timestamp).Select (g => g.First ()).OrderBy (p => p.Timestamp).ToList ();
        }
    }
}
