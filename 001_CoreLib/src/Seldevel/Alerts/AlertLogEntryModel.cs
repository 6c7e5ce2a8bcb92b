/*
 * Wraps one alert log entry for display. Description, condition state and timestamp are read from
 * the entry on each access, while the host name is fixed at construction.
 */
using Seldevel.Controller;
using System;

namespace Seldevel.Alerts
{
    public class AlertLogEntryModel
    {
        private readonly AlertLogEntry _entry;

        public AlertLogEntryModel(AlertLogEntry entry, string hostName)
        {
            _entry = entry;
            HostName = hostName;
        }

        public string Description => _entry.ActionDesc;
        public ConditionTriggeredState ConditionState => _entry.ConditionState;
        public DateTime Timestamp => _entry.Timestamp;
        public string HostName { get; }
    }
}
