/*
 * Records one route measurement taken at a fixed time: jitter, average, maximum and minimum
 * latency, sent and lost counts, a host database ID, and a route ID, length and bit mask. Only the
 * constructor sets the timestamp; every other value is set through its property afterwards.
 * ToString builds its text from a format and labels fetched by number. Dispose only marks the
 * instance as disposed.
 */
namespace CoreLib
{
	using System;

	public class RouteSample : MenuConverter, IDisposable
	{
		private bool _hasNonParticipating;
		private bool _hasStartStop;

		private float _jitter;
		/// <summary>
		/// The three latency fields start at -1, so a latency that was never set keeps that value
		/// rather than 0.
		/// </summary>
		private float _latencyAverage = -1;
		private float _latencyMaximum = -1;
		private float _latencyMinimum = -1;

		private int _lostCount;
		private int _sentCount;
		private int _hostDbID;

		private readonly DateTime _timestamp;
		private long _routeBitMask;
		private short _routeLength;
		private int _routeID;
		private bool _isDisposed;
		public RouteSample(DateTime timestamp)
		{
			this._timestamp = timestamp;
		}
		public bool HasNonParticipating
		{
			get { return _hasNonParticipating; }
			set { _hasNonParticipating = value; }
		}

		public bool HasStartStop
		{
			get { return _hasStartStop; }
			set { _hasStartStop = value; }
		}

		public float Jitter
		{
			get { return _jitter; }
			set { _jitter = value; }
		}

		public float LatencyAverage
		{
			get { return _latencyAverage; }
			set { _latencyAverage = value; }
		}

		public float LatencyMaximum
		{
			get { return _latencyMaximum; }
			set { _latencyMaximum = value; }
		}

		public float LatencyMinimum
		{
			get { return _latencyMinimum; }
			set { _latencyMinimum = value; }
		}

		public int LostCount
		{
			get { return _lostCount; }
			set { _lostCount = value; }
		}

		public int SentCount
		{
			get { return _sentCount; }
			set { _sentCount = value; }
		}

		/// <summary>
		/// Derived on each read rather than stored. For example, 100 sent and 3 lost give 97, and a
		/// lost count above the sent count gives a negative number.
		/// </summary>
		public int ReceivedCount
		{
			get
			{
				return (this.SentCount - this.LostCount);
			}
		}

		public int HostDbID
		{
			get { return _hostDbID; }
			set { _hostDbID = value; }
		}

		public DateTime Timestamp
		{
			get { return _timestamp; }
		}

		public long RouteBitMask
		{
			get { return _routeBitMask; }
			set { _routeBitMask = value; }
		}

		public short RouteLength
		{
			get { return _routeLength; }
			set { _routeLength = value; }
		}

		public int RouteID
		{
			get { return _routeID; }
			set { _routeID = value; }
		}

		public override string ToString()
		{
			// Minimum latency, maximum latency, host ID and route ID are not passed to the format.
			return string.Format(ViewTree.PublishGroup(67752),
				ViewTree.PublishGroup(51998), this.Timestamp,
				ViewTree.PublishGroup(67946), this.HasNonParticipating,
				ViewTree.PublishGroup(67985), this.HasStartStop,
				ViewTree.PublishGroup(68010), this.Jitter,
				ViewTree.PublishGroup(68023), this.LatencyAverage,
				ViewTree.PublishGroup(68052), this.SentCount,
				ViewTree.PublishGroup(68071), this.LostCount,
				ViewTree.PublishGroup(68090), this.RouteBitMask,
				ViewTree.PublishGroup(68115), this.RouteLength);
		}

		/// <summary>
		/// Only sets the flag, and only the first time. Nothing is released here, and disposing is
		/// not read.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
			}

		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}
