using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;


namespace CoreLib
{
    public class ToolboxSerializer : Remotable, IPingServer
    {
        #region Events
        /// <summary>
        /// Every event below follows the same pattern. A handler is registered with the server
        /// under a PublishGroup key, and remove must pass the same key as add, or the handler stays
        /// subscribed.
        /// </summary>
        public event TreeNodeTable AggregationProcessStateChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84067)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84067)); }
        }

        public event GroupSettings SessionPersistenceUpdated
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84128)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84128)); }
        }

        public event DirectoryEditor SquadListUpdated
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84179)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84179)); }
        }

        public event StubManager SquadStartedRunning
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84212)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84212)); }
        }

        public event CommandHelper CollectionStatusEvent
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84251)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84251)); }
        }

        public event FileConverter FindXmlFile
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84294)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84294)); }
        }

        public event ProcessSite SettingsChangedEvent
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84329)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84329)); }
        }

        public event NodeToken SummaryListUpdated
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84370)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84370)); }
        }

        public event ConditionManager MagnetoClientChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84407)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84407)); }
        }

        public event DockingPaneType MagnetoConnectionChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84448)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84448)); }
        }

        public event DriveOptions SentinelConnectionChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84497)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84497)); }
        }

        public event AddinStack MagnetoSentinelOnlineStatusChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84548)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84548)); }
        }

        public event OptionsDictionary SentinelOfflineNotification
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84617)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84617)); }
        }

        public event ViewList MagHubProtocolConfigured
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84672)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84672)); }   
        }

        public event PluginSettings MagnetoClientConnectionChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84721)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84721)); }
        }

        public event DirectoryProvider SentinelClientConnectionChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84782)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84782)); }
        }

        public event AspectService SentinelLndDeviceDataReceived
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84845)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84845)); }
        }

        public event ToolboxInfo MagHubMessageNeedsDisplayed
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84904)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84904)); }
        }

        public event TemplateService CloudConnectEnabled
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84959)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84959)); }
        }

        public event TreeNodeType AgentEnablementChanged
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(84998)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(84998)); }
        }

        public event DiskLayout CloudConnectExceptionEvent
        {
            add { SubscribeEvent(value, RemotableProxyCore.PublishGroup(85043)); }
            remove { UnsubscribeEvent(value, RemotableProxyCore.PublishGroup(85043)); }
        }

        #endregion
        #region Initialization

        public string GetCustomDataFolder()
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(85096)));
        }

        /// <summary>
        /// All remote calls on this instance go to this address over this transport.
        /// </summary>
        public ToolboxSerializer(string address, IClientTransport transport) : base(address, transport)
        {
        }

        /// <summary>
        ///     Maps collector IDs to <see cref="TaskCompletionSource{T}" /> objects for
        ///     local <see cref="CollectorProxy" /> instances. Used to prevent duplicate
        ///     instances of the same collector. This dictionary is not thread-safe, so
        ///     lock the dictionary itself before operating on it.
        /// </summary>
        Dictionary<string, TaskCompletionSource<CollectorProxy>> _collectorsDict = new Dictionary<string, TaskCompletionSource<CollectorProxy>>();

        /// <summary>
        /// Returns one shared CollectorProxy per collector ID. A null ID yields null. An ID the
        /// server does not know yields EmptyCollector.Instance to the first caller. Every caller
        /// that asks for the same ID while the first lookup is running gets the same proxy, or the
        /// same exception.
        /// </summary>
        public ICollector GetCollectorByID(string collectorID)
        {
            if (collectorID == null)
            {
                return null;
            }

            TaskCompletionSource<CollectorProxy> tcs;
            bool create = false;

            // The entry is added under the lock before the remote call starts. A concurrent caller
            // for the same ID then finds it and waits on its task, so the server is not asked
            // twice and two proxies are never built for one collector.
            lock (_collectorsDict)
            {
                if (!_collectorsDict.TryGetValue(collectorID, out tcs))
                {
                    create = true;
                    tcs = new TaskCompletionSource<CollectorProxy>();
                    _collectorsDict.Add(collectorID, tcs);
                }
            }

            // Only the caller that added the entry reaches this block. The remote call runs
            // outside the lock, so other IDs are not held up by one network round trip.
            if (create)
            {
                try
                {
                    CollectorProxy proxy = DoRemoteFunction<CollectorProxy>(GetMemberName(RemotableProxyCore.PublishGroup(85135)), collectorID);
                    // Removing the entry lets a later call for this ID ask the server again.
                    // Callers already waiting on this task are woken by SetResult(null) and get
                    // null back, not EmptyCollector.Instance. Because the entry is removed before
                    // SetResult, a value that completes successfully and stays in the dictionary
                    // always holds a non-null proxy.
                    if (proxy == null)
                    { // collectorID represents a non-existant collector
                        lock (_collectorsDict)
                        {
                            _collectorsDict.Remove(collectorID);
                        }
                        tcs.SetResult(null);
                        return EmptyCollector.Instance;
                    }

                    // Both handlers are attached before SetResult, so no waiting caller can get
                    // the proxy before it is wired up.
                    proxy.SubscribeEventFirstCalled(RemotableProxyCore.PublishGroup(81875), new CommandHelper(args => proxy.UncheckMenu(args.NewStatus)));
                    proxy.SubscribeEventFirstCalled(RemotableProxyCore.PublishGroup(73909), new Action(() => proxy.AttachMemory()));
                    tcs.SetResult(proxy);
                }
                catch (Exception ex)
                {
                    // Waiting callers rethrow this exception from GetResult. The entry is
                    // removed here, so a later call for the same ID asks the server again.
                    lock (_collectorsDict)
                    {
                        _collectorsDict.Remove(collectorID);
                    }
                    tcs.SetException(ex);
                    throw;
                }
            }

            // Blocks until the creating caller has finished. For the creator the task has already
            // completed. GetAwaiter().GetResult() rethrows the original exception rather than
            // wrapping it in an AggregateException.
            return tcs.Task.GetAwaiter().GetResult();
        }

        public Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            // Runs the blocking lookup on a thread-pool thread. The locking and de-duplication in
            // GetCollectorByID still apply.
            return Task.Run(()=>GetCollectorByID(collectorID));
        }

        public string GetCollectorIDBySessionID(string sessionID)
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(85168)), sessionID);
        }

        public void UseMagHubConfigUrl(string urlConfig, bool selfConfig)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(85219)), urlConfig, selfConfig);
        }

        public Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
        {
            return DoRemoteFunctionAsync<bool>(GetMemberName(RemotableProxyCore.PublishGroup(85256)), sentinelID, requestGuid, useArp, useSsdp, useSubnetping, useZeroconf);
        }

        public Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid)
        {
            return DoRemoteFunctionAsync<bool>(GetMemberName(RemotableProxyCore.PublishGroup(85293)), sentinelID, requestGuid);
        }

        public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
        {
            return DoRemoteFunctionAsync<ISentinelConnectionInfo>(GetMemberName(RemotableProxyCore.PublishGroup(85328)));
        }

        public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
        {
            return DoRemoteFunctionAsync<IMagnetoConnectionInfo>(GetMemberName(RemotableProxyCore.PublishGroup(85379)));
        }

        public Task UpdateAgentFromConfig(CloudConnectAgentConfig config)
        {
            return DoRemoteFunctionAsync(GetMemberName(RemotableProxyCore.PublishGroup(85428)), config);
        }

        public Task<string> EnableMagnetoFromLicense(string magnetoName)
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(85471)), magnetoName);
        }

        /// <summary>
        /// Retrieves all unloaded Magneto sessions.
        /// NB - Call this with await to get the unloaded sessions, as with many of these functions.
        /// </summary>
        /// <returns>Array of unloaded sessions.</returns>
        public Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
        {
            return DoRemoteFunctionAsync<ISessionSnapshot[]>(GetMemberName(RemotableProxyCore.PublishGroup(85520)));
        }

        /// <summary>
        /// Lets us know if Cloud Connect beta is enabled.
        /// </summary>
        public CloudConnectBetaStatusChangedArgs IsCloudConnectBetaEnabled()
        {
            return DoRemoteFunction<CloudConnectBetaStatusChangedArgs>(GetMemberName(RemotableProxyCore.PublishGroup(85573)));
        }

        /// <summary>
        /// Attempts to ping agents Sentinel.
        /// NB - Call this with await to get the completed result, as with many of these functions.
        /// </summary>
        /// <returns>True if connection successful, false otherwise.</returns>
        public Task<bool> TestCloudConnectConnection()
        {
            return DoRemoteFunctionAsync<bool>(GetMemberName(RemotableProxyCore.PublishGroup(85624)));
        }

        public Task<bool> IsMagnetoEnabledAsync()
        {
            return DoRemoteFunctionAsync<bool>(GetMemberName(RemotableProxyCore.PublishGroup(85677)));
        }
        public bool IsMagnetoEnabled()
        {
            return DoRemoteFunction<bool>(GetMemberName(RemotableProxyCore.PublishGroup(85720)));
        }

        public Task<bool> IsSentinelEnabledAsync()
        {
            return DoRemoteFunctionAsync<bool>(GetMemberName(RemotableProxyCore.PublishGroup(85753)));
        }

        public bool IsSentinelEnabled()
        {
            return DoRemoteFunction<bool>(GetMemberName(RemotableProxyCore.PublishGroup(85798)));
        }

        public Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval, long sentinelID, bool waitForFirstTrace)
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(85833)), targetDescription, configID, traceInterval, sentinelID, waitForFirstTrace);
        }

        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(85882)), targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart);
        }

        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID,
            TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(85911)), targetDescription, targetIP, targetHostname, configID,
                                                 traceInterval, newSessionID, autoStart);
        }

        public string LoadSession(string sessionID)
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(85950)), sessionID);
        }

        public string DeleteSession(string sessionID)
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(85973)), sessionID);
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// The await only unwraps the result. A remote failure surfaces when the returned task is
        /// awaited.
        /// </summary>
        public async Task<string> DeleteSessionAsync(string sessionID)
        {
            var x = await DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(150015)), sessionID);
            return x;
        }

        public bool ContainsCollectorKey(string collectorID)
        {
            return DoRemoteFunction<bool>(GetMemberName(), collectorID);
        }

        public void CloseAdHocsSessions()
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(86000)));
        }

        public bool IsPersistenceInitialized()
        {
            return DoRemoteFunction<bool>(GetMemberName(RemotableProxyCore.PublishGroup(86039)));
        }

        /// <summary>
        /// Adds nothing to base.Dispose. Any cleanup of the transport and event subscriptions
        /// happens there.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Returns the number of samples for the specified session.  This will:
        /// Return 0 for sessions that do not exist or that have been deleted.
        /// Return -1 for a session that is newly finished and still processing into the database.
        /// Return the correct sample count for all other sessions, including running (not-finished) ones.
        /// </summary>
        public long GetSampleCountForSession(string sessionID)
        {
            // Callers must treat 0 and -1 as special values, as the summary above describes, not
            // as counts.
            return DoRemoteFunction<long>(GetMemberName(RemotableProxyCore.PublishGroup(86088)), sessionID);
        }

        public ISessionSnapshot[] GetAllStoredSessions()
        {
            return DoRemoteFunction<ISessionSnapshot[]>(GetMemberName(RemotableProxyCore.PublishGroup(86137)));
        }

        public Task<ISessionSnapshot[]> GetAllStoredSessionsAsync()
        {
            return DoRemoteFunctionAsync<ISessionSnapshot[]>(GetMemberName(RemotableProxyCore.PublishGroup(86178)));
        }

        public ISessionSnapshot[] UncheckPane()
        {
            return DoRemoteFunction<ISessionSnapshot[]>(GetMemberName(RemotableProxyCore.PublishGroup(86229)));
        }


        public bool HasStoredSessions()
        {
            return DoRemoteFunction<bool>(GetMemberName(RemotableProxyCore.PublishGroup(86278)));
        }

        public bool HasAnyCollectors()
        {
            return DoRemoteFunction<bool>(GetMemberName(RemotableProxyCore.PublishGroup(86313)));
        }

        public void ThrowTextException()
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(86346)));
        }

        public int CollectorCount()
        {
            return DoRemoteFunction<int>(GetMemberName(RemotableProxyCore.PublishGroup(86383)));
        }

        public int RunningCollectorCount()
        {
            return DoRemoteFunction<int>(GetMemberName(RemotableProxyCore.PublishGroup(86412)));
        }

        /// <summary>
        /// Returns a list of all unclosed collectors on the Toolbox server.
        /// Used by trace service to quickly query the status of all collectors
        /// in comparison to DB settings.
        /// NOTE: This does NOT return a list of unclosed collector sessions!
        /// </summary>
        public string[] GetRunningCollectorsIDs()
        {
            return DoRemoteFunction<string[]>(GetMemberName(RemotableProxyCore.PublishGroup(86455)));
        }

        public Task<string> GetSentinelConfigLink(string sentinelUniqueId)
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(86502)), sentinelUniqueId);
        }

        public Task<string> GetAutoSentinelConfigLink()
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(86545)));
        }

        public CloudConnectAgentConfig GetAgentConfigSettings()
        {
            return DoRemoteFunction<CloudConnectAgentConfig>(GetMemberName(RemotableProxyCore.PublishGroup(86596)));
        }

        public Task<string> GetManageCloudConnectLink()
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(86641)));
        }

        public Task EnableCloudConnectBeta(string betaUrl)
        {
            return DoRemoteFunctionAsync(GetMemberName(RemotableProxyCore.PublishGroup(86692)), betaUrl);
        }

        public string ClearMaghubClientSettings()
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(86737)));
        }

        public Task<string> SendSentinelAutoConfigLink(string destinationEmail)
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(86788)), destinationEmail);
        }

        /// <summary>
        /// The returned proxy is given this instance's transport so that its own calls use the same
        /// connection.
        /// </summary>
        public IProgressInfo CreateProgressInfo()
        {
            ProgressInfoProxy proxy = DoRemoteFunction<ProgressInfoProxy>(GetMemberName(RemotableProxyCore.PublishGroup(86841)));
            proxy.SetTransport(Transport);
            return proxy;
        }

        public string LoadPPSample(string filePath, string loaderID)
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(86878)), filePath, loaderID);
        }

        /// <summary>
        /// Load a PP file in new PP2 format.
        /// Retained for backward compatibility.
        /// </summary>
        public string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newSessionID, string targetDescription, bool bWorkspace = false)
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(86903)), fileBytes, loaderID, numOfSamples, importToDB, newSessionID, targetDescription, bWorkspace);
        }

        public Task<byte[]> QuoteBookmark(string collectorID, int startTime, ILicense license)
        {
            return DoRemoteFunctionAsync<byte[]>(GetMemberName(RemotableProxyCore.PublishGroup(86918)), collectorID, startTime, license);
        }

        /// <summary>
        /// Get data for current session, in PP2 format, to save to a file.
        /// </summary>
        public Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount, ILicense license)
        {
            return DoRemoteFunctionAsync<byte[]>(GetMemberName(RemotableProxyCore.PublishGroup(86918)), collectorID, startTime, endTime, maxSampleCount, license);
        }

        public void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", ServerProvider focusRange = null)
        {
            throw new InvalidOperationException();
        }

        public void UnregisterPlugin(int pluginID)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(86933)), pluginID);
        }

        public IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            return DoRemoteFunction<IMetaStuff>(GetMemberName(RemotableProxyCore.PublishGroup(86958)), metaUIType);
        }

        public void SaveMetaSettings(MetaSettings settings)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(86991)), settings);
        }

        public IBaseConfiguration[] GetConfigurations()
        {
            return DoRemoteFunction<IBaseConfiguration[]>(GetMemberName(RemotableProxyCore.PublishGroup(87024)));
        }


        #region Sentinel

        /// <summary>Gets a list of all Sentinels known to Toolbox (registered anywhere)</summary>
        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            return DoRemoteFunctionAsync<IEnumerable<ClientSentinelInfo>>(GetMemberName(RemotableProxyCore.PublishGroup(87059)));
        }


        /// <summary>
        /// Gets the count of Sentinels known to Toolbox (registered anywhere)
        /// </summary>
        public Task<int> GetSentinelCount()
        {
            return DoRemoteFunctionAsync<int>(GetMemberName(RemotableProxyCore.PublishGroup(87084)));
        }

        public Task<ClientSentinelInfo> CreateSentinel(string sentinelName)
        {
            return DoRemoteFunctionAsync<ClientSentinelInfo>(GetMemberName(RemotableProxyCore.PublishGroup(87117)), sentinelName);
        }

        public async Task DeleteSentinel(string sentinelUniqueID)
        {
            // Completes when the server call finishes. Failures are rethrown to whoever awaits the
            // task.
            await DoRemoteFunctionAsync(GetMemberName(RemotableProxyCore.PublishGroup(150052)), sentinelUniqueID);
        }

        /// <summary>
        /// Gets SentinelInfo associated with the given ID, as well as the number of sessions this Sentinel has touched.
        /// </summary>
        /// <param name="hubSentinelID">The hub sentinel ID to request.</param>
        public async Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID)
        {
            return await DoRemoteFunctionAsync<SentinelInfoWithSessionCounts>(GetMemberName(RemotableProxyCore.PublishGroup(150081)), hubSentinelID);
        }

        public async Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail)
        {
            return await DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(150112)), sentinelUniqueID, destinationEmail);
        }
        #endregion

        /// <summary>
        /// Tests if a MagHub microservice configuration is viable.
        /// </summary>
        /// <param name="configUrl">The configuration URL.</param>
        public Task<string> TestMagnetoConfiguration(string configUrl)
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(87146)), configUrl);
        }

        public Task<string> TestSentinelConfiguration()
        {
            return DoRemoteFunctionAsync<string>(GetMemberName(RemotableProxyCore.PublishGroup(87195)));
        }

        public ISummary GetAllTargetsSummary()
        {
            return DoRemoteFunction<ISummary>(GetMemberName(RemotableProxyCore.PublishGroup(87246)));
        }

        public ISummary CreateNewSummary(string name)
        {
            return DoRemoteFunction<ISummary>(GetMemberName(RemotableProxyCore.PublishGroup(87287)), name);
        }

        public ISummary CreateNewSummaryAutoNamed()
        {
            return DoRemoteFunction<ISummary>(GetMemberName(RemotableProxyCore.PublishGroup(87320)));
        }

        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            return DoRemoteFunction<List<ISummaryDetails>>(GetMemberName(RemotableProxyCore.PublishGroup(87371)));
        }

        public void DeleteAllSummaries()
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(87412)));
        }

        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            return DoRemoteFunction<IMetaStuff>(GetMemberName(RemotableProxyCore.PublishGroup(87449)), genName);
        }

        public MetaSettings GetNewServerConfig()
        {
            return DoRemoteFunction<MetaSettings>(GetMemberName(RemotableProxyCore.PublishGroup(87484)));
        }

        public Task<IHostStatDef[]> GetAllHostStatDefs()
        {
            return DoRemoteFunctionAsync<IHostStatDef[]>(GetMemberName(RemotableProxyCore.PublishGroup(87521)));
        }
        /// <summary>
        /// Retrieves all of the squads that have been run prior (to this session).
        /// </summary>
        public ISquad[] GetAllStoredSquads()
        {
            return DoRemoteFunction<ISquad[]>(GetMemberName(RemotableProxyCore.PublishGroup(87558)));
        }

        public Task<ISquad[]> GetAllStoredSquadsAsync()
        {
            return DoRemoteFunctionAsync<ISquad[]>(GetMemberName(RemotableProxyCore.PublishGroup(87595)));
        }

        public ISquad GetRunningSquad()
        {
            return DoRemoteFunction<ISquad>(GetMemberName(RemotableProxyCore.PublishGroup(87642)));
        }

        public Task<ISquad> GetRunningSquadAsync()
        {
            return DoRemoteFunctionAsync<ISquad>(GetMemberName(RemotableProxyCore.PublishGroup(87673)));
        }

        /// <summary> starts a new squad. Any running squad will be rolled inactive.
        /// New squad is activated as a side effect.
        /// Saving sessions, traces groups, and the current squad in the state database.
        /// </summary>
        public ISquad StartNewSquad(string description)
        {
            return DoRemoteFunction<ISquad>(GetMemberName(RemotableProxyCore.PublishGroup(87714)), description);
        }

        public void RenameSquad(string description)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(87741)), description);
        }

        /// <summary>
        /// This does not attempt to close any currently collecting collectors.
        /// Saving sessions, traces groups, and the current squad in the state database.
        /// </summary>
        public OpenSquadResult OpenSquad(string squadGuid)
        {
            return DoRemoteFunction<OpenSquadResult>(GetMemberName(RemotableProxyCore.PublishGroup(87764)), squadGuid);
        }

        /// <summary>
        /// Deletes a squad -- can be any squad.  Actually, does not delete, just removes from Toolbox state DB.
        /// </summary>
        public void DeleteSquad(string squadGuid)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(87783)), squadGuid);
        }

        public void RenameOtherSquad(string squadGuid, string description)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(87806)), squadGuid, description);
        }

        public void DeleteSummary(string summaryUniqueID)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(87839)), summaryUniqueID);
        }

        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            return DoRemoteFunction<ISummary>(GetMemberName(RemotableProxyCore.PublishGroup(87866)), summaryUniqueID);
        }

        /// <summary>
        /// When blocking is false, the server may still be working after this returns. What that
        /// means depends on the server.
        /// </summary>
        public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(87909)), deleteThreshold, blocking);
        }

        /// <summary>
        /// Gets all session-related data for all collectors that are running or are
        /// in the state DB and were running before the shutdown.
        /// </summary>
        public ICollectorSessionData[] GetCollectorSessionData()
        {
            return DoRemoteFunction<ICollectorSessionData[]>(GetMemberName(RemotableProxyCore.PublishGroup(87958)));
        }

        /// <summary>
        /// Close the collector with the specified ID, closing and closing both the
        /// collector and DB as quickly as possible.
        /// </summary>
        public void CloseCollector(string collectorID)
        {
            CollectorProxy theCollectorProxy;
            lock (_collectorsDict)
            {
                // Only lookups that ran to completion are searched, so Task.Result here never
                // blocks or throws. Pending or faulted entries are skipped. The lock guards the
                // dictionary only while it is being read.
                theCollectorProxy = _collectorsDict.Values.Where(v => v.Task.Status == TaskStatus.RanToCompletion && v.Task.Result.CollectorID == collectorID).FirstOrDefault()?.Task.Result;
            }

            // No local proxy counts as Closed, so the local close is skipped. The server call
            // below still runs.
            CollectorStatus theStatus = theCollectorProxy?.GetStatus() ?? CollectorStatus.Closed;
            // A proxy that is already closed or closing is not closed again.
            if (theCollectorProxy != null && theStatus != CollectorStatus.Closed && theStatus != CollectorStatus.Closing)
            {
                CollectorStatus status = theCollectorProxy.Close(false);
            }

            // This call is made whether or not a local proxy was found or closed.
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(88005)), collectorID);
        }

        public void CloseDownSquad()
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(88034)));
        }

        public void CloseCollectors()
        {
            ICollector[] theCollectors;
            lock (_collectorsDict)
            {
                // Copies the completed proxies under the lock, then closes them outside it. Close
                // calls go over the network and must not hold up GetCollectorByID for that long.
                theCollectors = _collectorsDict.Values.Where(v => v.Task.Status == TaskStatus.RanToCompletion).Select(v => v.Task.Result).ToArray();
            }

            foreach (var collector in theCollectors)
            {
                // Null entries count as Closed and are skipped.
                var theStatus = collector?.GetStatus() ?? CollectorStatus.Closed;
                if (theStatus != CollectorStatus.Closed && theStatus != CollectorStatus.Closing)
                {
                    CollectorStatus status = collector.Close(true);
                }
            }

            // Runs after every local close has been attempted. An exception from any Close stops
            // the loop before this call.
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(88063)));
        }

        /// <summary>
        /// Get status of curretn report
        /// </summary>
        public IProgressInfo GetAggregationProcessInfo()
        {
            return DoRemoteFunction<IProgressInfo>(GetMemberName(RemotableProxyCore.PublishGroup(88094)));
        }

        public void PauseAllRunningCollectors()
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(88145)));
        }

        public IBaseConfiguration GetConfiguration(string configID)
        {
            return DoRemoteFunction<IBaseConfiguration>(GetMemberName(RemotableProxyCore.PublishGroup(88196)), configID);
        }

        /// <summary>
        /// Returns the configuration ID that should be used to create a tracegroup by default
        /// </summary>
        /// <returns>Configu ID of Fast mode if available, otherwise any mode</returns>
        public string GetDefaultConfigID()
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(88229)));
        }

        /// <summary>
        /// Returns the trace interval that should be used by default
        /// </summary>
        /// <returns>interval</returns>
        public TimeSpan GetDefaultTraceInterval()
        {
            return DoRemoteFunction<TimeSpan>(GetMemberName(RemotableProxyCore.PublishGroup(88266)));
        }

        /// <summary>
        /// Adds a host to a given summary database.
        /// </summary>
        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(88313)), summaryUniqueID, collectorID, hostID);
        }

        public string GetServerVersion()
        {
            return DoRemoteFunction<string>(GetMemberName(RemotableProxyCore.PublishGroup(88346)));
        }

        /// <summary>
        /// Returns an array of two strings, intended for display to the user:
        /// the first reports whether anything was wrong with the integration, the second reports fixing any integration problems (a null value if there were no problems).
        /// </summary>
        public string[] GetDatabaseIntegrity()
        {
            // The second element may be null, so check it before display.
            return DoRemoteFunction<string[]>(GetMemberName(RemotableProxyCore.PublishGroup(88379)));
        }


        public ExceptionBundle CreateSupportTicketExceptionBundle()
        {
            return DoRemoteFunction<ExceptionBundle>(GetMemberName(RemotableProxyCore.PublishGroup(88420)));
        }

        public bool FindAssistant(string name)
        {
            return DoRemoteFunction<bool>(GetMemberName(RemotableProxyCore.PublishGroup(88489)), name);
        }

        /// <summary>
        /// Tells Toolbox to temporarily halt all normal DB functions, instead using said functions to perform a backup migration.
        /// </summary>
        /// <param name="bEnabled">True to start backup - called at the beginning of migration.  False to end - can be called at the end of migration or the beginning of a failed migration.</param>
        public void StartFlexMigration(bool bEnabled)
        {
            // Every call with true must be followed by a call with false, including when the
            // migration fails, to return the server to normal database work.
            DoRemoteFunction(GetMemberName(RemotableProxyCore.PublishGroup(88522)), bEnabled);
        }

        /// <summary>
        /// Returns the bytes of the master data file - the database that contains all of our other databases.
        /// </summary>
        /// <returns>byte[] - file contents</returns>
        public byte[] GetMasterDataFileCopy()
        {
            return DoRemoteFunction<byte[]>(GetMemberName(RemotableProxyCore.PublishGroup(88559)));
        }

        /// <summary>
        /// Gets the file size of the Legacy Sessions database file (sessions.db).
        /// </summary>
        public long? GetLegacySessionFileSize()
        {
            // Null is a possible result here, so callers must check it before using the size.
            return DoRemoteFunction<long?>(GetMemberName(RemotableProxyCore.PublishGroup(88602)));
        }

        #endregion
    }

}
