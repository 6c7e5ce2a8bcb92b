/*
 * Describes time-bucketed trace data: each bucket holds a period, latency figures (first, average,
 * minimum, maximum and count), a lost packet count, jitter and route details, and
 * IDataPointBuckets wraps a list of buckets.
 */
using System;
using System.Collections.Generic;
using Seldevel.Persistence;

namespace Seldevel.Model
{
	[Remoting.Contract(1)]
	public interface IDataPointBucket : IDisposable
	{
		[Remoting.Member(1)]
		Int64 Period { get; set; }
		[Remoting.Member(2)]
		Boolean IsStartTrace { get; set; }
		[Remoting.Member(3)]
		Single FirstLatency { get; set; }
		[Remoting.Member(4)]
		Single AverageLatency { get; set; }
		/// <summary>
		/// LatencyCount, LostPacketCount and the per-host count arrays use Int16, which caps each
		/// value at 32767.
		/// </summary>
		[Remoting.Member(5)]
		Int16 LatencyCount { get; set; }
		[Remoting.Member(6)]
		Boolean HasNotParticipating { get; set; }
		[Remoting.Member(7)]
		Int16 LostPacketCount { get; set; }
		[Remoting.Member(8)]
		Single Jitter { get; set; }
		[Remoting.Member(9)]
		Int32 UnitNumber { get; set; }
		[Remoting.Member(10)]
		Single LatencyMinimum { get; set; }
		[Remoting.Member(11)]
		Single LatencyMaximum { get; set; }
		[Remoting.Member(12)]
		Int64 RouteBitMask { get; set; }
		[Remoting.Member(13)]
		Int16 RouteLength { get; set; }
		[Remoting.Member(14)]
		Single[] RouteHostLatencies { get; set; }
		[Remoting.Member(15)]
		Int16[] RouteHostSentCount { get; set; }
		[Remoting.Member(16)]
		Int16[] RouteHostLostCount { get; set; }

		/// <summary>
		/// FirstIsNotParticipating, LostPacketPc and HasData are read-only and carry no Member
		/// attribute, unlike the settable fields above.
		/// </summary>
		Boolean FirstIsNotParticipating { get; }
		Single LostPacketPc { get; }
		Boolean HasData { get; }
	}

	[Remoting.Contract(1)]
	public interface IDataPointBuckets : IDisposable
	{
		[Remoting.Member(1)]
		List<IDataPointBucket> Points { get; set; }
	}

}
