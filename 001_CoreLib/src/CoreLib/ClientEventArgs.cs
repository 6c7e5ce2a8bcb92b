using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers that a summary has changed.
    /// </summary>
    /// <param name="args">An implementation of the <see cref="ISummaryChangedEventArgs"/></param>
    public delegate void ClientEventArgs(ISummaryChangedEventArgs args);
}
