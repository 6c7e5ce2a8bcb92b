/*
 * Pairs a ClientSentinelInfo with two counts: all sessions and associated sessions.
 */
using Remoting;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ISentinelInfoWithSessionCounts
	{
		[Member(1)]
		int AllSessions { get; set; }

		[Member(2)]
		int AssociatedSessions { get; set; }

		[Member(3)]
		ClientSentinelInfo Info { get; set; }
	}
}
