/*
 * One alert condition: its ID, name, type string and JSON settings for that type.
 */
using System;

namespace Seldevel.Alerts
{
	public class AlertConditionConfig
	{
		public int ID { get; set; }
		public string Name { get; set; } = String.Empty;
		public Newtonsoft.Json.Linq.JObject ConfigData { get; set; }
		public string ConditionType { get; set; }
	} // end
} // end
