using System;

namespace Seldevel.Model
{
	/// <summary>
	/// What a tracer reports for one hop of one trace.
	/// </summary>
	public interface ITraceResult
	{
		string CollectorID { get; set; }

		int TraceNumber { get; set; }

		DateTime TraceDate { get; set; }

		UInt16 SeqNumber { get; set; }

		float Latency { get; set; }

		int HopHostID { get; set; }

		string ErrorMsg { get; set; }

		bool IsEndpoint { get; set; }

		bool TimedOut { get; set; }

		bool Completed { get; set; }
	}
}
