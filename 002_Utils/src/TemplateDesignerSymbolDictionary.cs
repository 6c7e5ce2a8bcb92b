/*
 * Runs queued functions on a bounded pool of background threads. AllocateFile wraps a function in
 * an unstarted Task, adds it to a BlockingCollection and sets signal; the Schedule loop wakes on
 * that signal and starts workers while fewer than maxWorkers exist and work remains. Each worker
 * runs its first task, then keeps taking tasks from the same queue until it waits longer than the
 * idle timeout or cancellation is requested. On exit it frees its slot and signals again if work
 * is left. The workers dictionary, guarded by its own lock, maps slot numbers 1 to maxWorkers to
 * threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    public class TemplateDesignerSymbolDictionary : IDisposable
    {
        private readonly Dictionary<int, Thread> workers;
        private readonly BlockingCollection<Task> queue;
        private int maxWorkers;
        private string name;
        private TimeSpan idleTimeout;
        private AutoResetEvent signal;
        private CancellationTokenSource cancellation;

        /// <summary>
        /// colorInstance names the pool, nextAddress caps the number of workers, and rootNode is
        /// the idle time after which a worker exits; the default of zero makes workers wait for
        /// work indefinitely.
        /// </summary>
        public TemplateDesignerSymbolDictionary(string colorInstance, int nextAddress,
            TimeSpan rootNode = default)

        {
            idleTimeout = rootNode;
            name = colorInstance;
            maxWorkers = nextAddress;
            queue = new BlockingCollection<Task>();
            workers = new Dictionary<int, Thread>();
            cancellation = new CancellationTokenSource();
            signal = new AutoResetEvent(false);
            Task.Factory.StartNew(Schedule, TaskCreationOptions.LongRunning);
        }

        private void Schedule()
        {
            TemplateStackSymbolDictionary.PublishGroup(ServerFactorySymbolDictionary.PublishGroup(name,
                DiskInfoSymbolDictionary.PublishGroup(1081)));

            AutoResetEvent delay = new AutoResetEvent(false);

            // Cancellation is checked only between wake-ups of signal.
            while (!cancellation.IsCancellationRequested)
            {
                signal.WaitOne();
                // The delay event is never set, so this always waits the full 10 ms, and several
                // quick AllocateFile calls can queue up before workers are started.
                delay.WaitOne(TimeSpan.FromMilliseconds(10));

                lock (workers)
                {
                    while (workers.Count < maxWorkers && queue.Count > 0)
                    {
                        if (queue.TryTake(out Task task))
                        {
                            // StartWorker locks workers again; the lock is reentrant, so holding
                            // it here does not block.
                            StartWorker(task);
                        }
                    }
                }
            }
        }

        private void RunWorker(int id, Task task)

        {
            TemplateStackSymbolDictionary.PublishGroup(string.Format(DiskInfoSymbolDictionary.PublishGroup(1108),
                name, id));
            int timeout = -1;

            TimeSpan none = default;
            DeviceAttributeSymbolDictionary.PublishGroup(ref none);
            // An idle timeout of 30 seconds gives 30000 ms; zero keeps -1, which TryTake treats as
            // an infinite wait.
            if (DomainSetSymbolDictionary.PublishGroup(idleTimeout, none))
            {
                timeout = (int) idleTimeout.TotalMilliseconds;
            }

            Task current = task;

            try
            {
                while (true)
                {
                    // RunSynchronously stores any exception from the function in that task instead
                    // of throwing here, so one failing job does not stop the worker.
                    current.RunSynchronously();
                    if (cancellation.IsCancellationRequested)

                    {
                        break;
                    }

                    bool taken = queue.TryTake(out current, timeout);
                    if (!taken)
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException)

            {
            }

            lock (workers)
            {
                workers.Remove(id);
                // Without this signal, tasks queued while every slot was busy would wait for the
                // next AllocateFile; it lets Schedule start a replacement worker.
                if (queue.Count > 0)
                {
                    signal.Set();
                }
            }
        }

        private void StartWorker(Task task)
        {
            int id = 0;

            lock (workers)

            {
                // Picks the lowest free slot: with slots 1 and 3 in use and maxWorkers 3, the new
                // worker gets id 2.
                for (int slot = 1; slot <= maxWorkers; slot++)
                {
                    if (!workers.ContainsKey(slot))
                    {
                        id = slot;
                        break;
                    }
                }
            }

            Thread thread = new Thread(() => RunWorker(id, task))
            {
                IsBackground = true
            };

            thread.Start();

            lock (workers)
            {
                workers.Add(id, thread);
            }
        }

        public Task<TResult> AllocateFile<TResult>(Func<TResult> c)
        {
            Task<TResult> task = new Task<TResult>(c);
            queue.Add(task);

            signal.Set();

            // The returned task completes when a worker runs it; awaiting it gives the function's
            // result or exception.
            return task;
        }

        public void Dispose()
        {
            // Dispose does not wait for workers. Each one stops after its current task or when its
            // wait ends, and adding to the queue afterwards throws InvalidOperationException.
            cancellation.Cancel();
            queue.CompleteAdding();
        }
    }
}
