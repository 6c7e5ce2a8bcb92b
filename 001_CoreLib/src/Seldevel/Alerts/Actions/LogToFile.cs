/*
 * Appends rendered log entries to a templated file each time a trace completes for the alert's
 * collector. An entry can be written along two paths. PerformAction writes at once when the event
 * args already report a completed trace; otherwise it records the trace date in
 * _triggeredSampleSets, and the collector's TraceCompleteEvent handler later writes only for dates
 * that were recorded. WriteLogEntry finds the matching sample set, fills a LogTemplateDataSource
 * with route and hop latency data, renders both the file path and the entry, and appends the entry
 * with up to three attempts. PerformTestAlert renders the same output from the newest complete
 * trace and returns it as JSON.
 */
using CoreLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utils;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class LogToFile : AlertAction
    {
        public LogToFile()
        {
        }

        public override string TypeID => RootContext.Lookup(95469);
        public override string TypeName => RootContext.Lookup(95488);

        [Setting]
        public string LogFile { get; set; }

        /// <summary>
        /// By default the route is printed only when RouteChanged is true, one hop per line with
        /// hop, address and host name separated by tabs. The current time then follows, with each
        /// hop latency after it, each one ending in a comma and a tab.
        /// </summary>
        [Setting("{{#if RouteChanged}}\n\t{{#each Route}}\n\t{{Hop}}\t{{IPAddress}}\t{{Hostname}}{{/each}}\n\n{{/if}}{{Now}},\t{{#each HopLatencies}}{{this}},\t{{/each}}")]
        public string EntryTemplate { get; set; }

        [Setting("{{Host.PreferredName}}")]
        public string DefaultLogFileName { get; set; }

        /// <summary>
        /// Trace dates PerformAction saw before their trace completed. The list is shared with
        /// HardCollector_TraceCompleteEvent, so every access locks on the list itself.
        /// </summary>
        private List<DateTime> _triggeredSampleSets = new List<DateTime>();
        /// <summary>
        /// Nothing in this class signals this event, so WaitOne(15) acts as a 15 ms pause between
        /// write attempts.
        /// </summary>
        private System.Threading.ManualResetEvent waitEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Starts at -1, so the first written trace whose RouteID is anything else is reported as a
        /// route change.
        /// </summary>
        private long lastRouteID = -1;

        /// <summary>
        /// The handler added here must be removed by PerformStop, or completion events keep
        /// reaching this action after it stops.
        /// </summary>
        protected override void PerformStart()
        {
            RootContext.Lookup(Collector).TraceCompleteEvent += HardCollector_TraceCompleteEvent;
        }

        protected override void PerformStop()
        {
            RootContext.Lookup(Collector).TraceCompleteEvent -= HardCollector_TraceCompleteEvent;
        }

        /// <summary>
        /// Renders LogFile against the data source and passes the result through
        /// ToolbarConverterSymbolDictionary.PublishGroup. It then creates the containing directory
        /// so the later append does not fail on a missing folder.
        /// </summary>
        private string GetTemplatedFilePath(AlertTemplateDataSource dataSource)
        {
            string templatedFileName = global::Utils.ToolbarConverterSymbolDictionary.PublishGroup(RenderTemplateFilePath(LogFile, dataSource, null), null, true);
            Directory.CreateDirectory(Path.GetDirectoryName(templatedFileName));
            return templatedFileName;
        }

        /// <summary>
        /// Splits on '\n' and '\r' separately, so a CRLF ending leaves an empty piece that becomes
        /// a blank line: "a\r\nb" gives "a", "" and "b".
        /// </summary>
        private IEnumerable<string> GetTemplatedEntryLines(LogTemplateDataSource dataSource)
        {
            string templatedEntry = RenderTemplate(EntryTemplate, dataSource, null, false);
            return templatedEntry.Split(new char[] { '\n', '\r' });
        }

        private class RouteHost
        {
            public int Hop { get; set; }
            public string IPAddress { get; set; }
            public string Hostname { get; set; }
        }

        /// <summary>
        /// Adds the route rows, the latency strings, the route-change flag and the trace start time
        /// to the common template fields, so the entry template can refer to them by name.
        /// </summary>
        private class LogTemplateDataSource : AlertTemplateDataSource
        {
            public List<RouteHost> Route { get; } = new List<RouteHost>();
            public List<String> HopLatencies { get; } = new List<String>();

            public bool RouteChanged { get; set; }
            public DateTime TraceStarted { get; set; }
        }

        /// <summary>
        /// Adds one RouteHost per PublishGroup.Hosts entry, using the key as the hop number, and
        /// one latency string per HostLatencies entry, both in enumeration order.
        /// </summary>
        private void AddTraceDataToTemplateSource(LogTemplateDataSource dataSource, ProcessEditor sampleSet)
        {
            dataSource.TraceStarted = sampleSet.TraceDatime;

            foreach (var host in sampleSet.PublishGroup.Hosts)
            {
                // An address equal to IPAddress.None is replaced by a looked-up text instead of
                // being printed in its string form.
                dataSource.Route.Add(new RouteHost
                {
                    Hop = host.Key,
                    Hostname = host.Value.PreferredName,
                    IPAddress = !host.Value.IPAddress.Equals(System.Net.IPAddress.None) ? host.Value.IPAddress.ToString() : RootContext.Lookup(3670)
                });
            }

            foreach (var hop in sampleSet.HostLatencies)
            {
                // A non-negative latency is rounded to two decimals, so 12.3456 becomes "12.35". A
                // negative value maps to one of two looked-up texts, chosen by
                // DriveSet.QuoteDrive.
                if (hop.Value >= 0)
                    dataSource.HopLatencies.Add(Math.Round(hop.Value, 2).ToString());
                else if (DriveSet.QuoteDrive(hop.Value))
                    dataSource.HopLatencies.Add(RootContext.Lookup(5477));
                else
                    dataSource.HopLatencies.Add(RootContext.Lookup(76793));
            }
        }

        /// <summary>
        /// Copies the four shared fields from the default data source into a new
        /// LogTemplateDataSource. With a null sample set, the route and latency lists stay empty
        /// and TraceStarted keeps its default value.
        /// </summary>
        private LogTemplateDataSource CreateLogTemplateDataSource(ProcessEditor sampleSet)
        {
            AlertTemplateDataSource dataSource = CreateDefaultTemplateDataSource();
            var logDataSource = new LogTemplateDataSource
            {
                AlertAction = dataSource.AlertAction,
                Collector = dataSource.Collector,
                Host = dataSource.Host,
                AlertName = dataSource.AlertName
            };

            if (sampleSet != null)
                AddTraceDataToTemplateSource(logDataSource, sampleSet);

            return logDataSource;
        }

        public override string PerformTestAlert()
        {
            JObject response = new JObject();
            var lifecycle = RootContext.Lookup(Collector);
            if (lifecycle == null)
                throw new Exception(RootContext.Lookup(95511));

            // Searches from the end of the sample sets for the first complete one. If none is
            // complete this is null, and the entry renders without trace data.
            ProcessEditor lastCompleteTrace = lifecycle.Entities.SampleSets.Values.Reverse().FirstOrDefault(t => t.IsComplete);
            LogTemplateDataSource dataSource = CreateLogTemplateDataSource(lastCompleteTrace);
            dataSource.RouteChanged = true; //easier to see in output
            try
            {
                string templatedFilePath = GetTemplatedFilePath(dataSource);
                IEnumerable<string> entryLines = GetTemplatedEntryLines(dataSource);

                // Any exception from the path, the rendering or the append lands in the response's
                // error field instead of being thrown. Only a missing collector throws, and that
                // check runs before this try.
                response[RootContext.Lookup(95638)] = templatedFilePath;
                response[RootContext.Lookup(95647)] = string.Join(Environment.NewLine, entryLines);

                // The file gets an extra looked-up line before the entry lines, while the response
                // holds only the entry lines.
                List<string> fileLines = new List<string>(entryLines);
                fileLines.Insert(0, RootContext.Lookup(95658));
                File.AppendAllLines(templatedFilePath, fileLines, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                response[RootContext.Lookup(95699)] = ex.Message;
            }

            return response.ToString();
        }

        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // A completed trace is written at once; an incomplete one is only recorded for the
            // completion handler.
            if (traceEventArgs.TraceComplete)
            {
                WriteLogEntry(traceEventArgs);
            }
            else
            {
                lock (_triggeredSampleSets)
                {
                    // Removing before adding keeps at most one copy of each date and moves it to
                    // the end.
                    _triggeredSampleSets.Remove(traceEventArgs.TraceDate);
                    _triggeredSampleSets.Add(traceEventArgs.TraceDate);
                }
            }

            // The path in the description is rendered from the default data source, without trace
            // data.
            LastPerformResultDescription = RootContext.Lookup(95710) + GetTemplatedFilePath(CreateDefaultTemplateDataSource());
        }

        private void HardCollector_TraceCompleteEvent(ITraceEventArgs traceEventArgs)
        {
            //It's possible the alert system raised the trace completion before us, 
            //so we need to check if our trace completion event was previously raised 
            //or alert system will have logged it
            lock (_triggeredSampleSets)
            {
                // Remove returns false for a date that was never recorded, so the handler writes
                // nothing for such traces. Removing the date also means a single recorded date
                // leads to a single write from here.
                if (!_triggeredSampleSets.Remove(traceEventArgs.TraceDate))
                    return;
            }

            WriteLogEntry(traceEventArgs);
        }

        private void WriteLogEntry(ITraceEventArgs traceEventArgs)
        {
            var lifecycle = RootContext.Lookup(Collector);

            // Matches the sample set by exact trace date. If none matches, the entry renders
            // without trace data and RouteChanged stays false.
            ProcessEditor completeTrace = lifecycle.Entities.SampleSets.Values.Reverse().FirstOrDefault(t => t.TraceDatime == traceEventArgs.TraceDate);

            LogTemplateDataSource dataSource = CreateLogTemplateDataSource(completeTrace);
            if (completeTrace != null)
            {
                // For example, with lastRouteID 5 a trace with RouteID 5 gives false, so the route
                // is not reprinted. A following trace with RouteID 7 gives true, and lastRouteID
                // becomes 7.
                dataSource.RouteChanged = completeTrace.PublishGroup.RouteID != lastRouteID;
                lastRouteID = completeTrace.PublishGroup.RouteID;
            }

            string fileName = GetTemplatedFilePath(dataSource);
            IEnumerable<string> entryLines = GetTemplatedEntryLines(dataSource);

            Exception lastException = null;
            bool success = false;

            // Up to three append attempts, waiting 15 ms after each failure; the first success
            // breaks out of the loop.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    File.AppendAllLines(fileName, entryLines, Encoding.UTF8);
                    success = true;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    waitEvent.WaitOne(15);
                    continue;
                }

                break;
            }

            // Only the last exception is reported, and only when all three attempts failed.
            if (!success && lastException != null)
                TriggerContextException(lastException);
        }
    }
}
