/*
 * Reports the sentinel connection: its MagHubClient connection state, the count of open sentinel
 * sessions and the last connection error text.
 */
using Remoting;
using MagHubClient;
using Seldevel.Controller;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface ISentinelConnectionInfo
	{
		[Member(1)]
		MagHubClientConnectionState ConnectionState { get; set; }

		[Member(2)]
		int OpenSentinelSessions { get; set; }

		[Member(3)]
		string LastConnectionErrorMessage { get; set; }
	}
}
