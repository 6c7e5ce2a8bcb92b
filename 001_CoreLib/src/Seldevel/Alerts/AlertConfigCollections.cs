/*
 * In-memory store of alert, condition and action configs plus host and session bindings. Setters
 * are private, so callers change the lists in place and cannot replace them.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Seldevel.Alerts
{
	public class AlertConfigCollections
	{
		public List<HostMaskAlertBinding> HostMaskAlertBindings { get; private set; } = new List<HostMaskAlertBinding>();
		public List<SessionHostAlertBinding> SessionHostAlertBindings { get; private set; } = new List<SessionHostAlertBinding>();

		public List<AlertConfig> AlertConfigs { get; private set; } = new List<AlertConfig>();
		public List<AlertConditionConfig> ConditionConfigs { get; private set; } = new List<AlertConditionConfig>();
		public List<AlertActionConfig> ActionsConfigs { get; private set; } = new List<AlertActionConfig>();

		/// <summary>
		/// Upserts by ID. The alert keeps its list position: with IDs [1,2,3], a bundle alert with
		/// ID 2 replaces index 1. The condition and the actions are removed, then appended at the
		/// end. With actions [5,6,7] and a bundle holding [6,8], the result is [5,7,6,8]. Two
		/// bundle actions that share an ID are both added.
		/// </summary>
		public void UpsertComponentConfigBundle(AlertComponentConfigBundle configBundle)
		{
			var alertConfig = AlertConfigs.FirstOrDefault(a => a.ID == configBundle.AlertConfig.ID);
			if (alertConfig != null)
			{
				var index = AlertConfigs.IndexOf(alertConfig);
				AlertConfigs.RemoveAt(index);
				AlertConfigs.Insert(index, configBundle.AlertConfig);
			}
			else
			{
				AlertConfigs.Add(configBundle.AlertConfig);
			}

			ConditionConfigs.RemoveAll(a => a.ID == configBundle.ConditionConfig.ID);
			ActionsConfigs.RemoveAll(a => configBundle.ActionConfigs.Any(c => c.ID == a.ID));

			ConditionConfigs.Add(configBundle.ConditionConfig);
			ActionsConfigs.AddRange(configBundle.ActionConfigs);
		} // end
	} // end
} // end
