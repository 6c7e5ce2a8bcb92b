/*
 * Alert condition that counts how many of the most recent SamplesToExamine valid readings exceed
 * OverMS. Readings of -1 or NaN always count as over without using up the examined count.
 * CurrentConditionState becomes DatabaseTree.rootNode once that count reaches SamplesOver,
 * otherwise DatabaseTree.nextAddress.
 */
using System;
using System.Linq;
using CoreLib;
using Seldevel.Settings;
using Seldevel.Common;

namespace Seldevel.Alerts.Conditions
{
    public class LatencySampleCountCondition: AlertCondition
    {
        public LatencySampleCountCondition()
        {
        }

        public override string TypeID => "LatencyOverCountCondition";

        public override string TypeName => "Latency Over Sample Count";

        [Setting(10, ProductOS.NotSpecified, true)]
        public int SamplesToExamine { get; set; }

        [Setting(5, ProductOS.NotSpecified, true)]
        public int SamplesOver { get; set; }

        [Setting(100.0f, ProductOS.NotSpecified, true)]
        public float OverMS { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void NewSample(float sample, DateTime timeStamp)
        {
            lock (RootContext.Lookup(Collector).Entities)
            {
                var earliestTime = Collector.GetDataTemporals().Start;
                var now = DateTime.UtcNow;
                // When fewer sets are held than the window needs, more are loaded from five
                // minutes before PublishGroup up to now, but only if PublishGroup isn't earlier
                // than the collector's data start.
                if (RootContext.Lookup(Collector).Entities.SampleSets.Count < SamplesToExamine)
                {
                    if (RootContext.Lookup(Collector).Entities.PublishGroup >= earliestTime)
                    {
                        Collector.EnsureSampleRangeLoaded(RootContext.Lookup(Collector).Entities.PublishGroup - TimeSpan.FromMinutes(5), now, SamplesToExamine);
                    }
                }

                var samplesChecked = 0;
                var samplesOver = 0;
                // The predicate also runs for the set that makes samplesChecked reach the limit,
                // so that set's counts are included. Count() is what forces the lazy TakeWhile to
                // run at all. Example: a limit of 10 with two NaN sets in between scans 12 sets.
                var numberOfSamples = RootContext.Lookup(Collector).Entities.SampleSets.Reverse().TakeWhile(s =>
                                      {
                                          var sender = s.Value.NavigateControl((ViewScope)Host);
                                          var lostPackets = sender == -1 || float.IsNaN(sender);
                                          if (!lostPackets)
                                              ++samplesChecked;
                                          if (sender > this.OverMS || lostPackets)
                                              ++samplesOver;
                                          return (samplesChecked < this.SamplesToExamine);
                                      }).Count();

                CurrentConditionState = (samplesOver >= SamplesOver) ? DatabaseTree.rootNode : DatabaseTree.nextAddress;
            }
        }
    }
}
