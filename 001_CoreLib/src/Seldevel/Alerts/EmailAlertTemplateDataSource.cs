/*
 * Builds the data an email alert template reads, chiefly a route and trace history rendered as
 * HTML or plain text. The constructor takes the condition type and a quantity from the condition
 * config. On each read, HistoryData resolves the collector and takes the route hosts of its last
 * sample and its recent traces into a HistoryDataSet. A route-changed condition, when present,
 * supplies the previous route. Trace rows get one latency column per route host, in route host
 * order, so they line up with the route table and the numbered header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CoreLib;
using Seldevel.Alerts.Conditions;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    public class EmailAlertTemplateDataSource : AlertTemplateDataSource
    {
        /// <summary>
        /// ConfigData must be non-null, since it is indexed directly.
        /// </summary>
        public EmailAlertTemplateDataSource(AlertConditionConfig alertConditionConfig)
        {
            AlertConditionType = alertConditionConfig.ConditionType;

            int quantity = 3600;
            // The quantity stays 3600 unless the key exists; a present value that is not an
            // integer makes int.Parse throw FormatException.
            if (alertConditionConfig.ConfigData[CoreLib.ViewTree.PublishGroup(94612)] != null)
                quantity = int.Parse(alertConditionConfig.ConfigData[CoreLib.ViewTree.PublishGroup(94612)].ToString());

            AlertConditionQuantity = quantity;
        }

        public bool IsHtml { get; set; }

        public string AlertConditionType { get; }
        public int AlertConditionQuantity { get; }

        public int ConditionFailedCount { get; set; }

        /// <summary>
        /// Rebuilt on every read: the collector lookup, sampling and rendering all run again, so
        /// two reads can differ.
        /// </summary>
        public string HistoryData => IsHtml ? HtmlHistoryData() : TextHistoryData();

        /// <summary>
        /// Copies the base template values and forces HTML output. ConditionFailedCount is not
        /// copied and starts at 0.
        /// </summary>
        public static EmailAlertTemplateDataSource Create(AlertTemplateDataSource defaultSource, AlertConditionConfig alertConditionConfig)
        {
            return new EmailAlertTemplateDataSource(alertConditionConfig)
            {
                AlertAction = defaultSource.AlertAction,
                Collector = defaultSource.Collector,
                Host = defaultSource.Host,
                AlertName = defaultSource.AlertName,
                IsHtml = true
            };
        }

        /// <summary>
        /// AlertAction must be set, since its Alert.Condition is read. The order of the Add calls
        /// sets the order of sections in the output.
        /// </summary>
        private string HtmlHistoryData()
        {
            var buffer = new StringBuilder();
            var dataSource = BuildDataSource();

            // If there's an RCC, get the PreviousRoute from the cond config instead of from the data source
            RouteChangedCondition routeChangedCondition = CoreLib.StubSettings.PublishGroup(this.AlertAction.Alert.Condition);
            // HistoryDataSet is a struct passed by value, so PreviousRoute must be set here,
            // before the Add calls receive their copies.
            if (routeChangedCondition != null)
                dataSource.PreviousRoute = routeChangedCondition.PreviousRoute;

            AddHtmlTableStyles(ref buffer);
            AddHtmlHeader(ref buffer);
            AddHtmlRouteTable(ref buffer, dataSource);
            AddHtmlTraceData(ref buffer, dataSource);

            return buffer.ToString();
        }

        private string TextHistoryData()
        {
            var buffer = new StringBuilder();
            var dataSource = BuildDataSource();

            // If there's an RCC, get the PreviousRoute from the cond config instead of from the data source
            RouteChangedCondition routeChangedCondition = CoreLib.StubSettings.PublishGroup(AlertAction.Alert.Condition);
            
            // Each route row is the key padded to 4, the address padded to 16, then the host name.
            // Key 3 becomes "3" plus three spaces; PadRight never truncates longer values.
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(93800));
            foreach (var host in dataSource.RouteHosts)
            {
                buffer.Append(host.Key.ToString().PadRight(4, ' '));
                buffer.Append(host.Value.IPAddress.ToString().PadRight(16, ' '));
                buffer.AppendLine(host.Value.HostName);
            }

            // The previous route section appears only when a route-changed condition was found.
            if (routeChangedCondition != null)
            {
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(93857));
                dataSource.PreviousRoute = routeChangedCondition.PreviousRoute;
                foreach (var host in dataSource.PreviousRoute.Hosts)
                {
                    buffer.Append(host.Key.ToString().PadRight(4, ' '));
                    buffer.Append(host.Value.IPAddress.ToString().PadRight(16, ' '));
                    buffer.AppendLine(host.Value.HostName);
                }
            }

            if (dataSource.TracesForDisplay.Count > 0)
            {
                // prints traces data
                buffer.AppendLine();
                // The first trace's column count serves for every row, because
                // BuildTracesForDisplay gives each trace one value per route host.
                buffer.AppendLine(dataSource.TracesForDisplay.First().TracesTextHeader());
                foreach (var traceForDisplay in dataSource.TracesForDisplay)
                    buffer.AppendLine(traceForDisplay.ToPrintString());
            }

            return buffer.ToString();
        }

        /// <summary>
        /// A null collector returns null, which BuildTracesForDisplay treats as no traces.
        /// </summary>
        private IEnumerable<ProcessEditor> GetTraceDataFromCollector(BitmapProvider collector)
        {
            if (collector == null) return null;

            IEnumerable<ProcessEditor> traceData;
            // ToArray runs inside the lock, so the results are fully read before other code
            // locking the same Entities object can change it.
            lock (collector.Entities)
            {
                // For this condition type the quantity is a time span in seconds: 3600 asks for
                // traces from the last hour, given as ticks from now minus 3600 seconds to now.
                // Any other type passes the quantity straight to the one-argument overload.
                if (AlertConditionType.Equals(CoreLib.ViewTree.PublishGroup(93886)))
                {
                    var currentTime = DateTime.UtcNow;
                    var fp = new ServerProvider()
                    {
                        Start = currentTime.AddSeconds(-1 * AlertConditionQuantity).Ticks,
                        End = currentTime.Ticks
                    };
                    traceData = collector.DisconnectDatabase(fp, 500000).ToArray();
                }
                else
                    traceData = collector.DisconnectDatabase(AlertConditionQuantity).ToArray();
            }

            return traceData;
        }

        /// <summary>
        /// Appends nothing when there are no traces; otherwise it writes an opening line, a header
        /// row built from the first trace, one row per trace and a closing line.
        /// </summary>
        private static void AddHtmlTraceData(ref StringBuilder buffer, HistoryDataSet dataSource)
        {
            if (dataSource.TracesForDisplay == null || dataSource.TracesForDisplay.Count == 0)
                return;

            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(93935));
            buffer.AppendLine(dataSource.TracesForDisplay.First().TracesHtmlHeader());
            foreach (var traceForDisplay in dataSource.TracesForDisplay)
                buffer.AppendLine(traceForDisplay.ToHtml());
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94042));
        }

        /// <summary>
        /// Writes the current route table when RouteHosts is set and the previous route table when
        /// PreviousRoute is set. Both use the same opening lines and the same row format of key,
        /// converted address and preferred name.
        /// </summary>
        private static void AddHtmlRouteTable(ref StringBuilder buffer, HistoryDataSet dataSource)
        {
            if (dataSource.RouteHosts != null)
            {
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94059));
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94074));
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94083));
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94180));

                // Rows come from RouteHosts, which holds the hosts of LastSample when it is set.
                foreach (var host in dataSource.RouteHosts)
                    buffer.AppendLine(string.Format(CoreLib.ViewTree.PublishGroup(94191), 
                                        host.Key, global::Utils.ConfigTypeSymbolDictionary.DisableDatabase(host.Value.IPAddress), host.Value.PreferredName));
            }

            // This closing line is written even when RouteHosts is null, and another one follows
            // whether or not PreviousRoute is set.
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94042));
            if (dataSource.PreviousRoute != null)
            {
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94059));
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94074));
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94083));
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94180));

                foreach (var host in dataSource.PreviousRoute.Hosts)
                    buffer.AppendLine(string.Format(CoreLib.ViewTree.PublishGroup(94191), 
                                        host.Key, global::Utils.ConfigTypeSymbolDictionary.DisableDatabase(host.Value.IPAddress), host.Value.PreferredName));
            }

            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94042));
        }

        private static void AddHtmlHeader(ref StringBuilder buffer)
        {
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94282));
        }

        private static void AddHtmlTableStyles(ref StringBuilder buffer)
        {
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94325));
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94340));
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94437));
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94542));
            buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94595));
        }

        /// <summary>
        /// Builds one display row per raw trace, with one latency string per route host in route
        /// host order. A null rawTraces gives an empty list.
        /// </summary>
        private List<TraceForDisplay> BuildTracesForDisplay(RouteHosts routeHosts, IEnumerable<ProcessEditor> rawTraces)
		{
		    var tracesForDisplay = new List<TraceForDisplay>();
			foreach (var traceBitmap in rawTraces ?? new ProcessEditor[0])
			{
				var settingsBitmap = new TraceForDisplay(traceBitmap.TraceDatime);
			    foreach (var host in routeHosts)
			    {
			        // The trace's own host entry is found by matching against the route host, not
			        // by key, so the key used for HostLatencies comes from the trace.
			        var hostEntity = traceBitmap.PublishGroup.Hosts.FirstOrDefault(s => host.Value.NavigateControl(s.Value));

			        string resultLatencyValue;
			        // FirstOrDefault returns the default pair when no host matches, and that case
			        // gets a fixed placeholder string.
			        if (hostEntity.Equals(default(KeyValuePair<ushort, ViewScope>)))
			            resultLatencyValue = CoreLib.ViewTree.PublishGroup(76793);
			        else
			        {
			            var latency = traceBitmap.HostLatencies[hostEntity.Key];
                        // Negative latencies get a fixed string. Others are rounded to whole
                        // numbers in invariant culture with Math.Round's default to-even rule:
                        // 12.6 gives "13" and 12.5 gives "12".
                        resultLatencyValue = !(latency < 0) ? 
                                                Math.Round(latency, 0).ToString(System.Globalization.CultureInfo.InvariantCulture) 
                                                : CoreLib.ViewTree.PublishGroup(5477);
			        }
			        settingsBitmap.LatencyValues.Add(resultLatencyValue);
			    }
				tracesForDisplay.Add(settingsBitmap);
			}
            return tracesForDisplay;
		}

        /// <summary>
        /// Resolves the collector and takes the last element of IncreasePane, through
        /// Reverse().FirstOrDefault(). Without a collector or a sample, fixed fallback values stand
        /// in for the sample and route hosts. PreviousRoute is left unset for the callers to fill.
        /// </summary>
        private HistoryDataSet BuildDataSource()
        {
            var collector = CoreLib.RootContext.Lookup(Collector);

            var lastSample = collector != null ? collector.Entities.SampleSets.IncreasePane.Reverse().FirstOrDefault() : CoreLib.DeploymentTable.colorInstance;
            var routeHosts = lastSample != null ? lastSample.PublishGroup.Hosts : CoreLib.PartitionStack.colorInstance;
            var tracesFromCollector = GetTraceDataFromCollector(collector);

            var dataSource = new HistoryDataSet
            {
                Collector = collector,
                LastSample = lastSample,
                RouteHosts = routeHosts,
                TracesForDisplay = BuildTracesForDisplay(routeHosts, tracesFromCollector)
            };
            return dataSource;
        }

        /// <summary>
        /// A struct, so each method receives its own copy; changes made after a call do not reach
        /// it.
        /// </summary>
        private struct HistoryDataSet
        {
            public ActivityConverter PreviousRoute;
            public BitmapProvider Collector;
            public ProcessEditor LastSample;
            public RouteHosts RouteHosts;
            public List<TraceForDisplay> TracesForDisplay;
        }

        /// <summary>
        /// One trace row: its timestamp and one latency string per route host column.
        /// </summary>
        private class TraceForDisplay
        {
            public TraceForDisplay(DateTime timeStamp)
            {
                TimeStamp = timeStamp;
                LatencyValues = new List<string>();
            }

            private DateTime TimeStamp { get; }
            public List<string> LatencyValues { get; }
            
            public string ToPrintString()
            {
                var buffer = new StringBuilder();

                // The timestamp goes through ToLocalTime, which treats an Unspecified kind as UTC,
                // and is padded to 21. Each latency is padded to 4 to match TracesTextHeader.
                buffer.Append(TimeStamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(21, ' '));
                foreach (var latencyValue in LatencyValues)
                    buffer.Append(latencyValue.PadRight(4, ' '));
                
                return buffer.ToString();
            }

            /// <summary>
            /// Wraps the local timestamp and each latency in the same cell prefix and suffix,
            /// between a row opening and a row closing line.
            /// </summary>
            public string ToHtml()
            {
                var buffer = new StringBuilder();

                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94074));
                buffer.AppendLine(CoreLib.ProcessInfo.PublishGroup(CoreLib.ViewTree.PublishGroup(152736), 
                                            TimeStamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture), 
                                            CoreLib.ViewTree.PublishGroup(152745)));
                
                foreach (var latencyValue in LatencyValues)
                    buffer.AppendLine(CoreLib.ProcessInfo.PublishGroup(CoreLib.ViewTree.PublishGroup(152736), 
                                                latencyValue, CoreLib.ViewTree.PublishGroup(152745)));

                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94180));

                return buffer.ToString();
            }

            public string TracesTextHeader()
            {
                var buffer = new StringBuilder();

                var timeTitle = CoreLib.ViewTree.PublishGroup(152756).PadRight(21, ' ');

                buffer.Append(timeTitle);
                // Numbers the columns from 1 to the latency count, each padded to 4: three route
                // hosts give "1   2   3   " after the padded title.
                for (var i = 1; i <= LatencyValues.Count; i++)
                    buffer.Append(i.ToString().PadRight(4, ' '));

                return buffer.ToString();
            }

            /// <summary>
            /// Like TracesTextHeader but as HTML: a title cell, then one cell per column numbered
            /// from 1 through a format string.
            /// </summary>
            public string TracesHtmlHeader()
            {
                var buffer = new StringBuilder();

                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94074));
                buffer.Append(CoreLib.ViewTree.PublishGroup(152775));
                for (var i = 1; i <= LatencyValues.Count; i++)
                    buffer.Append(string.Format(CoreLib.ViewTree.PublishGroup(152812), i));
                buffer.AppendLine(CoreLib.ViewTree.PublishGroup(94180));

                return buffer.ToString();
            }
        }
    }
}
