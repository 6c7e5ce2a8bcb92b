/*
 * One alert action: its ID, name, type, JSON settings and the condition state that triggers it.
 */
using System;

namespace Seldevel.Alerts
{
	public class AlertActionConfig
	{
		public int ID { get; set; }
		public string Name { get; set; } = String.Empty;
		public Newtonsoft.Json.Linq.JObject ConfigData { get; set; }
		public String ActionType { get; set; }
		public ConditionStateTrigger StateTrigger { get; set; }
	} // end
} // end
