/*
 * An alert points at one condition by ConditionID and at its actions by ActionIDs.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.Alerts
{
	public class AlertConfig
	{
		public int ID { get; set; }
		public string Name { get; set; } = String.Empty;
		public int ConditionID { get; set; }
		public List<int> ActionIDs { get; set; } = new List<int>();
	} // end

	/// <summary>
	/// Pairs an alert with a target count and its host mask bindings; Masks is read-only but starts
	/// as an empty list.
	/// </summary>
	public class AlertConfigWithTargetInfo
	{
		public AlertConfig Config { get; set; }
		public int Targets { get; set; }
		public IList<HostMaskAlertBinding> Masks { get; } = new List<HostMaskAlertBinding>();
	}
} // end
