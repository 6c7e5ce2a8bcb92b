/*
 * Throttles calls to an action. ThrottleState runs the first value at once, then for one interval
 * keeps only the newest value that arrives, overwriting older ones, and runs that kept value when
 * the interval ends. Its gate lock guards isBusy and pending, while the action itself runs outside
 * the lock.
 */
using System;
using System.Threading.Tasks;

namespace Utils
{
    public static class StreamEventArgsSymbolDictionary
    {
        private sealed class ThrottleState<T>
        {
            public bool isBusy;
            public T pending;
            public Action<T> action;

            public TimeSpan interval;
            public Action<Task> continuation;
            private readonly object gate = new object();

            internal void Invoke(T value)
            {
                lock (gate)
                {
                    if (isBusy)
                    {
                        pending = value;
                        return;
                    }

                    isBusy = true;
                }

                action.Invoke(value);
                // The Release delegate is created on the first call and cached in continuation for
                // reuse.
                Task.Delay(interval).ContinueWith(continuation ?? (continuation = Release));
            }

            internal void Release(Task task)
            {
                T value;
                lock (gate)
                {
                    isBusy = false;
                    value = pending;
                    pending = default(T);
                }
                // A pending value equal to default(T), such as 0 or null, counts as no value and
                // is dropped.
                if (!Equals(value, default(T)))
                {
                    action.Invoke(value);
                }
            }
        }
    }
}
