/*
 * Holds trace settings as plain properties, and when a group is published it passes the given
 * interval, the start flag and the pause threshold to a stored callback.
 */
using System;

namespace CoreLib
{
	public class StreamTable
	{
		private long when;
		private DateTime forcePausedTreshold;
		private ConfigType callback;
		private String collectorID;
		private TimeSpan traceInterval;
		private int mostRecentHopCount;
		private Boolean isStartTrace;

		public StreamTable () { }

		public long When {
			get { return when; }
			set { when = value; }
		}

		public DateTime ForcePausedTreshold {
			get { return forcePausedTreshold; }
			set { forcePausedTreshold = value; }
		}

		/// <summary>
		/// Callers outside the class can only set this; only PublishGroup reads it.
		/// </summary>
		public ConfigType Callback {
			private get { return callback; }
			set { callback = value; }
		}

		public string CollectorID {
			get { return collectorID; }
			set { collectorID = value; }
		}

		public TimeSpan TraceInterval {
			get { return traceInterval; }
			set { traceInterval = value; }
		}

		public int MostRecentHopCount {
			get { return mostRecentHopCount; }
			set { mostRecentHopCount = value; }
		}

		public bool IsStartTrace {
			get { return isStartTrace; }
			set { isStartTrace = value; }
		}

		/// <summary>
		/// Callback must be set first, or invoking it throws a NullReferenceException; the interval
		/// passed in is used, not the TraceInterval property.
		/// </summary>
		public void PublishGroup (TimeSpan interval)
		{
			Callback (interval, IsStartTrace, ForcePausedTreshold);
		}
	}
}
