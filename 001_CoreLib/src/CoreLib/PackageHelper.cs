using Seldevel.Alerts;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// A delegate called upon an AlertCondition triggering for a specific trace, for one or more actions to be taken.
    /// </summary>
    /// <param name="alert">The alert holding the actions that is expected to be taken.</param>
    /// <param name="action">A particular action to take.</param>
    /// <param name="condition">The triggered alert condition.</param>
    /// <param name="state">The old condition state and newly cached state.</param>
    /// <param name="conditionDidChange">True if condition did not test previously (it's a newly created AlertState) or once tested, if
    /// the condition test result has changed (either from false to true or from true to false).</param>
    /// <param name="traceEventArgs">The trace to which this alert pertains.</param>
    public delegate void PackageHelper(Alert alert, AlertAction action, AlertCondition condition, DatabaseTree state, bool conditionDidChange, ITraceEventArgs traceEventArgs);
}
