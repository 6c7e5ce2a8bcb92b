/*
 * Announces a collector's next trace, carrying TraceDatime, the TraceInterval and the CollectorID.
 */
using System;
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface INextTraceStartedEventArgs
	{
		[Member(1)]
		DateTime TraceDatime { get; set; }

		[Member(2)]
		TimeSpan TraceInterval { get; set; }

		[Member(3)]
		string CollectorID { get; set; }
	}
}
