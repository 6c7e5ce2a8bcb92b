using System;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// One hop's result of a trace.
	/// </summary>
	[Contract(1)]
	public interface ITraceEventArgs
	{
		[Member(1)]
		string CollectorID { get; set; }

		[Member(2)]
		int HostID { get; set; }

		[Member(3)]
		DateTime TraceDate { get; set; }

		[Member(4)]
		TimeSpan TraceInterval { get; set; }

		[Member(5)]
		int HopNumber { get; set; }

		[Member(6)]
		bool TraceComplete { get; set; }

		[Member(7)]
		int[] RouteHosts { get; set; }

		[Member(8)]
		float Latency { get; set; }

		[Member(9)]
		long TraceNumber { get; set; }
	}
}
