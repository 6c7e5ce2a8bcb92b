/*
 * Groups one alert with its condition and actions so they can be saved or upserted together.
 */
using System.Collections.Generic;

namespace Seldevel.Alerts
{
	public class AlertComponentConfigBundle
	{
		public AlertConfig AlertConfig { get; set; }
		public AlertConditionConfig ConditionConfig { get; set; }
		public List<AlertActionConfig> ActionConfigs { get; set; } = new List<AlertActionConfig>();
	} // end
} // end
