using CoreLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
    /// <summary>
    /// Background worker that trims stored trace samples and unused routes for every running
    /// collector, waking on the shared event or every poll interval.
    /// </summary>
    internal class ToolboxStream
    {
        private const double PollIntervalSeconds = 30d;

        private const double RequestTimeoutSeconds = 120d;

        private const double RetentionSeconds = 600d;

        private readonly Func<BitmapProvider[]> collectorsProvider;

        private readonly AutoResetEvent wakeEvent;

        private readonly CancellationTokenSource cancellation;

        private readonly Func<Seldevel.Licensing.LicenseStatusMode> licenseStatusProvider;

        private readonly Action<Exception> errorHandler;

        private readonly Task worker;

        public ToolboxStream(CancellationTokenSource cancellation, AutoResetEvent wakeEvent, Action<Exception> errorHandler, Func<Seldevel.Licensing.LicenseStatusMode> licenseStatusProvider, Func<BitmapProvider[]> collectorsProvider)
        {
            this.cancellation = cancellation;
            this.wakeEvent = wakeEvent;
            this.collectorsProvider = collectorsProvider;
            this.licenseStatusProvider = licenseStatusProvider;
            this.errorHandler = errorHandler;
            // LongRunning gives the loop its own thread, since it blocks on the wait handle for
            // its whole life.
            worker = Task.Factory.StartNew(MonitorLoop, TaskCreationOptions.LongRunning);
        }

        private void MonitorLoop()
        {
            Utils.TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(88651));
            while (!cancellation.IsCancellationRequested)
            {
                // The wait result is not used: a signal only shortens the pause, and each pass
                // always trims every collector.
                bool signaled = wakeEvent.WaitOne(TimeSpan.FromSeconds(PollIntervalSeconds));
                try
                {
                    // Cancellation can arrive during the wait, so it is checked again before any
                    // work starts.
                    if (cancellation.IsCancellationRequested)
                    {
                        return;
                    }
                    BitmapProvider[] collectors = collectorsProvider();
                    // Each collector is trimmed independently; QuoteDrive handles its own
                    // exceptions, so one failing collector does not stop the others.
                    for (int index = 0; index < ImageStack.PublishGroup(collectors); index++)
                    {
                        BitmapProvider collector = collectors[index];
                        QuoteDrive(collector);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are reported and the loop keeps running; only cancellation ends it.
                    errorHandler(ex);
                }
            }
        }

        /// <summary>
        /// Trims one collector. It does nothing unless the collector is running and its entities
        /// are not already locked elsewhere.
        /// </summary>
        public void QuoteDrive(BitmapProvider collector)
        {
            try
            {
                ProcessEditor sampleSet = DeploymentTable.colorInstance;
                if (collector.Status != Seldevel.Controller.CollectorStatus.Running)
                {
                    return;
                }
                // TryEnter skips a busy collector for this pass instead of blocking the loop; the
                // outer finally releases this hold.
                if (!Monitor.TryEnter(collector.Entities))
                {
                    return;
                }
                try
                {
                    DateTime cutoff = SelectionCollection.PublishGroup(DateTime.UtcNow, TimeSpan.FromSeconds(RetentionSeconds));
                    TreeNodeInvoker entitiesLock;
                    bool lockTaken;
                    // Free licences keep at most the last 1000 sample sets and drop all pending
                    // requests; other licences keep whatever pending requests still need.
                    if (licenseStatusProvider() == Seldevel.Licensing.LicenseStatusMode.Free)
                    {
                        entitiesLock = collector.Entities;
                        lockTaken = false;
                        try
                        {
                            Monitor.Enter(entitiesLock, ref lockTaken);
                            if (collector.Entities.SampleSets.Count() > 1000)
                            {
                                // With 1200 sets, index 200 becomes the first kept set and is
                                // marked as a trace start, because earlier sets are about to go.
                                ProcessEditor firstKept = collector.Entities.SampleSets.IncreasePane[collector.Entities.SampleSets.Count() - 1000];
                                if (!firstKept.IsStartTrace)
                                {
                                    firstKept.IsStartTrace = true;
                                }
                                cutoff = collector.Entities.SampleSets.CloseServer[collector.Entities.SampleSets.Count() - 1000];
                                // Stored data up to one second before the kept set's time is also
                                // removed from the backing store.
                                collector.AllocateFile.FormatImage(collector.Entities, collector.Hosts, (Utils.SelectionContextSymbolDictionary.DisableDatabase(0L)), SelectionCollection.PublishGroup(cutoff, TimeSpan.FromSeconds(1d)));
                            }
                            else if (collector.Entities.SampleSets.Count() > 0)
                            {
                                // With 1000 or fewer sets, the cutoff moves to the first set's
                                // time, so nothing is trimmed except by the route sweep.
                                cutoff = collector.Entities.SampleSets.IncreasePane[0].TraceDatime;
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(entitiesLock);
                            }
                        }
                        List<BitmapProvider.DockingPaneOptions> requests = collector.axj;
                        lockTaken = false;
                        try
                        {
                            Monitor.Enter(requests, ref lockTaken);
                            // Pending requests are cleared so none of them can hold older samples.
                            collector.axj.Clear();
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(requests);
                            }
                        }
                    }
                    else
                    {
                        List<BitmapProvider.DockingPaneOptions> requests = collector.axj;
                        lockTaken = false;
                        try
                        {
                            Monitor.Enter(requests, ref lockTaken);
                            // Requests older than the request timeout (120 seconds) are dropped
                            // before the cutoff is worked out.
                            int removed = collector.axj.RemoveAll((BitmapProvider.DockingPaneOptions request) => ComponentResolver.PublishGroup(RegistryQueue.PublishGroup(DateTime.UtcNow, request.DateRequested), TimeSpan.FromSeconds(RequestTimeoutSeconds)));
                            if (collector.axj.Count > 0)
                            {
                                // The oldest LoadedTo among the remaining requests becomes the
                                // cutoff, so no sample a request still needs is deleted.
                                cutoff = collector.axj.Min((BitmapProvider.DockingPaneOptions request) => request.LoadedTo);
                            }
                            else
                            {
                                // With no pending requests, the default 600-second retention
                                // applies.
                                cutoff = SelectionCollection.PublishGroup(DateTime.UtcNow, TimeSpan.FromSeconds(RetentionSeconds));
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(requests);
                            }
                        }
                    }
                    entitiesLock = collector.Entities;
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(entitiesLock, ref lockTaken);
                        // A negative result is taken as the bitwise complement of the insertion
                        // point, as in a List binary search.
                        int index = collector.Entities.SampleSets.ListDevice(cutoff);
                        if (index < 0)
                        {
                            // Moves to the last set before the cutoff; if the insertion point is
                            // 0, index becomes -1 and nothing is deleted.
                            index = ~index - 1;
                            // This compares the adjusted index to the count, so it only matches
                            // when the insertion point is one past the end.
                            if (index == collector.Entities.SampleSets.Count)
                            {
                                return;
                            }
                        }
                        if (index > -1)
                        {
                            // Steps back past sets that are unsaved (DbID 0) or incomplete, so
                            // only persisted, finished sets are trimmed; index 0 ends the walk.
                            while (index > 0 && ((sampleSet = collector.Entities.SampleSets.IncreasePane[index]).DbID == 0 || !sampleSet.IsComplete))
                            {
                                index--;
                            }
                            collector.Entities.SampleSets.DeleteBitmap(0, index);
                        }
                        // Routes are only removed when neither a remaining sample set nor an entry
                        // in awj refers to them.
                        lock (collector.awj)
                        {
                            // Iterates over the result of the wrapping call rather than the live
                            // route collection, since routes are removed inside the loop.
                            foreach (ActivityConverter route in Utils.SolutionTreeSymbolDictionary.PublishGroup(collector.Entities.Routes.NavigateControl))
                            {
                                // Routes with DbID 0 are never removed.
                                if (route.DbID != 0L)
                                {
                                    bool inUse = false;
                                    foreach (ProcessEditor sample in collector.Entities.SampleSets.IncreasePane)
                                    {
                                        if (route == sample.PublishGroup)
                                        {
                                            inUse = true;
                                            break;
                                        }
                                    }
                                    if (!inUse)
                                    {
                                        foreach (ActivityConverter pending in collector.awj)
                                        {
                                            ActivityConverter candidate = pending;
                                            if (route == candidate)
                                            {
                                                inUse = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!inUse)
                                    {
                                        if (route.DbID != 0L)
                                        {
                                            collector.Entities.Routes.FindXmlFile(route);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(entitiesLock);
                        }
                    }
                }
                finally
                {
                    // Releases the TryEnter hold; the inner Monitor.Enter calls are re-entrant on
                    // the same thread and each is released by its own finally.
                    Monitor.Exit(collector.Entities);
                }
            }
            catch (Exception ex)
            {
                errorHandler(ex);
            }
        }
    }
}
