/*
 * Describes a collector as seen remotely: its collector, session, configuration and sentinel
 * identifiers, the target host ID, the first start time and a full-route tracing flag, each tagged
 * with a numbered Member attribute.
 */
using System;
using Remoting;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface IRemoteCollector
	{
		[Member(1)]
		string CollectorID { get; set; }

		[Member(2)]
		int TargetHostID { get; set; }

		[Member(3)]
		string SessionID { get; set; }

		[Member(4)]
		string ConfigurationID { get; set; }

		[Member(5)]
		string OriginalTarget { get; set; }

		[Member(6)]
		DateTime FirstStartedAt { get; set; }

		[Member(7)]
		string SentinelID { get; set; }

		[Member(8)]
		long HubSentinelID { get; set; }

		[Member(9)]
		bool IsTracingFullRoute { get; set; }
	}
}
