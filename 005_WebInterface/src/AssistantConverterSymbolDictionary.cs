/*
 * Answers GET requests under "cmd" that open, change, pause, resume, reset and close traces and
 * summaries kept in the injected state object, then render the result through view.FindXmlFile.
 * Every action first resolves its IDs through state: DisableDatabase gives a trace's ServerSet and
 * QuoteBookmark gives a summary's MemoryDictionary. It then acts on them and passes the trace, the
 * summary or neither, together with the current Request, to the view. The routes that start a
 * trace share one sequence: parse the target with PageProvider, fall back to DNS when the address
 * check holds, create a collector through state.PublishGroup, wrap it in a ServerSet built from
 * default settings, and attach it with TestStore.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using System.Collections.Generic;
using CoreLib;
using Utils;

namespace WebInterface
{
    [Route("cmd")]
    public class AssistantConverterSymbolDictionary : Controller
    {

        /// <summary>
        /// Shared store that every action uses to map IDs to traces and summaries; its PublishGroup
        /// member creates traces and summaries, looks up collectors and deletes summaries.
        /// </summary>
        private readonly PageTableSymbolDictionary state;
        /// <summary>
        /// Renders the response for every action from a trace, a summary or neither.
        /// </summary>
        private readonly ConfigTreeSymbolDictionary view;

        public AssistantConverterSymbolDictionary(PageTableSymbolDictionary state, ConfigTreeSymbolDictionary view)
        {
            this.state = state;
            this.view = view;
        }

        /// <summary>
        /// Default route: an ID that starts with the prefix from
        /// DriveListSymbolDictionary.PublishGroup(645) is looked up as a summary, and any other ID
        /// as a trace; a null or empty ID renders with nothing selected.
        /// </summary>
        [Route(""), HttpGet]
        public IActionResult PublishGroup([FromQuery(Name = "ID")] string id)
        {

            ServerSet span = null;
            MemoryDictionary traceSummary = null;

            if (!string.IsNullOrEmpty(id))
            {
                if (id.StartsWith(DriveListSymbolDictionary.PublishGroup(645)))
                {
                    // The object is a summary object
                    traceSummary = state.QuoteBookmark(id);
                }
                else
                {
                    // The object is a span object
                    span = state.DisableDatabase(id);
                }
            }

            return (IActionResult)view.FindXmlFile(span, traceSummary, Request);
        }

        /// <summary>
        /// Creates a summary with the given name and, when addhost is present, puts one host into
        /// it before rendering the new summary.
        /// </summary>
        [HttpGet, Route("newsummary")]
        public IActionResult QuoteDrive([FromQuery(Name = "name")] string summaryName, [FromQuery(Name = "addhost")] string addHost)
        {

            string name = summaryName;
            IHost hostToAdd = null;
            ServerSet span = null;

            // The same addhost string goes to DisableDatabase and to UncheckPane, so one value
            // identifies both the trace and the host within it.
            if (!string.IsNullOrEmpty(addHost))
            {
                span = state.DisableDatabase(addHost);
                hostToAdd = state.UncheckPane(span, addHost);
            }

            ISummary summary = state.PublishGroup.CreateNewSummary(name);
            if (hostToAdd != null)
            {
                // span cannot be null here, because hostToAdd is only set in the branch that also
                // assigns span.
                summary.AddHost(span.CollectorID, hostToAdd.HostID);
            }

            // The summary's lookup ID is composed from the same prefix the default route tests
            // plus the formatted UniqueID, so QuoteBookmark finds it the way any other summary ID
            // is resolved.
            return (IActionResult)view.FindXmlFile(null, state.QuoteBookmark(ConditionTokenSymbolDictionary.PublishGroup(DriveListSymbolDictionary.PublishGroup(645), ConditionStreamSymbolDictionary.QuoteDrive(summary.UniqueID))), Request);
        }

        /// <summary>
        /// Starts a new trace for the target string and renders it.
        /// </summary>
        [Route("newtarget"), HttpGet]
        public IActionResult NavigateControl([FromQuery(Name = "target")] string target)
        {
            PageProvider traceProvider = PageProvider.Parse(target, false);
            IPAddress address = traceProvider.IPAddress;
            // When this check on the parsed address holds, the hostname is resolved synchronously
            // through the shared DNS resolver.
            if (ConfigTypeSymbolDictionary.PublishGroup(address))
            {
                address = FormSerializer.NavigateControl(state.PublishGroup.DnsResolver, traceProvider);

                if (ConfigTypeSymbolDictionary.PublishGroup(address))
                {
                    // Thrown when the resolved address still meets the check, so no trace is
                    // created for a target that cannot be resolved.
                    throw new Exception(NetworkConverterSymbolDictionary.PublishGroup(DriveListSymbolDictionary.PublishGroup(1797), target, DriveListSymbolDictionary.PublishGroup(1832)));
                }
            }

            TimeSpan interval = default(TimeSpan);
            // The interval starts at zero and is filled in by reference before it is passed to
            // CreateNewTrace.
            DiskSerializerSymbolDictionary.PublishGroup(ref interval);
            // Returns the new collector's ID, which is then used to fetch the collector itself.
            string collectorID = state.PublishGroup.CreateNewTrace(traceProvider.FullUnparsedEnhanced, address, traceProvider.Hostname, null, interval, null, true);

            ICollector collector = state.PublishGroup.GetCollectorByID(collectorID);

            // The BuilderContext lambda ignores its delay argument and runs each action at once on
            // the calling thread.
            ServerSet span = new ServerSet(state.PublishGroup, state.Connection.LicenseService,
                DisplaySettings.GetDefaults(),
                GeneralSettings.GetDefaults(),
                state.TargetColDefs.NavigateControl(), new BuilderContext((action, delay) => action()));

            span.TestStore(collector, true);

            return (IActionResult)view.FindXmlFile(span, null, Request);
        }

        /// <summary>
        /// Async variant that creates the trace on the sentinel given by hubSentinelID, using a
        /// configuration ID; Interval is read as seconds, so Interval=2.5 gives a 2.5-second
        /// TimeSpan.
        /// </summary>
        [HttpGet, Route("newtargetwithagent")]
        public async Task<IActionResult> AllocateFile([FromQuery(Name = "ConfigurationID")] string configurationId, [FromQuery(Name = "Interval")] double? interval,
            [FromQuery(Name = "Target")] string target, [FromQuery(Name = "hubSentinelID")] long hubSentinelId)
        {
            PageProvider traceProvider = PageProvider.Parse(target, false);
            if (ConfigTypeSymbolDictionary.PublishGroup(traceProvider.IPAddress))
            {

                // Same fallback as the synchronous route, but the DNS resolution is awaited.
                IPAddress address = await FormSerializer.AllocateFile(state.PublishGroup.DnsResolver, traceProvider);
                if (ConfigTypeSymbolDictionary.PublishGroup(address))
                {
                    throw new Exception(NetworkConverterSymbolDictionary.PublishGroup(DriveListSymbolDictionary.PublishGroup(1797), target, DriveListSymbolDictionary.PublishGroup(1832)));
                }
            }

            string collectorID = String.Empty;

            // Without an Interval query value, the interval comes from
            // DiskSerializerSymbolDictionary exactly as in NavigateControl.
            if (interval.HasValue)
            {
                collectorID = await state.PublishGroup.CreateNewTraceOnSentinel(traceProvider.FullUnparsedEnhanced, configurationId, TimeSpan.FromSeconds(interval.Value), hubSentinelId, false);
            }
            else
            {
                TimeSpan defaultInterval = default(TimeSpan);
                DiskSerializerSymbolDictionary.PublishGroup(ref defaultInterval);
                collectorID = await state.PublishGroup.CreateNewTraceOnSentinel(traceProvider.FullUnparsedEnhanced, configurationId, defaultInterval, hubSentinelId, false);
            }

            ICollector collector = state.PublishGroup.GetCollectorByID(collectorID);

            ServerSet span = new ServerSet(state.PublishGroup, state.Connection.LicenseService,
                DisplaySettings.GetDefaults(),
                GeneralSettings.GetDefaults(),
                state.TargetColDefs.NavigateControl(), new BuilderContext((action, delay) => action()));

            span.TestStore(collector, true);

            return (IActionResult)view.FindXmlFile(span, null, Request);
        }

        /// <summary>
        /// Adds a host to an existing summary. When host is empty, the summary is only looked up
        /// and rendered.
        /// </summary>
        [HttpGet, Route("addhost")]
        public async Task<IActionResult> FindXmlFile([FromQuery(Name = "host")] string host,
            [FromQuery(Name = "ID")] string id)
        {
            IHost hostToAdd = null;
            ServerSet span = null;

            if (!string.IsNullOrEmpty(host))
            {
                span = state.DisableDatabase(host);
                hostToAdd = state.UncheckPane(span, host);
            }

            MemoryDictionary traceSummary = state.QuoteBookmark(id);
            if (hostToAdd != null)
            {
                // span is set whenever hostToAdd is, and the addition is awaited before rendering
                // so the response reflects it.
                await traceSummary.FindPartition(span.CollectorID, hostToAdd.HostID);
            }
            return (IActionResult)view.FindXmlFile(null, traceSummary, Request);
        }

        /// <summary>
        /// Handles removefromsummary: the member matching the trace's collector and the host is
        /// looked up, and only a member that is found is passed to SplitPage.
        /// </summary>
        [HttpGet, Route("removefromsummary")]
        public IActionResult DisableDatabase([FromQuery(Name = "host")] string host,
            [FromQuery(Name = "ID")] string id)
        {

            IHost hostToRemove = null;
            ServerSet span = null;

            if (!string.IsNullOrEmpty(host))
            {
                span = state.DisableDatabase(host);
                hostToRemove = state.UncheckPane(span, host);
            }

            MemoryDictionary traceSummary = state.QuoteBookmark(id);
            if (hostToRemove != null)
            {
                // A null result means this collector and host pair is not in the summary, so
                // nothing changes.
                BookmarkEventArgs existingMemberInSummary = traceSummary.ClearRegistry(span.CollectorID, hostToRemove.HostID);

                if (existingMemberInSummary != null)
                {
                    // It is in the summary
                    traceSummary.SplitPage(existingMemberInSummary);
                }

            }
            return (IActionResult)view.FindXmlFile(null, traceSummary, Request);
        }

        [HttpGet]
        [Route("renamesummary")]
        public IActionResult UncheckPane([FromQuery(Name = "name")] string name, [FromQuery(Name = "ID")] string id)
        {
            MemoryDictionary traceSummary = state.QuoteBookmark(id);
            traceSummary.Name = name;

            return (IActionResult)view.FindXmlFile(null, traceSummary, Request);
        }

        [Route("closesummary"), HttpGet]
        public IActionResult QuoteBookmark([FromQuery(Name = "ID")] string id)
        {

            MemoryDictionary traceSummary = state.QuoteBookmark(id);

            if (traceSummary != null)
            {
                state.PublishGroup.DeleteSummary(traceSummary.UniqueID);
            }

            return (IActionResult)view.FindXmlFile(null, null, Request);
        }

        [Route("stoptrace"), HttpGet]
        public IActionResult UnregisterPlugin([FromQuery(Name = "ID")] string id)
        {
            ServerSet collector = null;

            if (!string.IsNullOrEmpty(id))
            {
                collector = state.DisableDatabase(id);
                collector.AttachMemory();
            }

            return (IActionResult)view.FindXmlFile(collector, null, Request);
        }

        [Route("resumetrace"), HttpGet]
        public IActionResult FindAssistant([FromQuery(Name = "ID")] string id)
        {
            ServerSet collector = null;

            if (!string.IsNullOrEmpty(id))
            {
                collector = state.DisableDatabase(id);
                collector.OrderFunction();
            }

            return (IActionResult)view.FindXmlFile(collector, null, Request);
        }

        /// <summary>
        /// Rebuilds a trace from scratch: the old ServerSet is unregistered and a new trace is
        /// created from its original target, following the same steps as NavigateControl.
        /// </summary>
        [Route("resettrace"), HttpGet]
        public IActionResult CloseComponent([FromQuery(Name = "ID")] string id)
        {
            ServerSet collector = null;
            if (!string.IsNullOrEmpty(id))
            {
                collector = state.DisableDatabase(id);

                // The target must be read before UnregisterPane runs, because the old ServerSet is
                // dropped right after.
                string target = collector.OriginalTarget;

                collector.UnregisterPane(true);
                collector = null;

                PageProvider traceProvider = PageProvider.Parse(target, false);
                IPAddress address = traceProvider.IPAddress;
                if (ConfigTypeSymbolDictionary.PublishGroup(address))
                {
                    address = FormSerializer.NavigateControl(state.PublishGroup.DnsResolver, traceProvider);

                    if (ConfigTypeSymbolDictionary.PublishGroup(address))
                    {
                        // Uses a different pair of message lookups from the one used when creating
                        // a new trace.
                        throw new Exception(NetworkConverterSymbolDictionary.PublishGroup(DriveListSymbolDictionary.PublishGroup(1867), target, DriveListSymbolDictionary.PublishGroup(1904)));
                    }
                }

                TimeSpan interval = default(TimeSpan);
                DiskSerializerSymbolDictionary.PublishGroup(ref interval);
                string collectorID = state.PublishGroup.CreateNewTrace(traceProvider.FullUnparsedEnhanced, address, traceProvider.Hostname, null, interval, null, true);

                ICollector hubCollector = state.PublishGroup.GetCollectorByID(collectorID);

                collector = new ServerSet(state.PublishGroup, state.Connection.LicenseService,
                DisplaySettings.GetDefaults(),
                GeneralSettings.GetDefaults(),
                state.TargetColDefs.NavigateControl(), new BuilderContext((action, delay) => action()));

                collector.TestStore(hubCollector, true);
                // The rebuilt trace is registered in state.colorInstance under its new
                // CollectorID.
                state.colorInstance.Add(collector.CollectorID, collector);
            }

            return (IActionResult)view.FindXmlFile(collector, null, Request);
        }

        [Route("close"), HttpGet]
        public IActionResult ClearMenuItem([FromQuery(Name = "ID")] string id)
        {
            ServerSet collector = null;
            if (!string.IsNullOrEmpty(id))
            {
                collector = state.DisableDatabase(id);

                bool result = state.colorInstance.Remove(collector.CollectorID);

                collector.UnregisterPane(true);
                collector = null;
            }

            return (IActionResult)view.FindXmlFile(null, null, Request);
        }
    }
}
