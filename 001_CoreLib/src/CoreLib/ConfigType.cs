using System;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// A delegate that can be used to notify subscribers (representing different "presenters") of a route hop STAT to update
    /// on a particular data point as the trace progresses.  This delegate tells the consumer what to do and how long to sleep between queries
    /// to get the needed information (i.e. the <c>PingInterval</c>).
    /// </summary>
    /// <param name="interhopDelay">The <see cref="TimeSpan"/> representing how long should elapse between queries.</param>
    /// <param name="isStartTrace">A <see cref="bool"/> describing whether trace is just now beginning.</param>
    /// <param name="forcePausedTreshold">A <see cref="DateTime"/> describing when the trace was last suspended.</param>
    public delegate void ConfigType(TimeSpan interhopDelay, bool isStartTrace, DateTime forcePausedTreshold);
}
