/*
 * Message type pairing an alert ID with a host ID for a session's alert list.
 */
using Remoting;

namespace Seldevel.Alerts
{
	[ConstructClass(ConstructType.Message)]
	public class SessionAlertConfig : ISessionAlertConfig
	{
		public int AlertID { get; set; }
		public int HostID { get; set; }
	} // end
} // end
