/*
 * Names a single alert target as a session ID plus a host ID.
 */
using System;

namespace Seldevel.Alerts
{
	public class AlertTarget
	{
		public String SessionID { get; set; }
		public int HostID { get; set; }
	}
}
