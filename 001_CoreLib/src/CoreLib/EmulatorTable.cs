namespace CoreLib
{
    using ScreenService;
    using Seldevel.Model;
    using System.Threading;
    using System.Threading.Tasks;
    using TaskHandleTask = System.Threading.Tasks.Task;
    using System;

    /// <summary>
    /// Status notifier for a background task: relays progress, messages and exceptions to
    /// listeners.
    /// </summary>
    public class EmulatorTable : WindowSet
    {

        int count;
        TaskHandleTask task;
        public event CommandSettings OnStatusChanged;
        public event LineEventArgs OnMessagePosted;
        public event PathSettings OnExceptionRaised;
        public event StreamSerializer OnCompleted;
        event CommandSettings WindowSet.PublishGroup { add => OnStatusChanged += value; remove => OnStatusChanged -= value; }
        event LineEventArgs WindowSet.QuoteDrive { add => OnMessagePosted += value; remove => OnMessagePosted -= value; }
        event PathSettings WindowSet.NavigateControl { add => OnExceptionRaised += value; remove => OnExceptionRaised -= value; }
        event StreamSerializer WindowSet.AllocateFile { add => OnCompleted += value; remove => OnCompleted -= value; }


        public int Count { get { return count; } set { count = value; } }
        public TaskHandleTask BatchTask { get { return task; }set { task = value; } }

        /// <summary>
        /// One source for the object's lifetime; once cancelled it stays cancelled, since the
        /// setter is private and never called.
        /// </summary>
        System.Threading.CancellationTokenSource cancelToken = new CancellationTokenSource();

        public System.Threading.CancellationTokenSource CancelToken
        {
            get { return cancelToken; }
            private set { cancelToken = value; }
        }
        string lastStatusMessage;

        public string LastStatusMessage
        {
            get { return lastStatusMessage; }
            private set { lastStatusMessage = value; }
        }






        /// <summary>
        /// Only non-null status text replaces LastStatusMessage and is posted as a message; the
        /// status event fires for every update.
        /// </summary>
        public void FindXmlFile(IProgressChangedEventArgs e)
        {
            if (e.StatusMessage != null)
            {
                LastStatusMessage = e.StatusMessage;
                OnMessagePosted?.Invoke(e.StatusMessage);
            }
            OnStatusChanged?.Invoke(e);
        }
        /// <summary>
        /// Posts a message without changing LastStatusMessage.
        /// </summary>
        public void DisableDatabase(string message)
        {
            OnMessagePosted?.Invoke(message);
        }
        public void UncheckPane(string message, Exception exception)
        {
            OnExceptionRaised?.Invoke(message, exception);
        }

        public EmulatorTable()
        {
        }
    }
}
