/*
 * Member-numbered arguments for a fired client alert action: the alert, host, session and action
 * identity, the action as a serialized string, two condition flags and the trace event arguments.
 */
using Remoting;
using Seldevel.Model;

namespace Seldevel.Alerts;

[Contract(1)]
public interface IClientAlertActionEventArgs
{
    [Member(1)]
    int AlertID { get; set; }

    [Member(2)]
    string AlertName { get; set; }

    [Member(3)]
    int HostID { get; set; }

    [Member(4)]
    string SessionID { get; set; }

    [Member(5)]
    int AlertActionID { get; set; }

    [Member(6)]
    string AlertActionType { get; set; }

    [Member(7)]
    string SerializedAlertAction { get; set; }

    /// <summary>
    /// Together with ConditionStateChanged, this flag can express the same four cases as
    /// ConditionTriggeredState.
    /// </summary>
    [Member(8)]
    bool ConditionStatePassed { get; set; }

    [Member(9)]
    bool ConditionStateChanged { get; set; }

    [Member(10)]
    ITraceEventArgs TraceEventArgs { get; set; }
}
