/*
 * Saves a file of the collector's recent data when a trace completes. The file covers at most
 * SecondsToSave seconds before the end of the collector's data range. PerformAction saves at once
 * for completed traces and otherwise records the trace number, and the TraceCompleteEvent handler
 * saves only for numbers that were recorded. The bytes come from PingServer.SavePP2 and are
 * written to a templated path, which replaces any file already there. PerformTestAlert does the
 * same save, waits for it to finish, and reports the path or the error as JSON.
 */
using CoreLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class SavePP2Action : AlertAction
    {
        public SavePP2Action()
        {
        }

        public override string TypeID => RootContext.Lookup(86918);
        public override string TypeName => RootContext.Lookup(96417);

        [Setting()]
        public string PP2Path { get; set; }

        [Setting("{{Host.PreferredName}}")]
        public string DefaultPP2FileName { get; set; }

        /// <summary>
        /// The window length in seconds. 0 makes start equal to end, and larger values are cut off
        /// at the start of the available data.
        /// </summary>
        [Setting()]
        public double SecondsToSave { get; set; }

        /// <summary>
        /// Trace numbers still waiting for completion. The list is shared with the event handler,
        /// and every access locks on the list itself.
        /// </summary>
        private List<long> _triggeredSampleSets = new List<long>();

        /// <summary>
        /// Subscribes only when the collector lookup succeeds; PerformStop removes the same handler
        /// under the same check.
        /// </summary>
        protected override void PerformStart()
        {
            var lifecycle = RootContext.Lookup(Collector);
            if (lifecycle != null)
                lifecycle.TraceCompleteEvent += HardCollector_TraceCompleteEvent;
        }

        protected override void PerformStop()
        {
            var lifecycle = RootContext.Lookup(Collector);
            if (lifecycle != null)
                lifecycle.TraceCompleteEvent -= HardCollector_TraceCompleteEvent;
        }

        private string GetTemplatedFilePath(AlertTemplateDataSource dataSource)
        {
            // Renders PP2Path and passes it through PublishGroup with a looked-up second argument,
            // then creates the directory so that File.Create can succeed.
            string templatedFileName = global::Utils.ToolbarConverterSymbolDictionary.PublishGroup(RenderTemplateFilePath(PP2Path, dataSource, null), RootContext.Lookup(92715), true);
            Directory.CreateDirectory(Path.GetDirectoryName(templatedFileName));
            return templatedFileName;
        }

        public override string PerformTestAlert()
        {
            JObject response = new JObject();
            var lifecycle = RootContext.Lookup(Collector);
            if (lifecycle == null)
                throw new Exception(RootContext.Lookup(96448));

            AlertTemplateDataSource dataSource = CreateDefaultTemplateDataSource();

            try
            {
                string templatedFilePath = GetTemplatedFilePath(dataSource);

                var alertSystem = RootContext.Lookup(AlertSystem);
                // With no alert system, no file is written, but the path is still reported.
                if (alertSystem != null)
                {
                    // File.Create truncates an existing file, so each save replaces the last one
                    // at this path. The file is still created when no bytes come back.
                    using (FileStream file = File.Create(templatedFilePath))
                    {
                        DateTime end = Collector.GetDataTemporals().End;
                        DateTime limit = end.AddSeconds(-SecondsToSave);
                        // With data from 10:00:00 to 10:05:00 and SecondsToSave 60, the limit is
                        // 10:04:00; that is later than the start, so the save begins at 10:04:00.
                        // With 600, the limit falls before 10:00:00, so the save begins at
                        // 10:00:00.
                        var start = Collector.GetDataTemporals().Start > limit ? Collector.GetDataTemporals().Start : limit;
                        // Blocks on Result, so the test finishes only after the data arrives. A
                        // failure inside the task comes out as an AggregateException, which the
                        // catch below turns into the error field.
                        var bytes = alertSystem.PingServer.SavePP2(Collector.CollectorID, start, end, 10000, alertSystem.LicenseService.GetCurrent()).Result;
                        if (bytes != null)
                            file.Write(bytes, 0, bytes.Length);
                        file.Flush();
                    }
                }

                response[RootContext.Lookup(95638)] = templatedFilePath;
            }
            catch (Exception e)
            {
                response[RootContext.Lookup(95699)] = e.Message;
            }

            return response.ToString();
        }

        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            if (traceEventArgs.TraceComplete)
            {
                SavePP2Entry(traceEventArgs);
            }
            else
            {
                lock (_triggeredSampleSets)
                {
                    // Removing before adding keeps at most one copy of each trace number.
                    bool removed = _triggeredSampleSets.Remove(traceEventArgs.TraceNumber);
                    _triggeredSampleSets.Add(traceEventArgs.TraceNumber);
                }
            }

            // The path in the description is rendered from the default data source.
            LastPerformResultDescription = RootContext.Lookup(96573) + GetTemplatedFilePath(CreateDefaultTemplateDataSource());
        }

        private void HardCollector_TraceCompleteEvent(ITraceEventArgs traceEventArgs)
        {
            //It's possible the alert system raised the trace completion before us, 
            //so we need to check if our trace completion event was previously raised 
            //or alert system will have logged it
            lock (_triggeredSampleSets)
            {
                // Returns at once for trace numbers PerformAction never recorded; a recorded
                // number is removed, so it leads to a single save from here.
                if (!_triggeredSampleSets.Remove(traceEventArgs.TraceNumber))
                    return;
            }

            SavePP2Entry(traceEventArgs);
        }

        /// <summary>
        /// Being async void, it returns to its caller at the first await, and the file stays open
        /// until SavePP2 finishes. Exceptions thrown before or after the await are passed to
        /// TriggerContextException.
        /// </summary>
        private async void SavePP2Entry(ITraceEventArgs traceEventArgs)
        {
            // The path is rendered from the default data source, with no trace-specific data.
            AlertTemplateDataSource dataSource = CreateDefaultTemplateDataSource();
            string fileName = GetTemplatedFilePath(dataSource);
            try
            {
                var alertSystem = RootContext.Lookup(AlertSystem);
                if (alertSystem != null)
                {

                    using (FileStream file = File.Create(fileName))
                    {
                        DateTime end = Collector.GetDataTemporals().End;
                        DateTime limit = end.AddSeconds(-SecondsToSave);
                        var start = Collector.GetDataTemporals().Start > limit ? Collector.GetDataTemporals().Start : limit;
                        var bytes = await alertSystem.PingServer.SavePP2(Collector.CollectorID, start, end, 10000, alertSystem.LicenseService.GetCurrent());
                        if (bytes != null)
                            file.Write(bytes, 0, bytes.Length);
                        file.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                TriggerContextException(ex);
            }
        }
    }
}
