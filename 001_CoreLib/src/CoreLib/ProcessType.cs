/*
 * Serialises a set of traces and their per-host latencies into a binary export stream. The public
 * static entry point locks the settings' entity set and runs the private constructor. That
 * constructor first fills the shared fields (header, component model, routes, times, components,
 * log entries) through the Prepare and Set methods, then writes them in a fixed order. Routes and
 * components come from one pass over the traces. Each change of a trace's PublishGroup reference
 * opens a route and registers its hops as components, and each trace appends one latency sample to
 * every hop's component, padded so sample positions line up with the times array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace CoreLib
{
    /// <summary>
    /// Raised by PrepareHosts when no traces are returned, and by ProcessTrace when a non-empty
    /// host would receive a second sample at the same position.
    /// </summary>
    public class PageTable : Exception
    {
        public PageTable(string message)
            : base(message) { }
    }

    public class ProcessType
    {
        private SelectionInfo fileHeader;
        private Component componentModel;
        private uint processCrc;
        List<AssemblySettings> routes = new List<AssemblySettings>();
        double[] times;
        List<ComponentLoader> components = new List<ComponentLoader>();
        List<ComponentEventArgs> logEntries = new List<ComponentEventArgs>();

        /// <summary>
        /// All work happens in the constructor and the instance is discarded. Preparation must come
        /// before writing, because the writes read fields that only the three calls below fill.
        /// </summary>
        private ProcessType(BitmapProvider settings, Stream stream, string processName, DialogEditor databaseStore, string hostVersion, string hostBuild, int maxTracesShown, ServerProvider filterer = null)
        {
            // A null or empty name writes 0; otherwise the value comes from
            // DirectoryCollection.QuoteDrive over the name's UTF-8 bytes.
            processCrc = string.IsNullOrEmpty(processName) ? 0 : DirectoryCollection.QuoteDrive(System.Text.Encoding.UTF8.GetBytes(processName));

            PrepareExportMetricList(settings.Entities);
            SetComponentModel(settings.Entities, settings.Hosts, databaseStore, hostVersion, hostBuild);
            PrepareHosts(settings, maxTracesShown, filterer);

            // leaveOpen is true, so disposing this writer, both before switching to compression
            // and at the end, leaves the caller's stream open.
            var binWriter = new BinaryWriter(stream, System.Text.Encoding.UTF8, true);
            fileHeader.QuoteDrive(binWriter);
            var baseWriter = (Stream)null;
            // The header is written uncompressed. When IsCompressed is set
            // (PrepareExportMetricList sets it to true), two fixed bytes follow and everything
            // after them is deflated.
            if (fileHeader.IsCompressed)
            {
                var writer = binWriter;
                var buffer = ToolbarQueue.PublishGroup(2);
                buffer[0] = 0x78;
                buffer[1] = 0x9c;
                writer.Write(buffer);
                // The plain writer is flushed before it is replaced, so the header and the two
                // bytes reach the stream ahead of any deflated data.
                binWriter.Flush();
                binWriter.Dispose();
                baseWriter = new DeflateStream(stream, CompressionMode.Compress, true);
                binWriter = new BinaryWriter(baseWriter, System.Text.Encoding.UTF8, true);
            }

            // The order of the writes below is the layout a reader must follow: model, name value,
            // component and route counts, routes, times, per-component latencies, log entries, and
            // finally every component's fraction array.
            componentModel.QuoteDrive(binWriter);
            binWriter.Write(processCrc);
            binWriter.Write(components.Count);
            binWriter.Write(routes.Count);
            foreach (var route in routes)
            {
                binWriter.Write(route.HopCount);
                binWriter.Write(route.SampleStart);
                binWriter.Write(route.SampleEnd);

                // Host indexes are copied as raw ints, HopCount * 4 bytes, in the machine's byte
                // order.
                var processTableByte = ToolbarQueue.PublishGroup(route.HopCount * sizeof(int));
                Buffer.BlockCopy(route.HostIndexes.ToArray(), 0, processTableByte, 0, processTableByte.Length);
                binWriter.Write(processTableByte);
            }
            // The count written is one less than the times array length, but every entry is
            // written; for example, 7 entries are preceded by 6.
            binWriter.Write((int)times.Length - 1);
            var timesBytes = ToolbarQueue.PublishGroup(times.Length * sizeof(double));
            Buffer.BlockCopy(times, 0, timesBytes, 0, timesBytes.Length);
            binWriter.Write(timesBytes);
            foreach (var component in components)
            {
                ConditionStream.AllocateFile(binWriter, component.IPAddress);
                ConditionStream.AllocateFile(binWriter, component.HostName);
                ConditionStream.AllocateFile(binWriter, component.UniqueID);
                binWriter.Write(component.SampleCount);
                binWriter.Write(component.StartOffset);
                // SampleCount sizes the copy, so it has to match Latencies.Count; BlockCopy throws
                // if the array is shorter than the buffer.
                var byteBuffer = ToolbarQueue.PublishGroup(component.SampleCount * sizeof(Int16));
                Buffer.BlockCopy(component.Latencies.ToArray(), 0, byteBuffer, 0, byteBuffer.Length);
                binWriter.Write(byteBuffer);
            }
            binWriter.Write(logEntries.Count);
            foreach (var logEntry in logEntries)
            {
                ConditionStream.AllocateFile(binWriter, logEntry.Comment);
                binWriter.Write(logEntry.SampleNum);
                binWriter.Write(logEntry.HostNum);
            }
            // Fraction arrays are written in a second pass after the log entries, in the same
            // component order, each sized by SampleCount like the latencies.
            foreach (var component in components)
            {
                var byteBuffer = ToolbarQueue.PublishGroup(component.SampleCount * sizeof(Int16));
                Buffer.BlockCopy(component.LatencyFractions.ToArray(), 0, byteBuffer, 0, byteBuffer.Length);
                binWriter.Write(byteBuffer);
            }
            // Disposing baseWriter finishes the deflate data; without it, the compressed tail
            // would not reach the stream.
            binWriter.Flush();
            binWriter.Dispose();
            if (baseWriter != null)
            {
                baseWriter.Dispose();
            }
        }

        /// <summary>
        /// Runs the whole export while holding a lock on settings.Entities, so other code that
        /// locks the same object cannot run alongside it.
        /// </summary>
        public static void PublishGroup(BitmapProvider settings, Stream stream, string processName, DialogEditor databaseStore, string hostVersion, string hostBuild, int maxTraces, ServerProvider filterer = null)
        {
            var syncText = settings.Entities;
            lock (syncText)
            {
                new ProcessType(settings, stream, processName, databaseStore, hostVersion, hostBuild, maxTraces, filterer);
            }
        }

        private void PrepareExportMetricList(TreeNodeInvoker metrics)
        {
            // new decimal(0x019a, 0, 0, false, 2) is 410 with scale 2, which gives 4.10.
            fileHeader = new SelectionInfo
            {
                FileId = 0xff,
                HeaderString = ViewTree.PublishGroup(0xfca1),
                FileVersion = new decimal(0x019a, 0, 0, false, 2),
                IsCompressed = true,
            };
        }

        private void SetComponentModel(TreeNodeInvoker metricsList, Seldevel.Model.Hosts hosts, DialogEditor databaseStore, string hostVersion, string hostBuild)
        {
            var localNow = DateTime.Now;
            componentModel = new Component();
            // new decimal(100, 0, 0, false, 2) is 1.00.
            componentModel.Version = new decimal(100, 0, 0, false, 2);
            componentModel.Platform = databaseStore;
            componentModel.OS = hostVersion;
            componentModel.Build = hostBuild;
            componentModel.OriginalTarget = hosts.TargetHost.AliasName;
            componentModel.TargetIP = hosts.TargetHost.IPAddress.ToString();
            componentModel.TargetName = hosts.TargetHost.HostName;
            // TimeZone uses the standard offset without daylight saving, while TimeOffset below
            // uses the offset in effect now. In a zone at UTC+5:30, BaseUtcOffset.TotalHours is
            // 5.5 and TimeOffset is 330.
            componentModel.TimeZone = BookmarkType.PublishGroup(ViewTree.PublishGroup(0xfea9), TimeZoneInfo.Local.BaseUtcOffset.TotalHours.ToString().Replace(ViewTree.PublishGroup(0x02f0), ViewTree.PublishGroup(0x0e1d)));
            componentModel.TimeOffset = (short)TimeZoneInfo.Local.GetUtcOffset(localNow).TotalMinutes;
            componentModel.TimeOfSave = ConditionStream.QuoteDrive(DateTime.UtcNow);
            componentModel.LatencyFractions = true;
        }

        private string AllocateFile(IPAddress ip)
        {
            // When Utils.ConfigTypeSymbolDictionary.PublishGroup accepts the address, a fixed
            // string replaces its text; the same test blanks HostName in PopulateHostFromTrace.
            return Utils.ConfigTypeSymbolDictionary.PublishGroup(ip) ? ViewTree.PublishGroup(0x0e56) : ip.ToString();
        }

        private void PrepareHosts(BitmapProvider settings, int maxTracesShown, ServerProvider filterer = null)
        {
            // The lists are recreated here, so the instances from the field initialisers are
            // replaced before any use.
            logEntries = new List<ComponentEventArgs>();
            components = new List<ComponentLoader>();
            routes = new List<AssemblySettings>();
            IEnumerable<ProcessEditor> traces;
            // Only with a filterer is the result trimmed to the last maxTracesShown traces, and a
            // value of 0 or less disables the trim.
            if (ImageEditor.PublishGroup(filterer, PathDesigner.colorInstance))
            {
                traces = settings.DisconnectDatabase(filterer, maxTracesShown);
                if (maxTracesShown > 0)
                {
                    if (traces.Count() > maxTracesShown)
                    {
                        traces = traces.Skip(traces.Count() - maxTracesShown);
                    }
                }
            }
            else
            {
                traces = settings.DisconnectDatabase(maxTracesShown);
            }

            // Having no traces at all is an error rather than an empty file.
            if (traces.Count() == 0)
            {
                throw new PageTable(ViewTree.PublishGroup(0xfeb0));
            }

            //First trace with a new trace number gets an empty trace inserted before it
            int timesLength = traces.Count() + traces.Count(p => p.IsStartTrace);
            //Insert end of trace marker
            if (!traces.First().IsStartTrace)
            {
                // Example: 4 traces with a non-start first trace and one start trace later give 4
                // + 1 + 1 = 6 slots. That matches the extra slot the loop in
                // PrepareHostsWithResponses writes for the first trace.
                ++timesLength;
            }
            times = ActionList.PublishGroup(timesLength);

            PrepareHostsWithResponses(settings, traces);
            PrepareLogEntries(settings);
        }

        private void PrepareLogEntries(BitmapProvider settings)
        {
            var hops = settings.Entities.Comments;
            // Deleted comments are skipped. Each remaining comment becomes a log entry whose
            // HostNum keeps the default of -1.
            foreach (var entry in hops.UncheckPane(x => !x.Deleted))
            {
                var logEntry = new ComponentEventArgs();
                var insertionIndex = settings.Entities.SampleSets.ListDevice(entry.Date);
                // A negative search result is complemented into an insertion point, so -4 becomes
                // 3 and a comment dated between samples attaches to the next sample.
                if (insertionIndex < 0) insertionIndex = ~insertionIndex;

                logEntry.SampleNum = insertionIndex;
                logEntry.Comment = entry.Contents;
                logEntries.Add(logEntry);
            }
        }

        /// <summary>
        /// Walks the traces once to assign sample positions. timesCounter counts latency samples,
        /// and timesCounterWithEot indexes the times array, which holds one extra leading slot.
        /// </summary>
        private void PrepareHostsWithResponses(BitmapProvider settings, IEnumerable<ProcessEditor> traces)
        {
            var hostMap = new Dictionary<string, int>(settings.Hosts.Count);
            ProcessEditor lastTrace = null;
            AssemblySettings route = null;
            int timesCounter = 0;
            int timesCounterWithEot = 0;
            foreach (var trace in traces)
            {
                // Incomplete traces get no time slot and no samples.
                if (!trace.IsComplete) continue;

                // A new route starts whenever the trace's PublishGroup object differs by reference
                // from the previous complete trace's, so equal but distinct objects still split
                // routes.
                if (lastTrace == null || !ReferenceEquals(trace.PublishGroup, lastTrace.PublishGroup))
                {
                    var hostCount = trace.PublishGroup.Hosts.LastHopNumber;
                    route = new AssemblySettings
                    {
                        SampleStart = timesCounter,
                        HopCount = trace.PublishGroup.Hosts.LastHopNumber,
                        HostIndexes = MemorySettings.PublishGroup(hostCount)
                    };
                    routes.Add(route);
                    PopulateHostFromTrace(settings, trace, timesCounter, hostMap, settings.Entities, route, hostCount);
                }

                // Start traces, and the very first trace, get an extra times slot ahead of their
                // own. If the first trace is a start trace, times[0] takes the marker while
                // timesCounter stays 0, then times[1] takes its date and timesCounter becomes 1. A
                // later start trace at timesCounter 3 writes its marker and moves to 4 (the gap
                // sample), and its own sample makes 5.
                if (trace.IsStartTrace || timesCounterWithEot == 0)
                {
                    times[timesCounterWithEot] = ConditionStream.QuoteDrive(SelectionCollection.PublishGroup(trace.TraceDatime, trace.TraceInterval));
                    ++timesCounterWithEot;
                    if (timesCounter != 0)
                    {
                        ++timesCounter;
                    }
                }
                // timesCounter + 1 equals the counter after the increment below, so SampleEnd is
                // one past this trace's sample position.
                route.SampleEnd = timesCounter + 1;
                times[timesCounterWithEot] = ConditionStream.QuoteDrive(trace.TraceDatime);
                ++timesCounterWithEot;
                ++timesCounter;
                // The counter is passed after the increment, so ProcessTrace places this trace's
                // sample at position timesCounter - 1.
                ProcessTrace(trace, timesCounter, hostMap, settings.Entities, settings.Hosts);
                lastTrace = trace;
            }
        }

        /// <summary>
        /// Registers each hop 1..hostCount of a new route as a component, reusing any key already
        /// in hostMap so that a host occurrence keeps one sample list across routes.
        /// </summary>
        private void PopulateHostFromTrace(BitmapProvider settings, ProcessEditor trace, int timesCounter, Dictionary<string, int> hostMap, TreeNodeInvoker metricsList, AssemblySettings route, ushort hostCount)
        {
            var hostIndexCounter = new Dictionary<ViewScope, int>();
            for (int iHost = 0; iHost < hostCount; ++iHost)
            {
                var key = string.Empty;
                ViewScope host;
                if (!trace.PublishGroup.Hosts.TryGetHost((ushort)(iHost + 1), out host))
                {
                    // A hop with no recorded host maps to the shared EmptyHost, so every hop slot
                    // gets a component index.
                    host = settings.Hosts.EmptyHost;
                }
                // Occurrence numbers restart for each route: a host at hops 2 and 5 gets keys
                // ending in 1 and 2, so each appearance keeps its own component.
                var hostIndex = 0;
                if (hostIndexCounter.TryGetValue(host, out hostIndex))
                {
                    hostIndex++;
                }
                else
                {
                    hostIndex = 1;
                }
                hostIndexCounter[host] = hostIndex;

                // The key has to be built exactly as in ProcessTrace, or the hostMap lookup there
                // fails.
                key = BitmapInfo.PublishGroup(host.HostID, ViewTree.PublishGroup(0x0e61), hostIndex);
                int hostIndexRead;
                if (!hostMap.TryGetValue(key, out hostIndexRead))
                {

                    // The ID joins the host ID's bytes as hex with the settings object's hash code
                    // bytes, with the ViewTree.PublishGroup(0x0e56) text removed from each.
                    var uniqueID = XmlFileAttribute.PublishGroup(ViewTree.PublishGroup(0xfef5), BitConverter.ToString(BitConverter.GetBytes(host.HostID)).Replace(ViewTree.PublishGroup(0x0e56), string.Empty), ViewTree.PublishGroup(0x0e56), BitConverter.ToString(BitConverter.GetBytes(((object)settings).GetHashCode())).Replace(ViewTree.PublishGroup(0x0e56), string.Empty));
                    // The new component's index is the current count, which stays valid because
                    // components here are only appended.
                    hostIndexRead = components.Count;
                    hostMap.Add(key, hostIndexRead);
                    // StartOffset = timesCounter marks the first sample position this component
                    // covers; earlier positions are neither stored nor padded.
                    var loader = new ComponentLoader
                    {
                        IPAddress = AllocateFile(host.IPAddress),
                        HostName = Utils.ConfigTypeSymbolDictionary.PublishGroup(host.IPAddress) ? string.Empty : host.PreferredName,

                        UniqueID = uniqueID,
                        StartOffset = timesCounter,
                        Latencies = new List<short>(timesCounter),
                        LatencyFractions = new List<short>(timesCounter)
                    };
                    components.Add(loader);
                }
                // HostIndexes maps each 0-based hop position to a component index.
                route.HostIndexes[iHost] = hostIndexRead;
            }
        }

        /// <summary>
        /// Appends this trace's latency for every host to that host's component, padding gaps so
        /// the sample lands at position timesCounter - 1, where a position is StartOffset plus the
        /// list index.
        /// </summary>
        private void ProcessTrace(ProcessEditor trace, int timesCounter, Dictionary<string, int> hostMap, TreeNodeInvoker metricsList, Seldevel.Model.Hosts hosts)
        {
            var hostIndexCounter = new Dictionary<ViewScope, int>();
            foreach (var kvp in trace.PublishGroup.Hosts)
            {
                var hopNumber = kvp.Key;
                var host = kvp.Value;
                var hostIndex = 0;
                if (hostIndexCounter.TryGetValue(host, out hostIndex))
                {
                    hostIndex++;
                }
                else
                {
                    hostIndex = 1;
                }
                hostIndexCounter[host] = hostIndex;

                var key = BitmapInfo.PublishGroup(host.HostID, ViewTree.PublishGroup(0x0e61), hostIndex);

                float latency;
                // A hop with no recorded latency uses DriveSet.nextAddress instead.
                if (!trace.HostLatencies.TryGetValue(hopNumber, out latency))
                {
                    latency = DriveSet.nextAddress;
                }

                // The dictionary indexer throws KeyNotFoundException if no route registered this
                // key.
                var loader = components[hostMap[key]];

                // A component that already holds a sample at or past this position has two hops
                // mapping to it in one trace. That is an error for a real host and is ignored for
                // EmptyHost.
                if ((loader.SampleCount + loader.StartOffset) >= timesCounter)
                {
                    if (!ReferenceEquals(host, hosts.EmptyHost))
                    {
                        throw new PageTable(ViewTree.PublishGroup(0xfefe));
                    }
                    else
                    {
                        continue;
                    }
                }

                // For a start trace after the first, the slot just before this sample is the gap
                // sample: pad up to timesCounter - 2, then add the DriveSet.nameAvailable value
                // there. With timesCounter 5, StartOffset 0 and 2 samples, this pads position 2,
                // puts the gap at 3 and the latency at 4.
                if (trace.IsStartTrace && timesCounter > 2)
                {
                    loader.PublishGroup(timesCounter - 2, ConditionStream.DeviceEventArgs.nameAvailable);

                    loader.Latencies.Add(ConditionStream.FindXmlFile(DriveSet.nameAvailable));

                    // Zero fractions pad the list to the latency length, keeping both lists
                    // index-aligned for the constructor's fraction pass.
                    while (loader.LatencyFractions.Count < loader.Latencies.Count)
                    {
                        loader.LatencyFractions.Add(0);
                    }
                    loader.SampleCount++;
                }
                else
                {
                    // Otherwise only missing positions up to timesCounter - 1 are filled; for
                    // example, StartOffset 1 with 2 samples and timesCounter 5 adds one filler at
                    // position 3.
                    loader.PublishGroup(timesCounter - 1, ConditionStream.DeviceEventArgs.nameAvailable);

                    while (loader.LatencyFractions.Count < loader.Latencies.Count)
                    {
                        loader.LatencyFractions.Add(0);
                    }
                }

                var value1 = ConditionStream.FindXmlFile(latency);
                loader.Latencies.Add(value1);

                // The fraction keeps four decimal places of what the short dropped. If FindXmlFile
                // gave 12 for 12.3456, the fraction is (short)(0.3456 * 10000) = 3456; a zero or
                // negative value stores 0.
                if (value1 > 0)
                {
                    short fraction = (short)((latency - value1) * 10000);
                    loader.LatencyFractions.Add(fraction);
                }
                else
                {
                    loader.LatencyFractions.Add(0);
                }
                loader.SampleCount++;
            }
        }
    }
}
