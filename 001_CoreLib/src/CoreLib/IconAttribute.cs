/*
 * Watches a dispatcher for stalls. A long-running background loop repeatedly hands Beat to the
 * dispatch delegate and waits for Beat to signal the heartbeat event. When no signal arrives
 * within rootNode seconds and the deadline check passes, it calls onFrozen with a
 * UIFrozenException. QuoteDrive creates the single instance, PublishGroup skips the next check,
 * and NavigateControl or the finalizer stops the loop.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using Utils;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public class IconAttribute
    {
        const double LoopIntervalSeconds = 5D;
        const double DefaultTimeoutSeconds = 60D;
        public static bool anp = true;
        static IconAttribute instance;
        private IconAttribute(System.Action<System.Action> dispatch, System.Action<UIFrozenException> onFrozen)
        {
            this.onFrozen = onFrozen;
            this.dispatch = dispatch;
            var task = Task.Factory.StartNew(WatchLoop, TaskCreationOptions.LongRunning);
        }

        System.Action<UIFrozenException> onFrozen;
        System.Action<System.Action> dispatch;
        CancellationTokenSource cancellation = new CancellationTokenSource();
        ManualResetEvent heartbeat = new ManualResetEvent(false);
        AutoResetEvent loopSignal = new AutoResetEvent(false);

        /// <summary>
        /// in seconds
        /// </summary>
        public static double rootNode = 60D;
        static bool skipCheck = false;
        static bool stopped = false;

        public static void PublishGroup()
        {
            skipCheck = true;
        }

        /// <summary>
        /// Only the first call creates the instance and starts the loop. Later calls are ignored,
        /// including after NavigateControl, because instance is never cleared.
        /// </summary>
        public static void QuoteDrive(System.Action<System.Action> dispatch, System.Action<UIFrozenException> onFrozen)
        {
            if (instance == null)
            {
                instance = new IconAttribute(dispatch, onFrozen);
            }
        }

        public static void NavigateControl()
        {
            var current = instance;
            if (current == null)
                return;
            current.Stop(true);
        }

        ~IconAttribute()
        {
            this.Stop(true);
        }

        private void WatchLoop()
        {
            Utils.TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(67624));

            while (cancellation.IsCancellationRequested == false)
            {
                if (anp)
                {
                    dispatch(Beat);
                    var deadline = ClientConverter.PublishGroup(DateTime.UtcNow, TimeSpan.FromSeconds(65));
                    // With the default rootNode of 60, this waits 59 seconds and then one more, 60
                    // in total, before treating the beat as missed.
                    var answered = heartbeat.WaitOne(TimeSpan.FromSeconds(rootNode - 1));
                    if (!answered)
                        answered = heartbeat.WaitOne(TimeSpan.FromSeconds(1));
                    if (!answered)
                    {
                        // A stop, a PublishGroup call or clearing anp during the wait suppresses
                        // the report.
                        if (!cancellation.IsCancellationRequested && !skipCheck && anp)
                        {
                            if (VectorResolver.PublishGroup(DateTime.UtcNow, deadline))
                            {
                                onFrozen(new UIFrozenException());
                            }
                        }
                    }
                }
                // skipCheck is reset on each pass, so PublishGroup excuses only the check in
                // progress or the next one.
                skipCheck = false;
                // Stop sets loopSignal, so the loop wakes without waiting the full five seconds.
                loopSignal.WaitOne(TimeSpan.FromSeconds(5));
                heartbeat.Reset();
            }
        }

        private void Stop(bool disposing)
        {
            // stopped is static, so after the first stop any later call does nothing.
            if (!stopped)
            {
                stopped = true;
                cancellation.Cancel();
                loopSignal.Set();
                heartbeat.Set();
            }
        }

        private void Beat()
        {
            var signalled = heartbeat.Set();
        }
    }
}
