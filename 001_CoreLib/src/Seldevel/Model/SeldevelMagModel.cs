/*
 * Defines plain settable carriers for connection state and progress event data, plus ProgressInfo,
 * a remotable service that reports progress. ProgressInfo keeps the last non-null status message,
 * raises ProgressChanged for each UpdateProgress call, raises CurrentOperationsCompleted on
 * request and cancels work through its token source. Both events attach and detach handlers
 * without locks.
 */
using System;
using System.Threading;

using Remoting;

using MagHubClient;

namespace Seldevel.Model
{
    [ConstructClass(ConstructType.InaccessibleStandard)]
    public class SentinelConnectionInfo : ISentinelConnectionInfo
    {
        public SentinelConnectionInfo() { }

        #region ISentinelConnectionInfo
        public MagHubClientConnectionState ConnectionState { get; set; }
        public int OpenSentinelSessions { get; set; }
        public string LastConnectionErrorMessage { get; set; }
        #endregion
    }    

    [ConstructClass(ConstructType.InaccessibleStandard)]
    public class MagnetoConnectionInfo : IMagnetoConnectionInfo
    {
        public MagnetoConnectionInfo() { }

        #region IMagnetoConnectionInfo
        public MagHubClientConnectionState ConnectionState { get; set; }

        public int OpenMagnetoSessions { get; set; }

        public string LastConnectionErrorMessage { get; set; }
        #endregion
    }

    [ConstructClass(ConstructType.InaccessibleStandard)]
    public class ProgressChangedEventArgs : IProgressChangedEventArgs
    {
        public ProgressChangedEventArgs() { }

        public float ProgressPercent { get; set; }
        public string StatusMessage { get; set; }
    }

    [HasSurrogateType(typeof(ProgressInfoProxy))]
    public class ProgressInfo : RemotableService, IProgressInfo
    {
        /// <summary>
        /// Exposed so work can take its Token; Cancel signals that token.
        /// </summary>
        public readonly CancellationTokenSource CancelTokenSource = new CancellationTokenSource();
        
        private Action currentOperationsCompleted;
        private CoreLib.CommandSettings progressChanged;

        public ProgressInfo(IServerTransport transport) : base(transport, CoreLib.ViewTree.PublishGroup(71036), false) { }

        public float TotalOperations { get; set; }
        public float CompletedOperations { get; set; }

        public event Action CurrentOperationsCompleted
        {
            // Retries until CompareExchange finds the field unchanged since it was read, so a
            // handler added concurrently by another thread is not lost.
            add { Action current = currentOperationsCompleted, previous; do { previous = current; Action combined = previous + value; current = Interlocked.CompareExchange(ref currentOperationsCompleted, combined, previous); } while (current != previous); }
            remove { Action current = currentOperationsCompleted, previous; do { previous = current; Action remaining = previous - value; current = Interlocked.CompareExchange(ref currentOperationsCompleted, remaining, previous); } while (current != previous); }
        }

        #region IProgressInfo
        public string LoaderID
        {
            get { return base.ContractID; }
        }

        string IProgressInfo.ContractID
        {
            get { return base.ContractID; }
            set { base.ContractID = value; }
        }

        public string LastStatusMessage { get; private set; }

        /// <summary>
        /// Same compare-and-swap retry as CurrentOperationsCompleted, applied to the progress
        /// delegate.
        /// </summary>
        public event CoreLib.CommandSettings ProgressChanged
        {
            add { CoreLib.CommandSettings current = progressChanged, previous; do { previous = current; CoreLib.CommandSettings combined = previous + value; current = Interlocked.CompareExchange(ref progressChanged, combined, previous); } while (current != previous); }
            remove { CoreLib.CommandSettings current = progressChanged, previous; do { previous = current; CoreLib.CommandSettings remaining = previous - value; current = Interlocked.CompareExchange(ref progressChanged, remaining, previous); } while (current != previous); }
        }

        public void SetCurrentOperationCompleted()
        {
            // The ?. reads the delegate once, so nothing is raised while no handler is attached.
            currentOperationsCompleted?.Invoke();
        }

        public void UpdateProgress(float percentComplete, string statusMessage = null)
        {
            // A null message leaves LastStatusMessage as it was, while the event args still carry
            // null for that update.
            if (statusMessage != null)
            {
                LastStatusMessage = statusMessage;
            }

            progressChanged?.Invoke(new ProgressChangedEventArgs()
            {
                ProgressPercent = percentComplete,
                StatusMessage = statusMessage,
            });
        }

        /// <summary>
        /// Signals cancellation to every token taken from CancelTokenSource.
        /// </summary>
        public void Cancel()
        {
            CancelTokenSource.Cancel();
        }
        #endregion
    }
}
