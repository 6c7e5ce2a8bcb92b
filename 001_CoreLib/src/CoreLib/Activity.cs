/*
 * Resolves a list of target address strings into host records, creates or updates a collector for
 * each one in a MemoryDictionary, and then starts all the collectors. QuoteBookmark parses every
 * target through a TargetResolver. For some addresses, the resolver queues work on a shared
 * throttler. Results are handled in the order they finish: each one is passed to the repository,
 * and status, per-target errors and a running percentage are raised through the events. BatchTask
 * completes once the result loop ends, whether it ran out of targets or was cancelled, and the
 * collectors are started only after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Utils;

namespace CoreLib
{
    public class Activity : WindowSet
    {
        /// <summary>
        /// Count calls Count() on this sequence at every progress report, so a lazily built
        /// sequence is enumerated again each time.
        /// </summary>
        private readonly IEnumerable<string> targetCollection;
        private readonly MemoryDictionary repository;
        private readonly TimeSpan interval;
        private readonly string category;
        /// <summary>
        /// When greater than zero, the record with this id is updated through ViewPackage, and
        /// addresses that pass the check in Resolve are looked up through FormSerializer. Zero, the
        /// default, creates or updates by host name and address instead.
        /// </summary>
        private readonly long recordId;
        /// <summary>
        /// Passed to FormSerializer.NavigateControl when a target's address is looked up.
        /// </summary>
        private FormEventArgs resolveContext;

        public Activity(FormEventArgs resolveContext, IEnumerable<string> targets, MemoryDictionary repository,
            TimeSpan interval, string category, long recordId = 0L)
        {
            this.resolveContext = resolveContext;
            this.targetCollection = targets;
            this.repository = repository;
            this.interval = interval;
            this.category = category;
            this.recordId = recordId;
            // Field initializers run before this body, so taskRef already exists and callers can
            // await BatchTask as soon as the object is built.
            BatchTask = taskRef.Task;
        }

        /// <summary>
        /// Used as the denominator of the progress percentage.
        /// </summary>
        public int Count => targetCollection.Count();

        private string lastStatusMessage;
        public string LastStatusMessage 
        {
            get => lastStatusMessage;
            private set => lastStatusMessage = value;
        }

        /// <summary>
        /// Stores the message first, so LastStatusMessage already holds it when the QuoteDrive
        /// handlers run.
        /// </summary>
        private void ReportStatus(string message)
        {
            LastStatusMessage = message;
            statusChanged?.Invoke(message);
        }

        private Task batchTask;
        /// <summary>
        /// Completes with a null result when the result loop in QuoteBookmark ends, before any
        /// collector is started.
        /// </summary>
        public Task BatchTask 
        {
            get => batchTask;
            private set => batchTask = value;
        }

        /// <summary>
        /// Checked only between finished targets, so cancelling stops handling further results but
        /// does not abort resolves already running.
        /// </summary>
        private CancellationTokenSource cancelToken = new CancellationTokenSource();
        private TaskCompletionSource<object> taskRef = new TaskCompletionSource<object>();

        public CancellationTokenSource CancelToken 
        {
            get => cancelToken;
            private set => cancelToken = value;
        }

        private CommandSettings progressChanged;
        /// <summary>
        /// The handler is combined with, or removed from, a snapshot of the field and written back
        /// with CompareExchange. The write is retried if another thread changed the field in
        /// between, so concurrent subscriptions are not lost. The other three events follow the
        /// same pattern.
        /// </summary>
        public event CommandSettings PublishGroup
        {
            add
            {
                CommandSettings comparand;
                CommandSettings instance;
                do
                {
                    comparand = progressChanged;
                    instance = ProjectCollection.PublishGroup(Delegate.Combine(comparand, value));
                } while (Interlocked.CompareExchange(ref progressChanged, instance, comparand) != comparand);
            }
            remove
            {
                CommandSettings comparand;
                CommandSettings instance;
                do
                {
                    comparand = progressChanged;
                    instance = ProjectCollection.PublishGroup(Delegate.Remove(comparand, value));
                } while (Interlocked.CompareExchange(ref progressChanged, instance, comparand) != comparand);
            }
        }

        private LineEventArgs statusChanged;
        /// <summary>
        /// Raised by ReportStatus with each status message.
        /// </summary>
        public event LineEventArgs QuoteDrive
        {
            add
            {
                LineEventArgs comparand;
                LineEventArgs instance;
                do
                {
                    comparand = statusChanged;
                    instance = PartitionResolver.PublishGroup(Delegate.Combine(comparand, value));
                } while (Interlocked.CompareExchange(ref statusChanged, instance, comparand) != comparand);
            }
            remove
            {
                LineEventArgs comparand;
                LineEventArgs instance;
                do
                {
                    comparand = statusChanged;
                    instance = PartitionResolver.PublishGroup(Delegate.Remove(comparand, value));
                } while (Interlocked.CompareExchange(ref statusChanged, instance, comparand) != comparand);
            }
        }
        
        private PathSettings errorOccurred;
        /// <summary>
        /// Raised with a message and the exception whenever one target fails or one collector fails
        /// to start.
        /// </summary>
        public event PathSettings NavigateControl
        {
            add
            {
                PathSettings comparand;
                PathSettings instance;
                do
                {
                    comparand = errorOccurred;
                    instance = GroupStream.PublishGroup(Delegate.Combine(comparand, value));
                } while (Interlocked.CompareExchange(ref errorOccurred, instance, comparand) != comparand);
            }
            remove
            {
                PathSettings comparand;
                PathSettings instance;
                do
                {
                    comparand = errorOccurred;
                    instance = GroupStream.PublishGroup(Delegate.Remove(comparand, value));
                } while (Interlocked.CompareExchange(ref errorOccurred, instance, comparand) != comparand);
            }
        }

        private StreamSerializer messagePosted;
        /// <summary>
        /// Raised with plain messages when the run is cancelled and just before collectors are
        /// started.
        /// </summary>
        public event StreamSerializer AllocateFile
        {
            add
            {
                StreamSerializer comparand;
                StreamSerializer instance;
                do
                {
                    comparand = messagePosted;
                    instance = ImageConverter.PublishGroup(Delegate.Combine(comparand, value));
                } while (Interlocked.CompareExchange(ref messagePosted, instance, comparand) != comparand);
            }
            remove
            {
                StreamSerializer comparand;
                StreamSerializer instance;
                do
                {
                    comparand = messagePosted;
                    instance = ImageConverter.PublishGroup(Delegate.Remove(comparand, value));
                } while (Interlocked.CompareExchange(ref messagePosted, instance, comparand) != comparand);
            }
        }

        /// <summary>
        /// Wraps an address lookup failure in a message naming the host, keeping the lookup error
        /// as the inner exception.
        /// </summary>
        private class HostResolveException : Exception
        {
            public HostResolveException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
        }

        public async Task QuoteBookmark()
        {
            // Runs over the targets given to the constructor.
            await QuoteBookmark(targetCollection);
        }

        private async Task QuoteBookmark(IEnumerable<string> targets)
        {
            // Shares the throttler and this Activity with every resolve lambda.
            var state = new TargetResolver();
            state.owner = this;

            var stateRef = state;

            var cmds = new List<ICollector>();

            // The throttler lives only for the result loop; it is disposed at the end of this
            // block, before the collectors are started.
            using (stateRef.throttler = new TemplateDesignerSymbolDictionary(ViewTree.PublishGroup(98806), 40,
                default(TimeSpan)))
            {
                var result = targets.Select(target => stateRef.Resolve(target));

                // ToList runs Resolve for every target here, so all parsing happens at once and
                // every task exists before the first wait.
                var tasks = result.ToList();

                var i = 0;
                // Each pass removes exactly one task, so the loop ends after one pass per target
                // unless it is cancelled.
                while (tasks.Count > 0)
                {
                    if (CancelToken.IsCancellationRequested)
                    {
                        messagePosted?.Invoke(ViewTree.PublishGroup(98865));
                        break;
                    }

                    // Blocks until any remaining task is done and returns its index in the array.
                    // That index matches the list, because the array is rebuilt from the list on
                    // each pass.
                    var pos = Task.WaitAny(tasks.ToArray());
                    var task = tasks[pos];
                    tasks.RemoveAt(pos);

                    try
                    {
                        // The task is already complete; awaiting it yields the PageProvider or
                        // rethrows the task's own exception into the catch below.
                        var r = await task;

                        // A failure in either repository call is handled like a resolve failure:
                        // it is reported, and no collector is added.
                        ICollector CurrDevice;
                        //根据Hostname或者ip建立/更新数据库记录，并获得“采集器”对象   
                        if (recordId > 0L)
                        {
                            CurrDevice = await repository.ViewPackage(r.Unparsed, category, interval, recordId);
                        }
                        else
                        {
                            CurrDevice = await repository.UpdateBuilder(r.Unparsed, r.Hostname, r.IPAddress, category,
                                interval, true);
                        }
                        cmds.Add(CurrDevice);

                        // The host name is shown when the target had one; otherwise only the
                        // collector's address is reported.
                        if (!string.IsNullOrEmpty(r.Hostname))
                        {
                            ReportStatus(string.Format(ViewTree.PublishGroup(98896), r.Hostname, CurrDevice.TargetHost.IPAddress));
                        }
                        else
                        {
                            ReportStatus(string.Format(ViewTree.PublishGroup(98939), CurrDevice.TargetHost.IPAddress));
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failed target does not stop the others.
                        errorOccurred?.Invoke($"{ViewTree.PublishGroup(98982)}{ex.Message}", ex);
                    }
                    finally
                    {
                        //报告进度
                        ++i;
                        // Runs in finally, so failed targets count too. For example, the 3rd of 4
                        // targets gives 3 / 4 * 100 = 75, and the last gives 100 unless the loop
                        // was cancelled earlier.
                        var percents = (float)i /(float)Count * 100f;
                        progressChanged?.Invoke(new ProgressChangedEventArgs() { ProgressPercent = percents });
                    }
                }

                // Also reached after a cancel break, so BatchTask signals the end of the loop, not
                // that every target was handled.
                taskRef.SetResult(null);
            }

            messagePosted?.Invoke(ViewTree.PublishGroup(4656));
            // Collectors are started one by one, in the order their targets finished; a Start that
            // throws is reported and the rest still start.
            foreach (var c in cmds)
            {
                try
                {
                    c.Start();
                }
                catch (Exception ex)
                {
                    errorOccurred?.Invoke($"{ViewTree.PublishGroup(99017)}{ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Carries what each Resolve call needs: the throttler created by QuoteBookmark, and the
        /// owning Activity for status and settings.
        /// </summary>
        private sealed class TargetResolver
        {
            public TemplateDesignerSymbolDictionary throttler;

            public Activity owner;

            /// <summary>
            /// Returns one task per address: faulted on a parse error, queued on the throttler when
            /// the address passes the ConfigTypeSymbolDictionary check, and otherwise already
            /// completed with the parsed target.
            /// </summary>
            internal Task<PageProvider> Resolve(string address)
            {
                PageProvider target;
                // A line that does not parse is that target's failure, which the loop reports.
                try { target = PageProvider.Parse(address, true); }
                catch (Exception ex) { return Task.FromException<PageProvider>(ex); }

                if (Utils.ConfigTypeSymbolDictionary.PublishGroup(target.IPAddress))
                {
                    return throttler.AllocateFile(() =>
                    {
                        // Reported when the queued work runs, not when it is queued.
                        owner.ReportStatus($"{ViewTree.PublishGroup(98741)}{target.Hostname}{ViewTree.PublishGroup(98762)}");

                        if (owner.recordId > 0L)
                        {
                            try
                            {
                                // The returned address overwrites the parsed one on the same
                                // PageProvider object, which is also what the task returns.
                                var ip = FormSerializer.NavigateControl(owner.resolveContext, target);
                                target.IPAddress = ip;
                                return target;
                            }
                            catch (Exception ex)
                            {
                                //捕获DNS错误
                                throw new HostResolveException($"{ViewTree.PublishGroup(98769)}{target.Hostname}{ViewTree.PublishGroup(217)}{ex.Message}", ex);
                            }
                        }

                        // Without a record id, the throttled work only reports status and returns
                        // the target unchanged.
                        return target;
                    });
                }
                // Returns the parsed target as it stands, without throttling.
                return Task.FromResult(target);
            }
        }
    }
}
