/*
 * Contract for the alert subsystem. It raises events when client alert actions fire or are tested,
 * exposes email settings and condition state triggers, reads log entries and per-session configs,
 * saves config bundles, attaches hosts and masks to alerts, and counts configs.
 */
using System.Collections.Generic;
using Seldevel.Alerts.Actions;
using Seldevel.Model;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts;

public interface IAlertSystem
{
    /// <summary>
    /// Its ViewAttribute delegate receives an IClientAlertActionEventArgs.
    /// </summary>
    event CoreLib.ViewAttribute ClientAlertActionFired;
    event CoreLib.PluginToken ClientAlertActionTested;

    EmailSettings EmailSettings { get; }

    ConditionStateTrigger[] ConditionStateTriggers { get; }

    string GetAlertActionName(string alertActionTypeID);

    IEnumerable<AlertLogEntry> GetAlertLogEntries();

    IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID);

    void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles);

    void AddHostToAlert(int alertID, string sessionID, int hostID);

    /// <summary>
    /// Unlike AddHostToAlert, this method returns a string.
    /// </summary>
    string AddMaskToAlert(int alertID, int maskID, string mask);

    int GetAlertConfigCount();
}
