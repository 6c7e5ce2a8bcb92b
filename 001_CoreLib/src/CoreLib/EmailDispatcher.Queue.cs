using Seldevel.Alerts.Actions;

namespace CoreLib
{
    using System;
    using System.Linq;

    partial class EmailDispatcher
    {
        private static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Sends the queued e-mails one by one; an e-mail that fails stays queued and is tried
        /// again after RetryInterval or at the next enqueue.
        /// </summary>
        private void ProcessQueue()
        {
            while (true)
            {
                queueSignal.WaitOne(RetryInterval);
                SendEmail[] emails;
                lock (pendingEmails)
                {
                    emails = pendingEmails.ToArray();
                }
                foreach (var email in emails)
                {
                    try
                    {
                        email.Send().Wait();
                        Remove(email);
                    }
                    catch (Exception)
                    {
                        // Kept for the next round.
                    }
                }
            }
        }
    }
}
