using System;
using System.Windows.Threading;

namespace IxdaRex
{
    /// <summary>
    /// Hands work to a dispatcher's thread.
    /// </summary>
    public static class ProjectQueue
    {
        /// <summary>
        /// Posts the action to the dispatcher's queue at the given priority and returns at once.
        /// </summary>
        public static void PublishGroup(Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            dispatcher.BeginInvoke(action, priority);
        }
    }
}
