/*
 * Runs a function on a dedicated background thread and exposes its outcome through a
 * TaskCompletionSource, racing it against a timer and a cancellation token. A shared TimeoutState
 * holds the function, the completion source and the thread. The thread's result or exception, the
 * timer's continuation and the token's callback each try to finish the same task, and whichever
 * comes first wins, because the Try methods do nothing once the task is complete.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    public static class ConnectionSetSymbolDictionary
    {
        /// <summary>
        /// Runs the function on a thread of its own. The task gives its result, or is cancelled
        /// when the timeout passes or the token is cancelled first.
        /// </summary>
        public static Task<T> PublishGroup<T>(Func<T> func, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var state = new TimeoutState<T> { func = func, completion = new TaskCompletionSource<T>() };
            state.thread = new Thread(state.Run) { IsBackground = true };
            state.thread.Start();
            // OnlyOnRanToCompletion keeps OnTimeout from running when the token cancels the delay
            // first, so that case is left to OnCanceled.
            Task.Delay(timeout, cancellationToken).ContinueWith(state.OnTimeout, TaskContinuationOptions.OnlyOnRanToCompletion);
            // A token that is already cancelled runs OnCanceled at once, so the returned task is
            // cancelled before the caller receives it.
            cancellationToken.Register(state.OnCanceled);
            return state.completion.Task;
        }

        private sealed class TimeoutState<T>
        {
            public Func<T> func;
            public TaskCompletionSource<T> completion;
            public Thread thread;

            internal void Run()
            {
                try
                {
                    T result = func();
                    completion.TrySetResult(result);
                }
                catch (Exception e)
                {
                    // Failures in the function fault the task rather than escaping the thread.
                    completion.TrySetException(e);
                }
            }

            internal void OnTimeout(Task task)
            {
                try
                {
                    thread.Abort();
                }

                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                    // ignored
                }

                // Any exception from Abort is ignored, so the task is cancelled whether or not the
                // thread stopped; a result that arrives later is dropped by TrySetResult.
                completion.TrySetCanceled();
            }

            internal void OnCanceled()
            {
                try
                {
                    thread.Abort();
                }

                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                    // ignored
                }

                completion.TrySetCanceled();
            }
        }
    }
}
