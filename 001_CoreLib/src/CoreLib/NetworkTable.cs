using Seldevel.Alerts;

namespace CoreLib
{
    /// <summary>
    /// A delegate that's called when an action of <paramref name="alert"/>
    /// will be executed.
    /// </summary>
    /// <param name="alert">The alert containing the action.</param>
    /// <param name="action">The action to be executed.</param>
    public delegate void NetworkTable(Alert alert, AlertAction action);
}
