/*
 * Keeps a process-wide queue of SendEmail items shared by every instance, guarded by a lock on the
 * list, and wakes a background loop through an auto-reset event whenever the queue changes.
 */
using Seldevel.Alerts.Actions;

namespace CoreLib
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    partial class EmailDispatcher
    {
        public EmailDispatcher()
        {
            // Each new instance starts its own long-running ProcessQueue task, though every
            // instance shares the same static queue and event.
            StartWorker();
        }

        static List<SendEmail> pendingEmails = new List<SendEmail>();
        /// <summary>
        /// Created signaled, so the first wait on it returns at once.
        /// </summary>
        static AutoResetEvent queueSignal = new AutoResetEvent(true);

        private void StartWorker()
        {
            var task = Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
        }
        internal void Enqueue(SendEmail email)
        {
            lock (EmailDispatcher.pendingEmails)
            {
                // An item already queued, as judged by Equals, is ignored and raises no signal.
                if (EmailDispatcher.pendingEmails.IndexOf(email) >= 0)
                {
                    return;
                }
                EmailDispatcher.pendingEmails.Add(email);
                queueSignal.Set();
            }
        }
        internal void Remove(SendEmail email)
        {
            lock (EmailDispatcher.pendingEmails)
            {
                EmailDispatcher.pendingEmails.Remove(email);
                queueSignal.Set();
            }
        }
    }
}
