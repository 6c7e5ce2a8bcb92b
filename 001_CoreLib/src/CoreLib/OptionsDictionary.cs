using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of the offline state of a sentinel
    /// (i.e. being that it is offline).
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="ISentinelOfflineNotificationArgs"/>.</param>
    public delegate void OptionsDictionary(ISentinelOfflineNotificationArgs args);
}
