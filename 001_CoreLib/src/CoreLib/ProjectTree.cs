using MimeKit;
using Seldevel.Alerts;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that's used when an action has been executed for a given alert, regardless
    /// of whether the action is an alert action or the post-alert action both specified in the alert.
    /// </summary>
    /// <param name="alert">The triggered alert instance.</param>
    /// <param name="action">The executed action.</param>
    public delegate void ProjectTree(Alert alert, AlertAction action, string message);
}
