/*
 * Binds one host in one session to an alert under its own ID; the four-argument constructor sets
 * all four properties.
 */
namespace Seldevel.Alerts
{
	public class SessionHostAlertBinding
	{
		public SessionHostAlertBinding()
		{
		}

		public SessionHostAlertBinding(int id, int alertID, string sessionID, int hostID)
		{
			ID = id;
			AlertID = alertID;
			SessionID = sessionID;
			HostID = hostID;
		}

		public int ID { get; set; }
		public int AlertID { get; set; }
		public string SessionID { get; set; }
		public int HostID { get; set; }
	} // end
} // end
