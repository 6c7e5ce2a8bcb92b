using System;
using System.Net;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Persistence
{
	/// <summary>
	/// What the store knows of one session.
	/// </summary>
	[Contract(1)]
	public interface ISessionSnapshot
	{
		[Member(1)]
		long DbID { get; set; }

		[Member(2)]
		string SessionID { get; set; }

		[Member(3)]
		DateTime StartTime { get; set; }

		[Member(4)]
		DateTime EndTime { get; set; }

		[Member(5)]
		IPAddress TargetIP { get; set; }

		[Member(6)]
		SessionPersistenceMode PersistenceMode { get; set; }

		[Member(7)]
		DynamicDnsMode DynamicDnsMode { get; set; }

		[Member(8)]
		string SentinelID { get; set; }

		[Member(9)]
		string MagnetoID { get; set; }

		[Member(10)]
		long HubSessionID { get; set; }

		[Member(11)]
		long HubSentinelID { get; set; }

		[Member(12)]
		CollectorMode CollectorMode { get; set; }

		[Member(13)]
		int AdHocLoadCycles { get; set; }

		[Member(14)]
		long SampleCount { get; set; }

		[Member(15)]
		bool HasSamples { get; set; }

		[Member(16)]
		string TargetDescription { get; set; }

		[Member(17)]
		string OriginalTarget { get; set; }

		[Member(18)]
		string TargetName { get; }

		[Member(19)]
		string DisplayName { get; }

		[Member(20)]
		SessionState State { get; set; }

		[Member(21)]
		string DisplayDate { get; }
	}
}
