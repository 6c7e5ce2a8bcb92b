/*
 * One alert log record: which alert, action and condition fired, and for which session and host.
 * It also holds when it fired, the condition state and an action description.
 */
using System;
using Remoting;

namespace Seldevel.Alerts
{
	[ConstructClass(ConstructType.Message)]
	public class AlertLogEntry: IAlertLogEntry
	{
		public int ID { get; set; }
		public int AlertID { get; set; }
		public int AlertActionID { get; set; }
		public string AlertActionType { get; set; }
		public int AlertConditionID { get; set; }
		public string SessionID { get; set; }
		public int HostID { get; set; }
		public DateTime Timestamp { get; set; }
		public ConditionTriggeredState ConditionState { get; set; }
		public string ActionDesc { get; set; }
	} // end
} // end
