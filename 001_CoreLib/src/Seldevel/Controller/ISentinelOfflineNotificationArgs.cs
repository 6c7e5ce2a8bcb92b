/*
 * Carries a sentinel offline notice: sentinel and session IDs as longs, a message and a configured
 * flag.
 */
using Remoting;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ISentinelOfflineNotificationArgs
	{
		[Member(1)]
		long SentinelID { get; set; }

		[Member(2)]
		long SessionID { get; set; }

		[Member(3)]
		string Message { get; set; }

		[Member(4)]
		bool IsConfigured { get; set; }
	}
}
