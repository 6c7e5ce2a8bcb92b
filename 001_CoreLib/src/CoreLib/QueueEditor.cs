/*
 * Mutable record implementing the model's INextTraceStartedEventArgs. It holds a trace date-time,
 * an interval and a collector id, and every value starts at its type default.
 */
using System;
using Remoting;

namespace CoreLib
{
	[ConstructClass(ConstructType.Dictionary)]
	public class QueueEditor : Seldevel.Model.INextTraceStartedEventArgs
	{
		private DateTime traceDatime;
		private TimeSpan traceInterval;
		private string collectorId;
		public DateTime TraceDatime
		{
			get => traceDatime;
			set => traceDatime = value;
		}
		public TimeSpan TraceInterval
		{
			get => traceInterval;
			set => traceInterval = value;
		}
		public string CollectorID
		{
			get => collectorId;
			set => collectorId = value;
		}
	}
}
