/*
 * Reads a binary trace file and merges it into a dataset. FindAssistant runs CloseComponent on the
 * thread pool, which builds a fresh instance and calls Import. Import first calls ParsePpt, which
 * reads the stream strictly in sequence: header, optional deflate body, metadata, password CRC,
 * routes, sample times, hosts, comments and latency fractions. Import then registers hosts, picks
 * the target host, builds one hop per route with one trace per sample, and stores hops, traces and
 * comments in the dataset. AspectProvider is the server-side service that raises boundary
 * exceptions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO.Compression;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Utils;

namespace CoreLib
{
    public class ConfigFactory
    {

        /// <summary>
        /// Private, so each import gets a new instance through CloseComponent; the parsed state
        /// lives in instance fields and must not be shared.
        /// </summary>
        private ConfigFactory()
        {
        }

        public SelectionInfo PptHeader { get; private set; }
        public Component PptMetadata { get; set; }
        public uint PptCRC { get; set; }
        public int PptHostCount { get; set; }
        public int PptRouteCount { get; set; }
        public List<AssemblySettings> PptRoutes { get; set; }
        public int PptTotalSampleCount { get; set; }
        public List<DateTime> PptSampleTimes { get; set; }
        public List<ComponentLoader> PptHosts { get; set; }
        public int PptCommentCount { get; set; }
        public List<ComponentEventArgs> PptComments { get; set; }

        /// <summary>
        /// Swapped for a decompressing reader partway through ParsePpt; every Read helper uses
        /// whichever reader is current.
        /// </summary>
        private BinaryReader PptBinReader;



        private int ReadHopCount()
        {
            int ret = 0;

            // The decimal constructor here gives 2.32. Depending on GroupSite's comparison with
            // that version, the hop count is stored as one byte or as an Int32.
            if (GroupSite.PublishGroup(PptHeader.FileVersion, new decimal(232, 0, 0, false, 2)))
                ret = Convert.ToInt32(PptBinReader.ReadByte());
            else
                ret = PptBinReader.ReadInt32();

            return ret;
        }

        private void ReadHostIndexes(AssemblySettings route)
        {
            var indexes = new List<int>();

            // Each index is checked against PptHostCount, so the host count must already be read
            // before routes are parsed.
            for (int i = 0; i < route.HopCount; i++)
            {
                int hostIndex = PptBinReader.ReadInt32();
                if (hostIndex < 0 || hostIndex >= PptHostCount)
                    throw new InvalidDataException("Route refers to an unknown host.");
                indexes.Add(hostIndex);
            }

            route.HostIndexes = indexes.ToArray();
        }

        /// <summary>
        /// A zero or negative count yields an empty list.
        /// </summary>
        private List<short> ReadShorts(int count)
        {
            var values = new List<short>();
            for (int i = 0; i < count; i++)
                values.Add(PptBinReader.ReadInt16());
            return values;
        }

        private void ReadRoutes()
        {
            PptRoutes = new List<AssemblySettings>();

            for (int i = 0; i < PptRouteCount; i++)
            {
                var hop = new AssemblySettings();
                hop.HopCount = ReadHopCount();
                hop.SampleStart = PptBinReader.ReadInt32();
                hop.SampleEnd = PptBinReader.ReadInt32();

                // Only the start is validated; a SampleEnd of 0 is patched later in ParsePpt once
                // the total sample count is known.
                if (hop.SampleStart < 0)
                    throw new InvalidDataException("Route has an invalid sample range.");

                ReadHostIndexes(hop);

                PptRoutes.Add(hop);
            }
        }

        private void ReadHosts()
        {
            PptHosts = new List<ComponentLoader>();

            for (int i = 0; i < PptHostCount; i++)
            {
                var host = new ComponentLoader();
                host.HostID = i;
                host.IPAddress = ConditionStream.NavigateControl(PptBinReader);
                host.HostName = ConditionStream.NavigateControl(PptBinReader);

                // Files whose version passes the 4.00 comparison carry an extra UniqueID string
                // per host.
                if (EmulatorType.PublishGroup(PptHeader.FileVersion, new decimal(400, 0, 0, false, 2)))
                {
                    host.UniqueID = ConditionStream.NavigateControl(PptBinReader);
                }

                host.SampleCount = PptBinReader.ReadInt32();
                host.StartOffset = PptBinReader.ReadInt32();

                // One Int16 latency per sample. The value is converted to milliseconds later by
                // ConditionStream.DisableDatabase.
                host.Latencies = ReadShorts(host.SampleCount);

                PptHosts.Add(host);
            }
        }

        private void ReadComments()
        {
            PptCommentCount = PptBinReader.ReadInt32();
            PptComments = new List<ComponentEventArgs>();

            for (int i = 0; i < PptCommentCount; i++)
            {
                var comment = new ComponentEventArgs();
                comment.Comment = ConditionStream.NavigateControl(PptBinReader);
                comment.SampleNum = PptBinReader.ReadInt32();
                comment.HostNum = PptBinReader.ReadInt32();

                PptComments.Add(comment);
            }
        }

        /// <summary>
        /// A second block of Int16 values, one per sample, read per host in the same order as
        /// ReadHosts. Import adds each as ten-thousandths to the whole latency.
        /// </summary>
        private void ReadLatencyFractions()
        {
            foreach (var host in PptHosts)
            {
                host.LatencyFractions = ReadShorts(host.SampleCount);
            }
        }

        /// <summary>
        /// The read order below mirrors the file layout; reordering any step shifts every following
        /// field.
        /// </summary>
        private void ParsePpt(Stream stream, string password)
        {
            PptBinReader = new BinaryReader(stream, Encoding.UTF8);

            string targetHostIPString, targetHostName;

            PptHeader = SelectionInfo.PublishGroup(PptBinReader, out targetHostIPString, out targetHostName);

            if (PptHeader.IsCompressed)
            {
                // Consumes two bytes so that the DeflateStream, built over the same base stream
                // next, starts reading after them.
                byte[] z = PptBinReader.ReadBytes(2);
            }

            if (PptHeader.IsCompressed)
                PptBinReader = new BinaryReader(new DeflateStream(PptBinReader.BaseStream, CompressionMode.Decompress), Encoding.UTF8);

            // Newer files carry a metadata block. Older ones get metadata built from the target IP
            // and name returned with the header.
            if (EmulatorType.PublishGroup(PptHeader.FileVersion, new decimal(410, 0, 0, false, 2)))
            {
                PptMetadata = Component.PublishGroup(PptBinReader);
            }
            else
            {
                PptMetadata = new Component();
                PptMetadata.TargetIP = targetHostIPString;
                PptMetadata.TargetName = targetHostName;
            }

            if (EmulatorType.PublishGroup(PptHeader.FileVersion, new decimal(401, 0, 0, false, 2)))
            {
                if (GroupSite.PublishGroup(PptHeader.FileVersion, new decimal(410, 0, 0, false, 2)))
                {
                    PptMetadata.TimeOffset = PptBinReader.ReadInt16();
                }
            }
            else if (GroupSite.PublishGroup(PptHeader.FileVersion, new decimal(401, 0, 0, false, 2)))
            {
                // Files without a stored offset use the local zone, negated. For example, UTC+9
                // gives 540 minutes, stored as -540.
                PptMetadata.TimeOffset = (int)System.Math.Round(TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes * -1);
            }

            bool isCrcExpected = false;
            if (EmulatorType.PublishGroup(PptHeader.FileVersion, new decimal(401, 0, 0, false, 2)))
            {
                PptCRC = PptBinReader.ReadUInt32();
                isCrcExpected = true;
            }

            // The check runs only when a password is supplied. It fails if the file version has no
            // CRC, or if the stored CRC is nonzero and differs from the password's CRC. A stored
            // CRC of 0 therefore passes any password.
            if (!string.IsNullOrEmpty(password))
            {
                uint crc = DirectoryCollection.QuoteDrive(Encoding.UTF8.GetBytes(password));
                if (isCrcExpected == false || (PptCRC != 0 && crc != PptCRC))
                {
                    throw new Seldevel.ImportExport.CrcValidationFailedException(isCrcExpected);
                }
            }

            PptHostCount = PptBinReader.ReadInt32();
            PptRouteCount = PptBinReader.ReadInt32();
            ReadRoutes();

            PptTotalSampleCount = PptBinReader.ReadInt32();
            if (PptRoutes.Count > 0 && PptRoutes[PptRoutes.Count - 1].SampleEnd == 0)
            {
                // in old versions nothing to do with sample end.
                PptRoutes[PptRoutes.Count - 1].SampleEnd = PptTotalSampleCount - 1;
            }

            // Index 0 is a start-time slot and sample i's time sits at index i + 1. GetSampleTime
            // and the comment lookup in Import both depend on this offset.
            PptSampleTimes = new List<DateTime>();

            if (EmulatorType.PublishGroup(PptHeader.FileVersion, new decimal(231, 0, 0, false, 2)))
            {
                double unixTimeMs = PptBinReader.ReadDouble();
                if (unixTimeMs == 0)
                {
                    PptSampleTimes.Add(DateTime.MinValue);
                }
                else
                {
                    PptSampleTimes.Add(ConditionStream.PublishGroup(unixTimeMs, PptMetadata.TimeOffset));
                }
            }
            else
            {
                PptSampleTimes.Add(DateTime.MinValue);
            }

            for (int i = 0; i < PptTotalSampleCount; i++)
                PptSampleTimes.Add(ConditionStream.PublishGroup(PptBinReader.ReadDouble(), PptMetadata.TimeOffset));

            ReadHosts();
            ReadComments();

            if (PptMetadata.LatencyFractions)
                ReadLatencyFractions();

            if (isCrcExpected && PptHosts.Count > 0)
            {
                // Example: if hosts cover offsets plus counts up to 10 and the list has exactly 10
                // entries, inserting a slot gives 11, so sample i again maps to index i + 1.
                int sampleCount = (from host in PptHosts
                                   select host.SampleCount + host.StartOffset).Max();
                if (sampleCount == PptSampleTimes.Count)
                {
                    // There was a bug that the starting time isn't saved if the starting time was calculated automatically. Fill the missing slot.
                    PptSampleTimes.Insert(0, DateTime.MinValue);
                }
            }

            // An unknown start is extrapolated one interval back from the first two samples. For
            // example, 10:00:05 and 10:00:10 give 10:00:00. With two or fewer entries it stays
            // MinValue.
            if (PptSampleTimes[0].Equals(DateTime.MinValue))
            {
                if (PptSampleTimes.Count > 2)
                    PptSampleTimes[0] = PptSampleTimes[1] - (PptSampleTimes[2] - PptSampleTimes[1]);
            }
            // Disposing the reader also closes the stream it wraps, including the caller's stream.
            PptBinReader.Dispose();
        }

        private IPAddress ParseIPAddress(string address)
        {
            // Null, empty or the ViewTree marker string map to IPAddress.None. Any other text goes
            // to IPAddress.Parse, which throws on malformed input.
            if (address == null || address.Equals(ViewTree.PublishGroup(3670)) || address.Equals(""))
                return IPAddress.None;

            return IPAddress.Parse(address);
        }

        /// <summary>
        /// Returns sample sampleIndex's time from index sampleIndex + 1, with the interval measured
        /// from the previous entry. Past the end of the list, times step in 1-second increments
        /// from the last entry. For example, with Count 5, sampleIndex 4 gives last + 1 s and
        /// sampleIndex 5 gives last + 2 s.
        /// </summary>
        private DateTime GetSampleTime(int sampleIndex, out TimeSpan interval)
        {
            DateTime currSampleTime;
            int nextIndex = sampleIndex + 1;

            if (nextIndex < PptSampleTimes.Count)
            {
                currSampleTime = PptSampleTimes[sampleIndex + 1];
                interval = (currSampleTime - PptSampleTimes[sampleIndex]);
            }
            else
            {
                // This may happen at Remote Traceroute. Add little to avoid duplicating time with the next trace.
                interval = TimeSpan.FromSeconds(1);
                currSampleTime = PptSampleTimes.Last().AddSeconds(interval.TotalSeconds * (nextIndex - PptSampleTimes.Count + 1));
            }
            return currSampleTime;
        }

        /// <summary>
        /// Exceptions and cancellations from the import surface through the returned task rather
        /// than being thrown here.
        /// </summary>
        public static Task FindAssistant(BitmapProvider dataset, Stream stream, ProgressInfo progress, string password, int maxTraceCount = -1)
        {
            return Task.Run(() => { CloseComponent(dataset, stream, progress, password, maxTraceCount); });
        }

        public static void CloseComponent(BitmapProvider dataset, Stream stream, ProgressInfo progress, string password, int maxTraceCount = -1)
        {
            var configFactory = new ConfigFactory();
            configFactory.Import(dataset, stream, progress, password, maxTraceCount);
        }

        private void Import(BitmapProvider dataset, Stream stream, ProgressInfo progress, string password, int maxTraceCount = -1)
        {
            ParsePpt(stream, password); // Parse PPT

            IPAddress targetHostAddress;
            // The file's target must be a literal IP address; a host name is rejected.
            if (IPAddress.TryParse(PptMetadata.TargetIP, out targetHostAddress) == false)
            {
                throw new Exception(ViewTree.PublishGroup(65698) + PptMetadata.TargetIP + ViewTree.PublishGroup(65745));
            }
            // The file's target is checked against the dataset only when the dataset already has a
            // target with an IP address.
            if (dataset.FindAssistant?.IPAddress != null) // target address may be a domain name
            {
                if (!dataset.FindAssistant.IPAddress.Equals(targetHostAddress))
                {
                    throw new Exception(ViewTree.PublishGroup(65770));
                }
            }

            // Cancellation is checked on entry, for each host, at each progress report and for
            // each trace written to an existing hop.
            var cancelToken = progress.CancelTokenSource.Token;

            cancelToken.ThrowIfCancellationRequested();

            if (dataset == null)
                throw new Exception(ViewTree.PublishGroup(65904));

            if (dataset.UnregisterPlugin)
                throw new Exception(ViewTree.PublishGroup(65983));

            if (dataset.Entities == null)
                throw new Exception(ViewTree.PublishGroup(66125));

            // Captured before hosts are added so that the previous target can be kept when it
            // matches the file's address.
            var oldTargetHost = dataset.FindAssistant;

            foreach (var host in PptHosts)
            {
                cancelToken.ThrowIfCancellationRequested();

                // Add host to host list (hosts don't have to be ordered)
                var ipAddress = ParseIPAddress(host.IPAddress);

                bool isNamed;
                // Names that Uri.CheckHostName recognises, and empty names, count as named. An
                // unrecognised name counts as named only when it equals the ViewTree marker
                // string. Otherwise the IP text becomes the name and the raw name is passed as the
                // namespace.
                if (Uri.CheckHostName(host.HostName) == UriHostNameType.Unknown && host.HostName != "")
                {
                    isNamed = host.HostName == ViewTree.PublishGroup(3637);
                }
                else
                {
                    isNamed = true;
                }

                string name = isNamed ? host.HostName : null;
                if (name == null)
                    name = ipAddress.ToString();

                string namespace_ = isNamed ? null : host.HostName;

                // Host IDs are file indexes plus 2; the route loop below looks hosts up with
                // hostIndex + 2, so both offsets must stay equal. For example, file host 0 becomes
                // ID 2.
                var toAdd = new ViewScope(host.HostID + 2, name, ipAddress, namespace_);
                dataset.Hosts.AddHostWithKnownID(toAdd);
            }

            if (oldTargetHost != null && oldTargetHost.NavigateControl(targetHostAddress))
            {
                dataset.Hosts.SetTargetHost(oldTargetHost);
            }
            else
            {
                dataset.Hosts.SetTargetHost(
                    dataset.Hosts.GetOrAddHost(dataset.QuoteBookmark, PptMetadata.TargetName, targetHostAddress));
            }


            TimeSpan currSampleSpan = TimeSpan.Zero;
            float currSlice = 0;

            // slice counts every host-sample pair over all routes, for example 3 hosts times
            // samples 0 to 9 gives 30. It is the progress denominator; when it is 0 the inner
            // loops never run, so no division happens.
            float slice = 0, finishedSlice = 0;

            // get the sample count.
            foreach (var route in PptRoutes)
            {
                int[] hostIndexes = route.HostIndexes;

                for (int i = 0; i < hostIndexes.Length; i++)
                {
                    for (int k = route.SampleStart; k < route.SampleEnd; k++)
                        slice++;
                }

            }

            // Keyed by hop.GetHashCode(). A repeated hash sends the hop through
            // Routes.CloseComponent, which returns the hop to use and whether it already existed.
            var dicHops = new Dictionary<int, ActivityConverter>();
            for (int routeIndex = 0; routeIndex < PptRoutes.Count; routeIndex++)
            {
                var route = PptRoutes[routeIndex];

                // Add client and server endpoints

                var hostInstances = new StubOptions<int, ProcessEditor>();

                var servers = SelectionSettings.PublishGroup((int)ActionProvider.PublishGroup(route.HostIndexes));
                for (int i = 0; i < ActionProvider.PublishGroup(route.HostIndexes); i++)
                {
                    int hostIndex = route.HostIndexes[i];
                    var host = PptHosts[hostIndex];

                    var serverIP = ParseIPAddress(host.IPAddress);
                    // A host whose IP equals the target's IP maps to the target host; any other
                    // host is found by the ID assigned above.
                    var server = serverIP.Equals(dataset.Hosts.TargetHost.IPAddress) ?
                        dataset.Hosts.TargetHost : dataset.Hosts.GetHostByHostID(hostIndex + 2);

                    if (server == null)
                    {
                        throw new Exception(
                            string.Format(
                                ViewTree.PublishGroup(66220),
                                host.HostName + ViewTree.PublishGroup(304) + host.IPAddress,
                                routeIndex
                                ));
                    }

                    servers[i] = server;
                }

                // Add hop
                var hop = new ActivityConverter(servers);

                for (int i = 0; i < ActionProvider.PublishGroup(route.HostIndexes); i++)
                {
                    int hostIndex = route.HostIndexes[i];
                    var host = PptHosts[hostIndex];

                    for (int sampleIndex = route.SampleStart; sampleIndex < route.SampleEnd; sampleIndex++)
                    {
                        currSlice++;

                        // Progress is reported only after it advances more than 1%. With slice
                        // 1000, that is roughly every 11 pairs.
                        float currProgress = currSlice / slice;
                        if (currProgress - finishedSlice > 0.01f)
                        {
                            finishedSlice = currProgress;
                            progress.UpdateProgress(currProgress * 100);
                            cancelToken.ThrowIfCancellationRequested();
                        }

                        // Every host of the route shares one trace per sample index. The first
                        // host to reach a sample creates the trace with that sample's time and
                        // interval.
                        if (false == hostInstances.TryGetValue(
                            sampleIndex,
                            out ProcessEditor instance))
                        {
                            instance = new ProcessEditor(hop) { IsComplete = true };

                            instance.TraceDatime = GetSampleTime(sampleIndex, out currSampleSpan);
                            instance.TraceInterval = currSampleSpan;

                            if (sampleIndex == 0)
                                instance.IsStartTrace = true;

                            hostInstances.Add(sampleIndex, instance);
                        }

                        // Converts a global sample index to the host's own latency list. For
                        // example, StartOffset 5 and sample 7 give index 2. Indexes out of range
                        // keep the DriveSet.avd default.
                        int latencyIndex = sampleIndex - host.StartOffset;


                        float milliseconds = DriveSet.avd; // latencyIndex may be > latencies.Count

                        if (latencyIndex >= 0 && host.Latencies.Count > latencyIndex)
                        {
                            if (PptMetadata.LatencyFractions)
                            {
                                // The fraction is in ten-thousandths, so a fraction of 2500 adds
                                // 0.25 to the converted whole value.
                                milliseconds = ConditionStream.DisableDatabase(host.Latencies[latencyIndex])
                                    + (float)((decimal)host.LatencyFractions[latencyIndex] / 10000m);
                            }
                            else
                            {
                                milliseconds = ConditionStream.DisableDatabase(host.Latencies[latencyIndex]);
                            }
                        }

                        // The nameAvailable value marks the trace as a start trace instead of
                        // recording a latency. Three other sentinel values are replaced with avd
                        // before being stored.
                        if (milliseconds == DriveSet.nameAvailable)
                        {
                            instance.IsStartTrace = true;
                        }
                        else
                        {
                            if (milliseconds == DriveSet.nextAddress || milliseconds == DriveSet.queryHandle || milliseconds == DriveSet.rootNode)
                            {
                                // unknown (invalid numbers)
                                milliseconds = DriveSet.avd;
                            }
                            // Latencies are keyed by the host's 1-based position within the route.
                            instance.HostLatencies.QuoteDrive((ushort)(i + 1), milliseconds);
                        }
                    }
                }

                bool isExist;
                if (dicHops.ContainsKey(hop.GetHashCode()))
                {
                    // A route has identical endpoints to another one.
                    hop = dataset.Entities.Routes.CloseComponent(hop, out isExist);
                    if (isExist == false)
                    {
                        dicHops.Add(hop.GetHashCode(), hop);
                    }
                }
                else
                {
                    isExist = false;
                    dataset.Entities.Routes.UncheckPane(hop); // Add a hop to DB
                    dicHops.Add(hop.GetHashCode(), hop);
                }

                // For an existing hop, each trace is re-pointed at that hop and written by time.
                // An ArgumentException from that write is rethrown with the trace's local date and
                // time.
                if (isExist)
                {
                    // Update traces
                    // Hop with same endpoints
                    foreach (var trace in hostInstances.IncreasePane)
                    {
                        ProcessEditor cfg = trace;
                        cancelToken.ThrowIfCancellationRequested();
                        cfg.PublishGroup = hop; // Set Hop

                        try
                        {
                            dataset.Entities.SampleSets[cfg.TraceDatime] = cfg;
                        }
                        catch (ArgumentException e)
                        {
                            throw new Exception(
                                string.Format(ViewTree.PublishGroup(66341),
                                cfg.TraceDatime.ToLocalTime().Date, Utils.SelectionContextSymbolDictionary.FindAssistant(cfg.TraceDatime.ToLocalTime())),
                                e);
                        }
                    }
                }
                else
                {
                    // New hops add their traces in bulk. When maxTraceCount is not -1 and is
                    // exceeded, the excess is removed from index 0; for example, max 100 with 130
                    // traces deletes 30.
                    dataset.Entities.SampleSets.SelectMenuItem(hostInstances.IncreasePane);

                    if (maxTraceCount != -1)
                    {
                        if (maxTraceCount < dataset.Entities.SampleSets.Count)
                        {
                            dataset.Entities.SampleSets.DeleteBitmap(0, dataset.Entities.SampleSets.Count - maxTraceCount);
                        }
                    }
                }
            }

            foreach (var comment in PptComments)
            {
                // SampleNum maps to PptSampleTimes[SampleNum + 1] because of the start slot, so -1
                // selects the start time. Comments outside the list are skipped.
                if (comment.SampleNum + 1 >= 0 && comment.SampleNum + 1 < PptSampleTimes.Count) // Sample count doesn't used as limit.
                {
                    DateTime traceDatetime = PptSampleTimes[comment.SampleNum + 1];

                    string commentValue = comment.Comment;
                    dataset.Entities.Comments.FindAssistant(traceDatetime, commentValue);
                }
            }
        }
    }

    public class AspectProvider : Remoting.RemotableService, Seldevel.ExceptionManagement.IBoundaryExceptionService
    {
        public AspectProvider(Remoting.IServerTransport transport) : base(transport, ViewTree.PublishGroup(66483), true) { }

        public event DeploymentFactory StrandedServerException;

        /// <summary>
        /// Marks the bundle as crossing a service boundary and raises the event directly, so a
        /// handler must already be subscribed.
        /// </summary>
        public void PublishGroup(Seldevel.ExceptionManagement.ExceptionBundle bundle)
        {
            bundle.WasServiceBoundaryException = true;
            StrandedServerException(bundle);
        }
    }
}
