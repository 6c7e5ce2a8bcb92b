/*
 * Alert condition that measures how long readings were above OverMS or NaN within a window ending
 * at each new sample's timestamp. It sums the time each such sample set covers, clipped to the
 * window. CurrentConditionState becomes DatabaseTree.rootNode when that total exceeds PercentOver
 * percent of the window, otherwise DatabaseTree.nextAddress.
 */
using System;
using CoreLib;
using Seldevel.Settings;
using Seldevel.Common;

namespace Seldevel.Alerts.Conditions
{
    public class LatencyOverTimeCondition: AlertCondition
    {
        public LatencyOverTimeCondition()
        {
        }

        public override string TypeID => "LatencyOverTimeCondition";

        public override string TypeName => "Latency Over Time";

        [Setting(600, ProductOS.NotSpecified, true)]
        public double SecondsToExamine { get; set; }

        [Setting(250, ProductOS.NotSpecified, true)]
        public float OverMS { get; set; }

        [Setting(5, ProductOS.NotSpecified, true)]
        public float PercentOver { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void NewSample(float sample, DateTime timeStamp)
        {
            // The collector's entity store stays locked for the whole evaluation, including the
            // range load, so the sample sets can't change mid-scan.
            lock (RootContext.Lookup(Collector).Entities)
            {
                var period = TimeSpan.FromSeconds(SecondsToExamine);
                var periodEnd = timeStamp;
                var periodStart = periodEnd - period;

                Collector.EnsureSampleRangeLoaded(periodStart, periodEnd, 2);

                var totalLatencyTime = TimeSpan.Zero;
                var sampleCounter = 0;
                // Walks from the last sample set backwards and stops at the first one stamped
                // before the window start, so the collection is expected to be in ascending time
                // order.
                for (var i = RootContext.Lookup(Collector).Entities.SampleSets.Count - 1; i >= 0; i--)
                {
                    sampleCounter++;
                    var set = RootContext.Lookup(Collector).Entities.SampleSets.Values[i];

                    var setBeforePeriodStart = (set.TraceDatime < periodStart);
                    if (setBeforePeriodStart)
                        break;

                    var sender = set.NavigateControl((ViewScope)Host);
                    var lostPackets = float.IsNaN(sender);
                    if (sender > this.OverMS || lostPackets)
                    {
                        var sampleActiveTime = TimeSpan.Zero;
                        // A set's duration is the gap since the previous set, except for a trace
                        // start or the first set, which use the trace interval.
                        if (set.IsStartTrace || i == 0)
                        {
                            sampleActiveTime = set.TraceInterval;
                        }
                        else
                        {
                            sampleActiveTime = set.TraceDatime - RootContext.Lookup(Collector).Entities.SampleSets.Values[i - 1].TraceDatime;
                        }

                        // Clips durations to the window: a set at start plus 3s with a 10s gap
                        // counts 3s, and a set exactly at the start counts zero and is skipped
                        // below.
                        var sampleActiveTimeAfterPeriodStart = set.TraceDatime - periodStart;
                        var sampleStartsBeforePeriod = (sampleActiveTime > sampleActiveTimeAfterPeriodStart);
                        if (sampleStartsBeforePeriod)
                        {
                            sampleActiveTime = sampleActiveTimeAfterPeriodStart;
                        }

                        if (sampleActiveTime > TimeSpan.Zero)
                        {
                            totalLatencyTime = totalLatencyTime + sampleActiveTime;
                        }
                    }
                }

                // Example: 600 seconds at 5 percent gives 30s. With one set every 10s, four
                // over-threshold sets (40s) trip it but three (30s) don't, since the test is
                // strict.
                var latencyOverThreshold = TimeSpan.FromMilliseconds(period.TotalMilliseconds * (this.PercentOver / 100.0));
                bool exceedsThreshold = (totalLatencyTime > latencyOverThreshold);
                CurrentConditionState = exceedsThreshold ? DatabaseTree.rootNode : DatabaseTree.nextAddress;
            }
        }
    }
}
