/*
 * Keeps a list of aggregation buckets and works out, from their start and end times, which time
 * ranges still need data. GetMissingRanges sorts a snapshot by start time. It adds the gap before
 * the first bucket at or after a minimum time, then the open tail of each incomplete bucket, up to
 * the next bucket or up to a time derived from the current UTC clock. ExtendAggregation moves
 * bucket end times forward and sets ForceUpdate when no bucket ends before a given time. Copying
 * and extending lock the list instance, but several reads take no lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Common;

namespace CoreLib
{
#pragma warning disable CS1591

	public class BucketList : List<Bucket>
	{
		private bool _forceUpdate;
		private DateTime? _startingPoint;
		private DateTime? _latestAggregationPoint;

		// =====================================================================
		#region Constructors
		public BucketList()
		{
		}

		/// <summary>
		/// Adds each source bucket by reference, so both lists share the same Bucket objects.
		/// </summary>
		public BucketList(List<Bucket> source)
		{
			lock (this)
			{
				foreach (Bucket b in source)
				{
					this.Add(b);
				}
			}
		}
		#endregion Constructors

		// =====================================================================
		#region Properties
		public bool ForceUpdate
		{
			get { return _forceUpdate; }
			set { _forceUpdate = value; }
		}

		public DateTime? StartingPoint
		{
			get { return _startingPoint; }
			set { _startingPoint = value; }
		}

		public DateTime? LatestAggregationPoint
		{
			get { return _latestAggregationPoint; }
			set { _latestAggregationPoint = value; }
		}

		/// <summary>
		/// The earliest AggregationStart time
		/// </summary>
		public DateTime? EarliestStart
		{
			get
			{
				if (this.Any())
				{
					return this.Min(n => n.AggregationStart);
				}

				return null;
			}
		}

		/// <summary>
		/// The latest AggregationEnd time
		/// </summary>
		public DateTime? LatestEnd
		{
			get
			{
				if (this.Any())
				{
					return this.Max(n => n.AggregationEnd);
				}

				return null;
			}
		}
		#endregion Properties

		// =====================================================================
		#region Method Group: Copying, Comparing, Hashing
		public void CopyFrom(BucketList source)
		{
			lock (this)
			{
				// Clear followed by AddRange replaces the contents, but the buckets themselves
				// stay shared with source rather than copied.
				this.Clear();
				this.AddRange(source);
			}
		}
		#endregion Method Group: Copying, Comparing, Hashing

		// =====================================================================
		#region Method Group: Public Instance Methods
		public void ExtendAggregation(List<DateTime> startTime)
		{
			lock (this)
			{
				foreach (DateTime st in startTime)
				{
					// Picks, in list order rather than sorted order, the last bucket whose end is
					// before st. With ends of 10:00, 11:00 and 12:00 and st of 11:30, the 11:00
					// bucket is picked and its end moves to 11:30.
					Bucket b = (from bucket in this where bucket.AggregationEnd < st select bucket).LastOrDefault();

					if (b != null)
					{
						b.AggregationEnd = st;
					}
					else
					{
						// No bucket ends before st, so the list is flagged for a forced update
						// instead.
						this.ForceUpdate = true;
					}
				}
			}
		}

		public Bucket NextBucket(Bucket bucket)
		{
			// Sorts a fresh copy by start time. IndexOf matches by reference because Bucket does
			// not override Equals, so a bucket not in a non-empty list gives -1 and the first
			// sorted bucket is returned.
			List<Bucket> sortedBuckets = this.OrderBy(n => n.AggregationStart).ToList();
			int idx = sortedBuckets.IndexOf(bucket);
			// The last bucket has no successor. An empty list also returns null here, since
			// IndexOf gives -1 and Count - 1 is -1.
			if (idx == sortedBuckets.Count - 1) return null;
			return sortedBuckets[idx + 1];
		}

		public List<Seldevel.Common.DateTimeRange> GetMissingRanges(DateTime effMinTime, TimeSpan clockTolerance)
		{
			// Captured once so every range built in this call uses the same current time.
			DateTime maxTime = DateTime.UtcNow;
			List<Seldevel.Common.DateTimeRange> missingRanges = new List<Seldevel.Common.DateTimeRange>();

			List<Bucket> sortedBuckets;
			lock (this)
			{
				sortedBuckets = this.OrderBy(n => n.AggregationStart).ToList();
			}

			// The gap runs from effMinTime to the first bucket's start plus clockTolerance. For
			// example, effMinTime 08:00, start 09:00 and a 5-minute tolerance give 08:00 to 09:05.
			Bucket firstBucket = sortedBuckets.FirstOrDefault(c => c.AggregationStart >= effMinTime);

			if (firstBucket != null)
			{
				missingRanges.Add(new Seldevel.Common.DateTimeRange(effMinTime, firstBucket.AggregationStart.Add(clockTolerance)));
			}

			foreach (Bucket b in sortedBuckets)
			{
				if (b.AggregationComplete == false)
				{
					// Last() compares against the final sorted bucket, so only that bucket runs up
					// to the time derived from maxTime.
					if (b == sortedBuckets.Last()) // current/latest bucket
					{
						DateTimeRange range = new DateTimeRange(ClientConverter.PublishGroup(b.AggregationEnd, b.BucketSize), Utils.SelectionContextSymbolDictionary.QuoteDrive(maxTime, clockTolerance));
						// A range whose start is after its end is dropped.
						if (range.Start <= range.End)
						{
							missingRanges.Add(range);
						}
					}
					else
					{
						// An earlier bucket is open from a value derived from its end and size up
						// to the next bucket's start plus clockTolerance. IndexOf searches
						// linearly, so this loop grows with the square of the bucket count.
						DateTimeRange range = new DateTimeRange(ClientConverter.PublishGroup(b.AggregationEnd, b.BucketSize), sortedBuckets[sortedBuckets.IndexOf(b) + 1].AggregationStart.Add(clockTolerance));
						if (range.Start <= range.End)
						{
							// Only gaps ending at or after effMinTime are kept; the last bucket's
							// range gets no such check.
							if (range.End >= effMinTime)
							{
								missingRanges.Add(range);
							}
						}
					}
				}
			}

			return missingRanges;
		}

		public bool IntersectsRange(DateTime actualStartTime, DateTime actualEndTime)
		{
			if (this.Any())
			{
				// Clamps the start so the tested range never begins before the earliest bucket
				// start.
				if (actualStartTime < this.EarliestStart)
				{
					actualStartTime = this.EarliestStart.Value;
				}
			}

			DateTimeRange actualRange = new DateTimeRange(actualStartTime, actualEndTime);

			// True if any bucket's start-to-end range intersects the tested range; an empty list
			// gives false.
			return this.Any(n => n.Range.Intersects(actualRange));
		}
		#endregion Method Group: Public Instance Methods
	}
#pragma warning restore CS1591
} // end namespace CoreLib
