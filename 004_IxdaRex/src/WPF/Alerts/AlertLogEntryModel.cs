using System;
using Seldevel.Alerts;

namespace IxdaRex.WPF.Alerts
{
    /// <summary>
    /// A read-only view of an alert log entry, paired with a caller-supplied host name. The
    /// properties read the entry on each access.
    /// </summary>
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
