/*
 * Turns the alert system's log into entries that carry a host name, resolving each entry's
 * SessionID to a collector through the ping server. All the work happens once in the constructor,
 * in log order, and LogEntries then exposes the finished list.
 */
using System.Collections.Generic;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Settings;

namespace CoreLib
{
    public class ClientOptions: TextFileContext
    {
        private readonly IList<AlertLogEntryModel> _alertLogEntries = new List<AlertLogEntryModel>();

        public ClientOptions(IAlertSystem alertSystem, IPingServer pingServer)
        {
            var eventLog = alertSystem.GetAlertLogEntries();
            // Caches the collector per SessionID for this constructor call, so a session that
            // appears many times costs one ping server lookup.
            var sessionCollectors = new Dictionary<string, ICollector>();
            foreach (var entry in eventLog)
            {
                ICollector collector;
                if (sessionCollectors.ContainsKey(entry.SessionID))
                {
                    collector = sessionCollectors[entry.SessionID];
                }
                else
                {
                    var collectorID = pingServer.GetCollectorIDBySessionID(entry.SessionID);
                    collector = pingServer.GetCollectorByID(collectorID);
                    // When the ID gives no collector, LoadSession is called for the session and
                    // the ID it returns is looked up instead.
                    if (collector == null)
                    {
                        var collectorLoaded = pingServer.LoadSession(entry.SessionID);
                        collector = pingServer.GetCollectorByID(collectorLoaded);
                    }
                    sessionCollectors.Add(entry.SessionID, collector);
                }
                var model = new AlertLogEntryModel(entry, collector.TargetHost.FullDisplayName);
                _alertLogEntries.Add(model);
            }
        }

        public IEnumerable<AlertLogEntryModel> LogEntries => _alertLogEntries;
    }
}
