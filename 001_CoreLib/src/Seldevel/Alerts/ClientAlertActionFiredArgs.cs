/*
 * Event data sent when an alert action fires for a client. It carries the alert, host, session and
 * action, the serialized action, and whether the condition passed or changed. It also holds the
 * related trace event data.
 */
using System;
using Remoting;
using Seldevel.Model;

namespace Seldevel.Alerts
{
	[ConstructClass(ConstructType.Message)]
	public class ClientAlertActionFiredArgs: IClientAlertActionEventArgs
	{
		public int AlertID { get; set; }
		public string AlertName { get; set; }
		public int HostID { get; set; }
		public string SessionID { get; set; }
		public int AlertActionID { get; set; }
		public string AlertActionType { get; set; }
		public String SerializedAlertAction { get; set; }
		public bool ConditionStatePassed { get; set; }
		public bool ConditionStateChanged { get; set; }
		public ITraceEventArgs TraceEventArgs { get; set; }
	} // end
} // end
