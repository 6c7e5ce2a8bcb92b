/*
 * Reports the Magneto connection: its MagHubClient connection state, the count of open Magneto
 * sessions and the last connection error text.
 */
using Remoting;
using MagHubClient;
using Seldevel.Controller;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IMagnetoConnectionInfo
	{
		[Member(1)]
		MagHubClientConnectionState ConnectionState { get; set; }

		[Member(2)]
		int OpenMagnetoSessions { get; set; }

		[Member(3)]
		string LastConnectionErrorMessage { get; set; }
	}
}
