/*
 * Holds one aggregation bucket: a bucket size, the start and end times it covers, a completion
 * flag, a sample-set end time and a folder string. A zero size marks the bucket as empty.
 */
using System;

namespace CoreLib
{
	public class Bucket
	{
		private TimeSpan _bucketSize;
		private DateTime _aggregationStart;
		private DateTime _aggregationEnd;
		private bool _aggregationComplete;
		private DateTime _sampleSetEnd;
		private string _dataBaseFolder;

		public Bucket()
		{
		}

		public TimeSpan BucketSize
		{
			get { return _bucketSize; }
			set { _bucketSize = value; }
		}

		public DateTime AggregationStart
		{
			get { return _aggregationStart; }
			set { _aggregationStart = value; }
		}

		public DateTime AggregationEnd
		{
			get { return _aggregationEnd; }
			set { _aggregationEnd = value; }
		}

		/// <summary>
		/// Builds a new range from the current start and end on every read, so later changes to
		/// either time appear in the next read.
		/// </summary>
		public Seldevel.Common.DateTimeRange Range
		{
			get { return new Seldevel.Common.DateTimeRange(this.AggregationStart, this.AggregationEnd); }
		}

		public bool AggregationComplete
		{
			get { return _aggregationComplete; }
			set { _aggregationComplete = value; }
		}

		public DateTime SampleSetEnd
		{
			get { return _sampleSetEnd; }
			set { _sampleSetEnd = value; }
		}

		public string DataBaseFolder
		{
			get { return _dataBaseFolder; }
			set { _dataBaseFolder = value; }
		}

		/// <summary>
		/// The getter tests only BucketSize against zero. The setter ignores the assigned value, so
		/// IsEmpty = false also clears size, start and end.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return (this.BucketSize == TimeSpan.Zero);
			}

			set
			{
				this.BucketSize = TimeSpan.Zero;
				this.AggregationStart = DateTime.MinValue;
				this.AggregationEnd = DateTime.MinValue;
			}
		}
		/// <summary>
		/// Copies only size, start and end; the completion flag, sample-set end and folder keep
		/// their values. Throws if source is null.
		/// </summary>
		public void CopyFrom(Bucket source)
		{
			this.BucketSize = source.BucketSize;
			this.AggregationStart = source.AggregationStart;
			this.AggregationEnd = source.AggregationEnd;
		}
	}
}
