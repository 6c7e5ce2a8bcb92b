using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace CoreLib
{
    /// <summary>
    /// The ping server's construction and the members of IPingServer that run through the
    /// collectors, the store, the squads and the summaries it holds.
    /// </summary>
    public partial class QueueResolver
    {
        /// <summary>
        /// A ping server with no store and no settings of its own.
        /// </summary>
        public QueueResolver() : base(null, "PingServer", true)
        {
            this.bitmapProviders = new System.Collections.Concurrent.ConcurrentDictionary<string, BitmapProvider>();
            this.pendingBitmapProviders = new System.Collections.Concurrent.ConcurrentDictionary<string, BitmapProvider>();
            this.progressInfos = new Dictionary<string, ProgressInfo>();
            this.outlineStreams = new Dictionary<string, OutlineStream>();
            this.addinTypes = new List<AddinType>();
            this.formCollection = new HostStatDefCollection(true);
            this.deviceStack = new DeviceStack();
        }

        /// <summary>
        /// The ping server of the program: the product it runs in, the transport its objects are
        /// served on, the settings, the session store, how its threads are raised, the hub service
        /// (made from the settings when none is given) and whether it may run the data
        /// aggregation on its own.
        /// </summary>
        public QueueResolver(TreeNodeConverter productInfo, IServerTransport transport, SettingStorage settingStorage, StoreSet storeSet,
            Action threadPrioritySetter, MagHubService magHubService, bool enabled)
            : base(transport, "PingServer", true)
        {
            this.treeNodeConverter = productInfo;
            SettingStorage = settingStorage;
            this.localSettingStorage = settingStorage;
            this.storeSet = storeSet;
            this.enabled = enabled;
            this.bitmapProviders = new System.Collections.Concurrent.ConcurrentDictionary<string, BitmapProvider>();
            this.pendingBitmapProviders = new System.Collections.Concurrent.ConcurrentDictionary<string, BitmapProvider>();
            this.progressInfos = new Dictionary<string, ProgressInfo>();
            this.outlineStreams = new Dictionary<string, OutlineStream>();
            this.addinTypes = new List<AddinType>();
            this.formCollection = new HostStatDefCollection(true);
            this.deviceStack = new DeviceStack();
            this.directoryManager = new DirectoryManager(threadPrioritySetter);
            this.cancellationTokenSource = new CancellationTokenSource();
            this.resetEvent = new AutoResetEvent(false);
            this.toolboxStream = new ToolboxStream(this.cancellationTokenSource, this.resetEvent, this.FreeSelection,
                () => this.EffectiveMode(), () => this.Collectors.Values.ToArray());

            var serverSettings = settingStorage.GetServerSettings();
            this.DefaultConfigurationID = serverSettings.DefaultConfigID;
            this.DefaultTraceInterval = settingStorage.GetServerConfiguration(serverSettings.DefaultConfigID)?.Engine.TraceInterval ?? TimeSpan.FromSeconds(2.5);

            if (storeSet != null)
            {
                storeSet.ClearMenuItem += this.SelectMenuItem;
                storeSet.SearchBookmark += this.ProcessView;
                storeSet.IncreasePlugin += this.FindAction;
            }

            this.magHubService = magHubService ?? new MagHubService(this, settingStorage);
            this.currentAddinType = new AddinType(this, true, transport, null, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Closes the collectors and stops the trimming worker and the packet scheduler.
        /// </summary>
        public override void Dispose()
        {
            this.CloseCollectors();
            this.cancellationTokenSource?.Cancel();
            this.resetEvent?.Set();
            this.directoryManager?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The collector with this ID, or null.
        /// </summary>
        public BitmapProvider EnableReference(string collectorID)
        {
            if (collectorID == null)
                return null;
            if (this.Collectors.TryGetValue(collectorID, out var collector) || this.pendingBitmapProviders.TryGetValue(collectorID, out collector))
                return collector;
            return null;
        }

        /// <summary>
        /// The open collector of this session, or null.
        /// </summary>
        public BitmapProvider FindPartition(string sessionID)
            => this.Collectors.Values.Concat(this.pendingBitmapProviders.Values).FirstOrDefault(new PluginContext { colorInstance = sessionID }.PublishGroup);

        /// <summary>
        /// The collectors that show in the all-targets summary.
        /// </summary>
        public BitmapProvider[] JoinMenuItem() => this.Collectors.Values.ToArray();

        /// <summary>
        /// What the data aggregation needs to know of a collector.
        /// </summary>
        public static (bool EntireDataAggregationRequired, bool IsPersisted) GetCollectorLibInfo(ICollector collector)
            => (collector.RequiresEntireDataAggregation(), collector.HasBeenPersisted());

        private void RebuildSymbol(Exception exception) => this.cloudConnectExceptionEvent?.Invoke(exception);

        /// <summary>
        /// Aggregates all of a collector's data, with its progress counted in the aggregation
        /// progress.
        /// </summary>
        private void CloneServer(BitmapProvider collector)
        {
            var progress = new ProgressInfo(Transport);
            this.deviceStack.Add(progress);
            this.treeNodeTable?.Invoke(new AggregationProcessState { Started = true });
            Task.Run(() =>
            {
                try
                {
                    collector.ProcessSampleSetAggregation(progress);
                }
                catch (Exception exception)
                {
                    this.FreeSelection(exception);
                }
                finally
                {
                    this.treeNodeTable?.Invoke(new AggregationProcessState { Started = false });
                }
            });
        }

        public event TreeNodeTable AggregationProcessStateChanged
        {
            add => this.treeNodeTable += value;
            remove => this.treeNodeTable -= value;
        }

        public IProgressInfo GetAggregationProcessInfo() => this.deviceStack.TotalProgressInfo;

        public bool IsPersistenceInitialized() => this.storeSet != null;

        public bool ContainsCollectorKey(string collectorID) => this.EnableReference(collectorID) != null;

        public string[] GetDatabaseIntegrity() => this.storeSet?.ResolveBitmap() ?? new string[0];

        public void CloseCollector(string collectorID) => this.EnableReference(collectorID)?.Close(false);

        public void CloseCollectors()
        {
            foreach (var collector in this.Collectors.Values.ToList())
                collector.Close(true);
        }

        public string[] GetRunningCollectorsIDs()
            => this.Collectors.Values.Where(collector => collector.Status == CollectorStatus.Running).Select(new dv().QuoteBookmark).ToArray();

        public void PauseAllRunningCollectors()
        {
            foreach (var collector in this.Collectors.Values.Where(collector => collector.Status == CollectorStatus.Running))
                collector.Pause();
        }

        public ICollectorSessionData[] GetCollectorSessionData()
        {
            var filter = new dv();
            return this.Collectors.Values.Where(filter.SaveServer).Select(filter.SaveTextFile).ToArray();
        }

        public void CloseAdHocsSessions()
        {
            foreach (var collector in this.Collectors.Values.Where(new dv().SearchBookmark).ToList())
                collector.Close(false);
        }

        /// <summary>
        /// Closes the session's collector and removes the session from the store; gives the
        /// session ID.
        /// </summary>
        public string DeleteSession(string sessionID)
        {
            this.FindPartition(sessionID)?.Close(false);
            return this.storeSet.CloseComponent(sessionID);
        }

        public Task<string> DeleteSessionAsync(string sessionID) => this.ConnectionConverter(sessionID);

        public ISessionSnapshot[] GetAllStoredSessions() => this.storeSet?.AllocateFile() ?? new ISessionSnapshot[0];

        public Task<ISessionSnapshot[]> GetAllStoredSessionsAsync() => Task.FromResult(this.GetAllStoredSessions());

        public long GetSampleCountForSession(string sessionID) => this.storeSet.FindXmlFile(sessionID);

        /// <summary>
        /// The stored hub sessions that no collector has open.
        /// </summary>
        public Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
            => Task.FromResult(this.GetAllStoredSessions().Where(snapshot => snapshot.CollectorMode == CollectorMode.Magneto
                && !this.Collectors.Values.Any(new ConfigSite { snapshot = snapshot }.Matches)).ToArray());

        public bool HasStoredSessions() => this.storeSet?.QuoteBookmark() ?? false;

        public long? GetLegacySessionFileSize() => this.bde?.Invoke();

        public string GetServerVersion() => this.treeNodeConverter?.AboutInfo?.FullVersion;

        public Task<IHostStatDef[]> GetAllHostStatDefs() => Task.FromResult(this.formCollection.ToArray());

        public IBaseConfiguration[] GetConfigurations() => SettingStorage.GetServerConfigurations();

        public IMetaStuff GetSettingMetaUI(string metaUIType) => SettingStorage.GetServerMetaStuff(metaUIType);

        public MetaUI.MetaSettings GetNewServerConfig() => new MetaUI.MetaSettings(SettingStorage.CreateServerConfiguration());

        /// <summary>
        /// The settings form of a packet type, or null for an unknown type.
        /// </summary>
        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            var info = DirectoryManager.PacketGenInstances.FirstOrDefault(generator => generator.ID == genName || generator.Name == genName);
            return info?.SettingMetaFactory?.Invoke(info, info.CreateSettings?.Invoke(info));
        }

        /// <summary>
        /// Takes the server configurations edited on the client.
        /// </summary>
        public void SaveMetaSettings(MetaUI.MetaSettings settings)
        {
            var serverSettings = SettingStorage.GetServerSettings();
            // A tree made from the whole server settings saves into them; any other holds the configurations.
            settings.Save(settings.Root.Name == serverSettings.GetType().Name ? (object)serverSettings : serverSettings.Configurations);
            SettingStorage.SaveServerSettings(serverSettings);
        }

        public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true)
        {
            var action = new ActionFactory { colorInstance = this, cwk = deleteThreshold };
            if (blocking)
                action.PublishGroup();
            else
                Task.Run(action.PublishGroup);
        }

        /// <summary>
        /// Opens a PP2 capture as a paused collector, or into the given one, and keeps it in the
        /// store when asked; gives the collector's ID.
        /// </summary>
        public string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newCollectorID,
            string targetDescription, bool bWorkspace = false)
        {
            var loader = (loaderID != null ? this.ViewPackage(loaderID) : null) ?? new ProgressInfo(Transport);
            var collector = this.EnableReference(newCollectorID) ?? this.CloseServer(CollectorMode.Local);
            using (var stream = new MemoryStream(fileBytes))
                ConfigFactory.CloseComponent(collector, stream, loader, null, numOfSamples);
            if (importToDB && this.IsPersistenceInitialized())
            {
                var record = this.storeSet.NavigateControl(collector.SessionID, targetDescription ?? collector.FindAssistant?.IPAddress?.ToString());
                record.AllocateFile(SessionPersistenceMode.PersistLocally);
                collector.FindXmlFile(record);
                collector.PersistEntities(loaderID);
            }
            collector.Status = CollectorStatus.Paused;
            this.currentAddinType?.AllocateFile(collector, collector.FindAssistant);
            this.NavigateDisk(collector);
            return collector.CollectorID;
        }

        /// <summary>
        /// Makes packet generators available to the traces.
        /// </summary>
        public void AllocateMethod(Seldevel.PacketGenerator.PacketGenInfo[] generators)
        {
            lock (DirectoryManager.PacketGenInstances)
                DirectoryManager.PacketGenInstances.AddRange(generators);
        }

        /// <summary>
        /// Connects this program to the hub as a sentinel.
        /// </summary>
        public void ListNode() => this.magHubService?.SentinelClient?.StartConnectionMaintainer();

        #region Squads

        /// <summary>
        /// Resumes the squad that ran last, or starts a new one when there is none.
        /// </summary>
        public void HideSolution()
        {
            var last = this.storeSet.MasterStorage.SquadStorage.AllocateFile(SettingStorage.GetServerSettings().LastSquadGuid);
            if (last == null)
                this.StartNewSquad(null);
            else
                this.OpenSquad(last.Guid.ToString());
        }

        public ISquad[] GetAllStoredSquads()
        {
            var squads = this.storeSet?.MasterStorage.SquadStorage.PublishGroup() ?? new ISquad[0];
            foreach (var squad in squads)
                squad.IsCurrentlyRunning = squad.Guid == this.primarySquad?.Guid;
            return squads;
        }

        public Task<ISquad[]> GetAllStoredSquadsAsync() => Task.FromResult(this.GetAllStoredSquads());

        public ISquad GetRunningSquad() => this.primarySquad;

        public Task<ISquad> GetRunningSquadAsync() => Task.FromResult(this.primarySquad);

        /// <summary>
        /// Starts a new squad and makes it the running one.
        /// </summary>
        public ISquad StartNewSquad(string description)
        {
            var squad = new Squad
            {
                Guid = Guid.NewGuid(),
                CreatedTimestamp = DateTime.UtcNow,
                Description = description,
                IsCurrentlyRunning = true,
                IsNewlyCreated = true
            };
            this.storeSet.MasterStorage.SquadStorage.NavigateControl(squad);
            this.SetRunningSquad(squad);
            return squad;
        }

        public void RenameSquad(string description)
        {
            if (this.primarySquad == null)
                return;
            this.primarySquad.Description = description;
            this.storeSet.MasterStorage.SquadStorage.NavigateControl(this.primarySquad);
            this.squadListUpdated?.Invoke();
        }

        public void RenameOtherSquad(string squadGuid, string description)
        {
            var squad = this.storeSet.MasterStorage.SquadStorage.AllocateFile(squadGuid);
            if (squad == null)
                return;
            squad.Description = description;
            this.storeSet.MasterStorage.SquadStorage.NavigateControl(squad);
            this.squadListUpdated?.Invoke();
        }

        /// <summary>
        /// Closes the running squad's collectors and opens the sessions of another squad with the
        /// configuration, interval and running state they were left in.
        /// </summary>
        public OpenSquadResult OpenSquad(string squadGuid)
        {
            var squad = this.storeSet.MasterStorage.SquadStorage.AllocateFile(squadGuid);
            if (squad == null)
                return new OpenSquadResult { Status = OpenSquadResultStatus.SquadNotFound };
            if (squad.Guid == this.primarySquad?.Guid)
                return new OpenSquadResult { Status = OpenSquadResultStatus.AlreadyOpen };
            this.CloseDownSquad();
            this.SetRunningSquad(squad);
            foreach (var session in this.storeSet.MasterStorage.SquadStorage.FindXmlFile(squad.DbID))
            {
                var collector = this.ClearGroup(session.SessionID, false);
                if (collector == null)
                    continue;
                collector.SetConfiguration(session.ConfigID);
                collector.TraceInterval = TimeSpan.FromMilliseconds(session.TraceInterval);
                if (session.RunningState == 1)
                    collector.Start();
                else if (session.RunningState == 2)
                    collector.AdminAppropriation(true);
                this.NavigateDisk(collector);
            }
            return new OpenSquadResult { Status = OpenSquadResultStatus.Success };
        }

        public void DeleteSquad(string squadGuid)
        {
            var squad = this.storeSet.MasterStorage.SquadStorage.AllocateFile(squadGuid);
            if (squad == null || squad.Guid == this.primarySquad?.Guid)
                return;
            this.storeSet.MasterStorage.SquadStorage.QuoteDrive(squad.DbID);
            this.squadListUpdated?.Invoke();
        }

        /// <summary>
        /// Closes the running squad's collectors; no squad runs afterwards.
        /// </summary>
        public void CloseDownSquad()
        {
            var squad = this.primarySquad;
            this.primarySquad = null;
            this.CloseCollectors();
            if (squad != null)
                squad.IsCurrentlyRunning = false;
        }

        private void SetRunningSquad(ISquad squad)
        {
            this.primarySquad = squad;
            var serverSettings = SettingStorage.GetServerSettings();
            serverSettings.LastSquadGuid = squad.Guid.ToString();
            SettingStorage.SaveServerSettings(serverSettings);
            this.squadStartedRunning?.Invoke(squad);
            this.squadListUpdated?.Invoke();
        }

        #endregion

        #region Summaries

        public ISummary GetAllTargetsSummary() => this.currentAddinType;

        public ISummary CreateNewSummary(string description)
        {
            var summary = new AddinType(this, false, Transport, description, Guid.NewGuid().ToString());
            lock (this.addinTypes)
                this.addinTypes.Add(summary);
            this.summaryListUpdated?.Invoke();
            return summary;
        }

        /// <summary>
        /// A new summary named by its number.
        /// </summary>
        public ISummary CreateNewSummaryAutoNamed()
        {
            lock (this.addinTypes)
                return this.CreateNewSummary((this.addinTypes.Count + 1).ToString());
        }

        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            lock (this.addinTypes)
                return this.addinTypes.Select(summary => (ISummaryDetails)new SummaryDetails
                {
                    IsAllTargets = summary.IsAllTargets,
                    UniqueID = summary.UniqueID,
                    Name = summary.Name,
                    DbID = summary.DbID,
                    ConfigurationID = summary.ConfigurationID,
                    Hosts = summary.Hosts
                }).ToList();
        }

        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            if (this.currentAddinType?.UniqueID == summaryUniqueID)
                return this.currentAddinType;
            lock (this.addinTypes)
                return this.addinTypes.FirstOrDefault(summary => summary.UniqueID == summaryUniqueID);
        }

        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            var collector = this.EnableReference(collectorID);
            var host = collector?.GetHost(hostID);
            if (host != null)
                ((AddinType)this.FindSummaryByUniqueID(summaryUniqueID))?.AllocateFile(collector, host);
        }

        public void DeleteSummary(string summaryUniqueID)
        {
            AddinType summary;
            lock (this.addinTypes)
            {
                summary = this.addinTypes.FirstOrDefault(item => item.UniqueID == summaryUniqueID);
                if (summary == null)
                    return;
                this.addinTypes.Remove(summary);
            }
            summary.Dispose();
            this.summaryListUpdated?.Invoke();
        }

        public void DeleteAllSummaries()
        {
            List<AddinType> summaries;
            lock (this.addinTypes)
            {
                summaries = this.addinTypes.ToList();
                this.addinTypes.Clear();
            }
            summaries.ForEach(summary => summary.Dispose());
            this.summaryListUpdated?.Invoke();
        }

        #endregion

        #region Hub

        public bool IsMagnetoEnabled() => this.magHubService?.MagnetoClient != null;

        public Task<bool> IsMagnetoEnabledAsync() => Task.FromResult(this.IsMagnetoEnabled());

        public bool IsSentinelEnabled() => this.magHubService?.SentinelClient != null;

        public Task<bool> IsSentinelEnabledAsync() => Task.FromResult(this.IsSentinelEnabled());

        public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
            => Task.FromResult<ISentinelConnectionInfo>(new SentinelConnectionInfo
            {
                ConnectionState = this.magHubService?.SentinelClient?.ConnectionState ?? MagHubClient.MagHubClientConnectionState.NotConnected,
                OpenSentinelSessions = this.pendingBitmapProviders.Count,
                LastConnectionErrorMessage = this.magHubService?.SentinelClient?.LastConnectionErrorMessage
            });

        public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
            => Task.FromResult<IMagnetoConnectionInfo>(new MagnetoConnectionInfo
            {
                ConnectionState = this.magHubService?.MagnetoClient?.ConnectionState ?? MagHubClient.MagHubClientConnectionState.NotConnected,
                OpenMagnetoSessions = this.Collectors.Values.Count(collector => collector.CollectorMode == CollectorMode.Magneto),
                LastConnectionErrorMessage = this.magHubService?.MagnetoClient?.LastConnectionErrorMessage
            });

        public Task<string> EnableMagnetoFromLicense(string magnetoName) => this.DeploymentSerializer(magnetoName);

        public Task UpdateAgentFromConfig(CloudConnectAgentConfig config)
        {
            var machine = new DomainEventArgs { owner = this, config = config, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create() };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            var machine = new PathInfo { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<IEnumerable<ClientSentinelInfo>>.Create() };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<int> GetSentinelCount()
        {
            var machine = new NodeInvoker { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<int>.Create() };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
        {
            var machine = new DeploymentEditor
            {
                owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create(),
                sentinelId = sentinelID, requestGuid = requestGuid, useArp = useArp, useSsdp = useSsdp, useSubnetPing = useSubnetping, useZeroconf = useZeroconf
            };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid)
        {
            var machine = new ProcessDesigner { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create(), sentinelId = sentinelID, requestGuid = requestGuid };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        /// <summary>
        /// A sentinel's side of the hub's requests: a new session is traced here and answered, a
        /// discovery request starts a scan that sends its devices back, and its stop (or the
        /// scan's own end) ends the scan.
        /// </summary>
        internal void OnSentinelMessage(MagHubClient.SentinelClient client, object message)
        {
            switch (message)
            {
                case CreateNewSessionMessage request:
                    client.PostOutboundMessage(CreateSentinelSession(client, request));
                    break;
                case LndRequestMessage request:
                    lock (this.outlineStreams)
                    {
                        // The magneto renews a running request: that scan goes on, its end restarted.
                        if (this.outlineStreams.TryGetValue(request.RequestGuid, out var running))
                            running.AllocateFile();
                        else
                        {
                            var stream = new OutlineStream(request, client, this.methodScopeFactory());
                            stream.PublishGroup += () => EndOutlineStream(request.RequestGuid);
                            this.outlineStreams[request.RequestGuid] = stream;
                        }
                    }
                    client.PostOutboundMessage(new LndRequestAcceptedMessage { RequestGuid = request.RequestGuid });
                    break;
                case LndStopMessage stop:
                    EndOutlineStream(stop.RequestGuid);
                    break;
            }
        }

        private void EndOutlineStream(string requestGuid)
        {
            OutlineStream stream;
            lock (this.outlineStreams)
            {
                if (this.outlineStreams.TryGetValue(requestGuid, out stream))
                    this.outlineStreams.Remove(requestGuid);
            }
            stream?.Dispose();
        }

        private CreateNewSessionResultMessage CreateSentinelSession(MagHubClient.SentinelClient client, CreateNewSessionMessage request)
        {
            var result = new CreateNewSessionResultMessage { SentinelID = request.SentinelID, RequestUniqueID = request.RequestUniqueID, SentinelUniqueID = client.SentinelUniqueID };
            try
            {
                var target = PageProvider.Parse(request.TargetDescription);
                var address = Utils.ConfigTypeSymbolDictionary.PublishGroup(target.IPAddress) ? FormSerializer.NavigateControl(this.DnsResolver, target) : target.IPAddress;
                var collector = this.AddOutline(request.TargetDescription, address, target.Hostname, request.ConfigID, TimeSpan.FromMilliseconds(request.TraceInterval),
                    MagHubClient.IP.GenerateRandomMagnetoSessionId(), 0, CollectorMode.Sentinel, request.MagnetoUniqueID, client.SentinelUniqueID, request.SentinelID, true);
                result.Successful = true;
                result.SessionUniqueID = collector.SessionID;
                result.TargetIPAddress = address.ToString();
                result.TargetHostname = target.Hostname;
            }
            catch (Exception exception)
            {
                result.ErrorMessage = exception.Message;
            }
            return result;
        }

        /// <summary>
        /// The devices a sentinel's scan sends back are raised one by one.
        /// </summary>
        internal void OnMagnetoMessage(object message)
        {
            if (message is LndDataMessage data && data.LndDevices != null)
                foreach (var device in data.LndDevices)
                    this.sentinelLndDeviceDataReceived?.Invoke(new SentinelLndDeviceDataArgs
                    {
                        SentinelID = data.SentinelID, IP = device.IP, Hostname = device.Hostname, MacAddress = device.MacAddress, MacVendorInfo = device.MacVendorInfo,
                        ResponseLatency = device.ResponseLatency, Descriptions = device.Descriptions, DiscoveryProtocols = device.DiscoveryProtocols
                    });
        }

        public Task<ClientSentinelInfo> CreateSentinel(string sentinelName)
        {
            var machine = new MethodResolver { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<ClientSentinelInfo>.Create(), sentinelName = sentinelName };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task DeleteSentinel(string sentinelUniqueID)
        {
            var machine = new StubInfo { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), sentinelKey = sentinelUniqueID };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID)
        {
            var machine = new TextFileOptions { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<SentinelInfoWithSessionCounts>.Create(), sentinelId = hubSentinelID };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail)
        {
            var machine = new DriveResolver { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string>.Create(), recipient = destinationEmail, context = sentinelUniqueID };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<string> GetManageCloudConnectLink()
        {
            var machine = new WindowToken { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string>.Create() };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<string> GetAutoSentinelConfigLink()
        {
            var machine = new MemoryManager { owner = this, state = -1, builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string>.Create() };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        public Task<string> GetSentinelConfigLink(string sentinelUniqueId) => this.magHubService.GetSentinelConfigLink(sentinelUniqueId);

        public Task<string> TestMagnetoConfiguration(string configUrl) => this.magHubService.TestMagnetoConfiguration(configUrl);

        public Task<string> TestSentinelConfiguration() => this.magHubService.TestSentinelConfiguration();

        public async Task<string> SendSentinelAutoConfigLink(string destinationEmail)
            => await this.magHubService.SendSentinelAutoConfigLink(destinationEmail, await this.GetAutoSentinelConfigLink());

        public CloudConnectAgentConfig GetAgentConfigSettings()
        {
            var cloudSettings = SettingStorage.GetServerSettings().CloudServerSettings;
            return new CloudConnectAgentConfig { AgentName = cloudSettings.AgentName, ConfigLinkID = cloudSettings.AgentLinkID };
        }

        public string ClearMaghubClientSettings()
        {
            var result = SettingStorage.ClearMaghubClientSettings();
            this.magHubService.UpdateMagHubClients(false);
            return result;
        }

        #endregion
    }
}
