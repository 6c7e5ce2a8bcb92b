/*
 * Log record with Member-numbered properties that links alert, action, condition, session and host
 * IDs with a timestamp, a condition state and an action description.
 */
using System;
using Remoting;
using Seldevel.Alerts;

namespace Seldevel.Alerts;

[Contract(1)]
public interface IAlertLogEntry
{
    [Member(1)]
    int ID { get; set; }

    [Member(2)]
    int AlertID { get; set; }

    [Member(3)]
    int AlertActionID { get; set; }

    [Member(4)]
    string AlertActionType { get; set; }

    [Member(5)]
    int AlertConditionID { get; set; }

    [Member(6)]
    string SessionID { get; set; }

    [Member(7)]
    int HostID { get; set; }

    [Member(8)]
    DateTime Timestamp { get; set; }

    /// <summary>
    /// Uses the four-value ConditionTriggeredState, so the record carries both pass or fail and
    /// whether that result changed.
    /// </summary>
    [Member(9)]
    ConditionTriggeredState ConditionState { get; set; }

    [Member(10)]
    string ActionDesc { get; set; }
}
