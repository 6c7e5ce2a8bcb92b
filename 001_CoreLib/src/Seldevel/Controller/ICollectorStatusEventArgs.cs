/*
 * Reports, by CollectorID, a collector's action and its new status, and flags whether this is its
 * first start.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface ICollectorStatusEventArgs
{
    [Member(1)]
    string CollectorID { get; set; }

    [Member(2)]
    CollectorAction Action { get; set; }

    [Member(3)]
    CollectorStatus NewStatus { get; set; }

    [Member(4)]
    bool FirstTimeStarted { get; set; }
}
