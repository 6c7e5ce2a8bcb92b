/*
 * Values an alert template can read. DestinationHost and ConfigName are derived from Collector on
 * every read; a null Collector yields a null host and an empty name.
 */
using System;

namespace Seldevel.Alerts
{
	public class AlertTemplateDataSource
	{
		[CoreLib.ConfigHelper]
		public Seldevel.Controller.ICollector Collector { get; set; }
		public Seldevel.Model.IHost Host { get; set; }
		public String AlertName { get; set; }
		[CoreLib.ConfigHelper]
		public AlertAction AlertAction { get; set; }

		public int ConditionFailedCount { get; set; }

		public Seldevel.Model.IHost DestinationHost { get { return Collector?.TargetHost; } }
		public String ConfigName { get { return Collector?.GetConfigurationName() ?? ""; } }
		/// <summary>
		/// Now and UtcNow read the clock on each access, so two reads in one template can differ.
		/// </summary>
		public DateTime Now { get { return DateTime.Now; } }
		public DateTime UtcNow { get { return DateTime.UtcNow; } }
	}
}
