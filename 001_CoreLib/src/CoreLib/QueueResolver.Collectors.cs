/*
 * Creates, reopens, imports and tracks trace collectors (BitmapProvider) for the resolver, and
 * handles MagHub and Cloud Connect settings, progress objects and support bundles. New traces go
 * through CreateNewTrace or CreateNewTraceOnSentinel to AddOutline, which calls CloseServer to
 * build the collector, then links it to persisted session data and writes its squad row with
 * NavigateDisk. Sentinel collectors live in pendingBitmapProviders and all other modes live in
 * Collectors, keyed by CollectorID. LoadSession and LoadPPSample rebuild collectors from storage
 * or from a file. Status, configuration and interval events raised by each collector come back
 * into ListVector, IncreasePane and AttachReference, which keep the squad table in step.
 */
using MagHubClient;
using MagHubShared;
using Seldevel.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Remoting;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.ImportExport;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace CoreLib
{
    public partial class QueueResolver : RemotableService, IPingServer, IDisposable
    {
        /// <summary>
        /// Raises clearIcon with the trace-started arguments. CloseServer subscribes this method to
        /// every collector's ResolveBitmap event, so all collectors share one outward event.
        /// </summary>
        protected virtual void QuoteDrive(INextTraceStartedEventArgs e)
        {
            if (this.clearIcon != null)
                this.clearIcon(e);
        }

        /// <summary>
        /// Forwards a collector's TraceCompleteEvent to resolveBitmap subscribers. Nothing is
        /// raised when no one has subscribed.
        /// </summary>
        protected virtual void NavigateControl(ITraceEventArgs e)
        {
            if (this.resolveBitmap != null)
                this.resolveBitmap(e);
        }

        /// <summary>
        /// Local and Magneto collectors, keyed by CollectorID. Sentinel collectors are kept in
        /// pendingBitmapProviders instead, so counts and lookups on this property leave them out.
        /// </summary>
        protected ConcurrentDictionary<string, BitmapProvider> Collectors
        {
            get { return this.bitmapProviders; }
            private set { this.bitmapProviders = value; }
        }

        public HostStatDefCollection StatDefs
        {
            get { return this.formCollection; }
        }

        /// <summary>
        /// Built again on each read from the product's app data folder plus a fixed "Magneto"
        /// subfolder.
        /// </summary>
        public string EnableVector
        {
            get { return Path.Combine(FileInvoker.ProductInfo.AppDataFolder, "Magneto"); }
        }

        public SettingStorage GenerateServer
        {
            get { return this.localSettingStorage; }
        }

        /// <summary>
        /// Only stores the factory. Nothing here calls it.
        /// </summary>
        public void DisposeProcess(Func<MethodScope> methodScope)
        {
            this.methodScopeFactory = methodScope;
        }

        /// <summary>
        /// Exposes the Sentinel collectors, which CloseServer keeps apart from Collectors.
        /// </summary>
        public ICollection<BitmapProvider> DeleteBitmap()
        {
            return this.pendingBitmapProviders.Values;
        }

        public void UseMagHubConfigUrl(string url, bool selfConfig)
        {
            MagHubConfigUrl config;

            if (MagHubConfigUrl.TryParse(url, out config))
            {
                SettingStorage.UseMagHubConfigUrl(url);
                this.magHubService.UpdateMagHubClients(true);
                if (this.magHubProtocolConfigured != null)
                    this.magHubProtocolConfigured(new MaghubProtocolConfiguredArgs
                        {
                            SelfConfiguredMagneto = selfConfig
                        });
                return;
            }

            // if user begins typing a URL to the cloud connect beta,
            // the first url leg will make the above MagHubConfigUrl.TryParse fail
            if (url.Equals("https://"))
            {
                // Throws before any beta task is started, so the running Magneto setup is left as
                // it was.
                if (this.IsMagnetoEnabled())
                    throw new CloudConnectConfigException("Toggling on Cloud Connect while MagHub is enabled is not supported.");
                // The beta switch is not awaited here. Its task is passed with this.RebuildSymbol
                // to XmlFileOptionsSymbolDictionary.QuoteDrive, and UseMagHubConfigUrl returns at
                // once.
                XmlFileOptionsSymbolDictionary.QuoteDrive(this.EnableCloudConnectBeta(url), this.RebuildSymbol);
            }
        }

        /// <summary>
        /// The order matters: stop Magneto, wait 10 s for the socket to finish closing, store the
        /// beta URL, then start again. StartMagneto is not awaited, so this task can finish before
        /// the restart has.
        /// </summary>
        public async Task EnableCloudConnectBeta(string betaUrl)
        {
            await this.magHubService.StopMagneto();
            await Task.Delay(10000); // wait for the closing frames from closing the existing web socket to get sent

            this.magHubService.ResetCloudConnectBeta(betaUrl);
            this.magHubService.StartMagneto();
        }

        /// <summary>
        /// Reads the server settings fresh on each call, so the result follows the latest stored
        /// value.
        /// </summary>
        public CloudConnectBetaStatusChangedArgs IsCloudConnectBetaEnabled()
        {
            CloudServerSettings cloudSettings = SettingStorage.GetServerSettings().CloudServerSettings;
            return new CloudConnectBetaStatusChangedArgs { Enabled = cloudSettings.IsCloudConnectBetaEnabled() };
        }

        /// <summary>
        /// The result comes from TestWebSockets against a public echo endpoint, so it checks
        /// outbound WebSocket access rather than any MagHub or cloud server.
        /// </summary>
        public Task<bool> TestCloudConnectConnection()
        {
            // Connect to an echo server that would simply echo back everything sent
            return ClientBase.TestWebSockets("wss://echo.websocket.org/");
        }

        /// <summary>
        /// Reports the BetaExpired flag from SettingStorage.
        /// </summary>
        public bool ListDevice()
        {
            return SettingStorage.BetaExpired;
        }

        public ExceptionBundle CreateSupportTicketExceptionBundle()
        {
            EmptySupportException exception = new EmptySupportException();
            try
            {
                throw exception;
            }
            catch
            {
            }

            // The bundle wraps a new EmptySupportException. SetExceptionBundleSystemStates, when
            // subscribed, can add system state before the bundle is returned.
            ExceptionBundle bundle = new ExceptionBundle(new EmptySupportException());

            if (this.SetExceptionBundleSystemStates != null)
                this.SetExceptionBundleSystemStates(bundle);

            return bundle;
        }

        /// <summary>
        /// Returns the bytes that MasterStorage.NavigateControl produces for the master data.
        /// </summary>
        public byte[] GetMasterDataFileCopy()
        {
            return this.storeSet.MasterStorage.NavigateControl();
        }

        /// <summary>
        /// Reports a newly persisted session through RegisterComponent.
        /// </summary>
        private void SelectMenuItem(string sessionID)
        {
            this.RegisterComponent(sessionID, SessionPersistenceUpdateType.NewSessionPersisted);
        }

        /// <summary>
        /// Reports a deleted session through RegisterComponent.
        /// </summary>
        private void ProcessView(string sessionID)
        {
            this.RegisterComponent(sessionID, SessionPersistenceUpdateType.SessionDeleted);
        }

        /// <summary>
        /// Closes the open collector for each session ID with Close(false). IDs with no open
        /// collector are skipped without error.
        /// </summary>
        private void FindAction(List<string> sessionIDs)
        {
            foreach (var sessionID in sessionIDs)
            {
                BitmapProvider bitmapProvider = this.ViewLine(sessionID);
                if (bitmapProvider == null)
                    continue;
                bitmapProvider.Close(false);
            }
        }

        private void RegisterComponent(string sessionID, SessionPersistenceUpdateType updateType)
        {
            // The delegate is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot lead to a call on null.
            var handler = this.sessionPersistenceUpdated;
            if (handler == null)
                return;
            handler(new SessionPersistenceUpdateArgs
                {
                    UpdateType = updateType,
                    SessionID = sessionID
                });
        }

        public string GetCustomDataFolder()
        {
            return SettingStorage.GetServerSettings().DatabaseFolder;
        }

        /// <summary>
        /// An empty configID is passed to storage as null. When no configuration is found, the
        /// result is null.
        /// </summary>
        public IBaseConfiguration GetConfiguration(string configID)
        {
            if (configID == string.Empty)
                configID = null;
            ServerConfiguration model = SettingStorage.GetServerConfiguration(configID);
            if (model != null)
                return model;

            return null;
        }
        public string GetDefaultConfigID()
        {
            return DefaultConfigurationID;
        }

        public TimeSpan GetDefaultTraceInterval()
        {
            return DefaultTraceInterval;
        }

        /// <summary>
        /// The parameter order matters to callers. AddOutline passes its long sentinelID into
        /// hubSessionID, and ClearGroup passes the stored HubSessionID there.
        /// </summary>
        private BitmapProvider CloseServer(CollectorMode collectorMode, string sessionID = null,
            long hubSessionID = 0, string magnetoID = null, string sentinelID = null, long hubSentinelID = 0)
        {
            var bitmapProvider = new BitmapProvider(this, this.directoryManager, Transport, collectorMode, sessionID, hubSessionID);

            // Defaults that AddOutline may then replace with caller values.
            bitmapProvider.TraceInterval = DefaultTraceInterval;
            bitmapProvider.SetConfiguration(DefaultConfigurationID);
            
            // Every collector raises its status, hop, completion, configuration, interval and
            // final-hop events into handlers on this resolver, which holds the event routing for
            // all collectors.
            bitmapProvider.ClearMenuItem += this.ListVector;
            bitmapProvider.TraceHopEvent += this.PublishGroup;
            bitmapProvider.ResolveBitmap += this.QuoteDrive;
            bitmapProvider.TraceCompleteEvent += this.NavigateControl;
            bitmapProvider.ClearIcon += this.FreeSelection;
            bitmapProvider.DeleteVector += this.GenerateEditor;
            bitmapProvider.ConfigurationChanged += this.IncreasePane;
            bitmapProvider.TraceIntervalChanged += this.AttachReference;
            bitmapProvider.FinalHopOnlyChanged += this.SplitPage;

            // TryAdd returns false on a duplicate CollectorID. The new collector is still wired
            // and returned, but it is not stored in either table.
            if(collectorMode == CollectorMode.Sentinel)
                this.pendingBitmapProviders.TryAdd(bitmapProvider.CollectorID, bitmapProvider);
            else
            this.Collectors.TryAdd(bitmapProvider.CollectorID, bitmapProvider);
            
            // Magneto collectors pass -1 and Local and Sentinel collectors pass 0.
            bitmapProvider.Entities.Routes.AllocateFile(collectorMode == CollectorMode.Magneto ? -1 : 0); // after Collectors.TryAdd

            // formatImage subscribers see the collector after it is registered but before the
            // Magneto or Sentinel IDs are assigned below.
            this.formatImage?.Invoke(bitmapProvider);

            // When these ID checks throw, the collector has already been stored and announced
            // through formatImage.
            if (collectorMode == CollectorMode.Magneto)
            {
                if (string.IsNullOrEmpty(sentinelID))
                    throw new Exception("Can't create collector for Magneto with null or empty sentinelID");
                if (string.IsNullOrEmpty(magnetoID))
                    throw new Exception("Can't create collector for Magneto with null or empty magnetoID");
                bitmapProvider.SentinelID = sentinelID;
                bitmapProvider.HubSentinelID = hubSentinelID;
                bitmapProvider.MagnetoID = magnetoID;
                this.magHubService.SetupCollectorAsMagneto(bitmapProvider);
            }
            else if (collectorMode == CollectorMode.Sentinel)
            {
                // Sentinel mode needs only the sentinel IDs. MagnetoID stays unset.
                if (string.IsNullOrEmpty(sentinelID))
                    throw new Exception("Can't create collector for Sentinel with null or empty sentinelID");
                bitmapProvider.SentinelID = sentinelID;
                bitmapProvider.HubSentinelID = hubSentinelID;
                this.magHubService.SetupCollectorAsSentinel(bitmapProvider);
            }
            
            return bitmapProvider;
        }

        /// <summary>
        /// A configuration change rewrites the collector's squad row. Events for IDs that
        /// EnableReference cannot find are ignored.
        /// </summary>
        private void IncreasePane(IConfigurationChangedArgs e)
        {
            BitmapProvider bitmapProvider = this.EnableReference(e.CollectorID);
            if (bitmapProvider != null)
                this.NavigateDisk(bitmapProvider);
        }
        
        /// <summary>
        /// Same as IncreasePane, for trace interval changes. The new interval reaches storage
        /// through NavigateDisk.
        /// </summary>
        private void AttachReference(ITraceIntervalChangedArgs e)
        {
            BitmapProvider bitmapProvider = this.EnableReference(e.CollectorID);
            if (bitmapProvider != null)
                this.NavigateDisk(bitmapProvider);
        }

        /// <summary>
        /// A final-hop change is not written to the squad table. It passes the inverse of
        /// IsTracingFullRoute to the collector's AllocateFile object.
        /// </summary>
        private void SplitPage(IFinalHopOnlyChangedArgs e)
        {
            BitmapProvider bitmapProvider = this.EnableReference(e.CollectorID);
            if (bitmapProvider != null)
                bitmapProvider.AllocateFile.UncheckPane(!bitmapProvider.IsTracingFullRoute);
        }

        /// <summary>
        /// Counts Local and Magneto collectors only, as the Sentinel ones live in
        /// pendingBitmapProviders.
        /// </summary>
        public bool HasAnyCollectors()
        {
            if (this.Collectors == null)
                return false;

            return this.Collectors.Count > 0;
        }

        /// <summary>
        /// The exception is thrown for real, so it carries a stack trace, and then it goes to
        /// deleteVector instead of leaving the method.
        /// </summary>
        public void ThrowTextException()
        {
            try
            {
                throw new Exception("Project3_Exception");
            }
            catch (Exception e)
            {
                this.deleteVector(e);
            }
        }

        public int CollectorCount()
        {
            if (this.Collectors == null)
                return 0;

            return this.Collectors.Count;
        }

        /// <summary>
        /// Only the Running status counts. Paused, AdminPaused and all other statuses are left out.
        /// </summary>
        public int RunningCollectorCount()
        {
            if (this.Collectors == null)
                return 0;

            return this.Collectors.Count(kvp => kvp.Value.Status == CollectorStatus.Running);
        }

        /// <summary>
        /// Writes the collector's state to the squad table. Non-Sentinel collectors are skipped
        /// when primarySquad is null, Sentinel ones when secondarySquad is. RunningState is 1 when
        /// running, 2 when admin-paused and 0 otherwise.
        /// </summary>
        private void NavigateDisk(BitmapProvider collector)
        {
            if (collector.CollectorMode != CollectorMode.Sentinel && this.primarySquad == null)
                return;
            if (collector.CollectorMode == CollectorMode.Sentinel && this.secondarySquad == null)
                return;

            // The squad is chosen by the same mode split as the checks above, so the chosen squad
            // is not null here.
            int squadID = collector.CollectorMode == CollectorMode.Sentinel ? this.secondarySquad.DbID : this.primarySquad.DbID;

            SquadSession session = new SquadSession
                {
                    ConfigID = collector.ConfigurationID ?? Guid.Empty.ToString(),
                    TraceInterval = (int) collector.GetTraceInterval().TotalMilliseconds,
                    SquadDbID = squadID,
                    SessionID = collector.SessionID,
                    RunningState = collector.Status == CollectorStatus.Running ? 1 : 0
                };

            if (collector.Status == CollectorStatus.AdminPaused)
                session.RunningState = 2;

            // The finished row goes to SquadStorage.DisableDatabase. Callers run this after
            // creation, reopening, import, status changes and configuration changes.
            this.storeSet.MasterStorage.SquadStorage.DisableDatabase(session);
        }

        public ICollector GetCollectorByID(string collectorID)
        {
            // A null ID returns null without a lookup.
            return collectorID == null ? null : this.EnableReference(collectorID);
        }

        public Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            // The lookup runs on the caller's thread, and an exception from it is thrown directly
            // rather than stored in the returned task.
            return Task.FromResult(this.GetCollectorByID(collectorID));
        }

        public string GetCollectorIDBySessionID(string sessionID)
        {
            // Looks up the open collector by session ID through FindPartition. Null means none is
            // open.
            BitmapProvider bitmapProvider = this.FindPartition(sessionID);

            if (bitmapProvider == null)
                return null;

            return bitmapProvider.CollectorID;
        }

        public BitmapProvider ViewLine(string sessionID)
        {
            // Same lookup as GetCollectorIDBySessionID, but returns the collector itself.
            BitmapProvider bitmapProvider = this.FindPartition(sessionID);

            return bitmapProvider;
        }

        public async Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval, long sentinelID, bool waitForFirstTrace)
        {
            // A program with a magneto client asks the sentinel itself, through the hub's messages.
            if (this.magHubService?.MagnetoClient != null)
                return await this.PackageResolver(sentinelID, traceInterval, configID, targetDescription, waitForFirstTrace);

            // The SentinelClient path asks the sentinel to resolve the target. The resulting
            // Magneto collector is then built here.
            Pair pair = null;

            try
            {
                pair = await (this.magHubService.SentinelClient as MagnetoSentinelClient).CreateNewTrace(targetDescription, traceInterval, configID);
            }
            catch (TrialAccountException trialEx)
            {
                throw new MagnetoNewTraceException {Code = 100}; // signal for the ui demo overlay
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with its full text in Message, so callers see one
                // exception type.
                throw new MagnetoNewTraceException {Message = ex.ToString()};
            }

            if (pair == null)
                throw new MagnetoNewTraceException {Message = "Received null Pair"};
            // The sentinel's pair holds the target IP text at index 0 and the host name at index
            // 1.
            string targetIPString = pair[0];
            string targetHostname = pair[1];
            // The session ID is made locally at random, and waitForFirstTrace is passed on as
            // AddOutline's autoStart.
            string sessionId = IP.GenerateRandomMagnetoSessionId();
            BitmapProvider bitmapProvider = this.AddOutline(targetDescription, IP.Parse(targetIPString), targetHostname,
                configID, traceInterval, sessionId, sentinelID, CollectorMode.Magneto, null, null, 0, waitForFirstTrace);
            return bitmapProvider.CollectorID;
        }

        /// <summary>
        /// Creates a Local collector with no sentinel. Its CollectorID is the handle that callers
        /// use from then on.
        /// </summary>
        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname,
            string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            var session = this.AddOutline(targetDescription, targetIP, targetHostname,
                configID, traceInterval, newSessionID, 0, CollectorMode.Local, null, null, 0, autoStart);

            return session.CollectorID;
        }

        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname,
            string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            // Runs synchronously, like GetCollectorByIDAsync.
            return Task.FromResult(this.CreateNewTrace(targetDescription, targetIP, targetHostname,
                configID, traceInterval, newSessionID, autoStart));
        }

        private BitmapProvider AddOutline(string target, IPAddress targetIP, string targetHostname, string configID,
            TimeSpan traceInterval, string newSessionID, long sentinelID, CollectorMode collectorMode,
            string magnetoID, string sentinelIdString, long hubSentinelID, bool autoStart)
        {
            if (!string.IsNullOrEmpty(newSessionID))
            {
                // For Local mode with persistence on, any stored session with the same ID is
                // deleted first, so a reused ID starts empty.
                if (this.IsPersistenceInitialized() && collectorMode == CollectorMode.Local)
                {
                    this.DeleteSession(newSessionID);
                }
            }
            
            BitmapProvider item = this.CloseServer(collectorMode, newSessionID, sentinelID, magnetoID, sentinelIdString, hubSentinelID);

            // A null configID keeps DefaultConfigurationID. Any other value, even an empty string,
            // is set.
            if (configID != null)
                item.SetConfiguration(configID);

            // Trimmed before it is stored, so saved targets carry no outer spaces.
            target = target.Trim();

            // A zero interval keeps DefaultTraceInterval.
            if (traceInterval != default(TimeSpan))
                item.TraceInterval = traceInterval;

            // Record this trace in persistent storage if collector created a new session.
            if (this.IsPersistenceInitialized())
            {
                ActivityInvoker tracePersistence = this.storeSet.NavigateControl(item.SessionID, target, magnetoID, sentinelIdString, hubSentinelID, sentinelID,
                    collectorMode, !item.IsTracingFullRoute);
                // Only the first space-separated token is kept. For example, "host1 office link"
                // becomes "host1".
                tracePersistence.OriginalTarget = target.Split(new[] {' '}, 2).FirstOrDefault();
                // Sentinel and Magneto sessions are always stored locally. Local ones are stored
                // only when StartNewSessionsAdHocMode is set, and otherwise use DontPersist.
                if (collectorMode == CollectorMode.Sentinel || collectorMode == CollectorMode.Magneto)
                {
                    tracePersistence.AllocateFile(SessionPersistenceMode.PersistLocally);
                }
                else
                {
                    SessionPersistenceMode mode = SettingStorage.GetServerSettings().AdHocSettings
                                                                          .StartNewSessionsAdHocMode
                        ? SessionPersistenceMode.PersistLocally
                        : SessionPersistenceMode.DontPersist;
                    tracePersistence.AllocateFile(mode);
                }
                // The stored update mode is an integer cast to DynamicDnsMode, so it must match
                // that enum's values.
                DynamicDnsMode dbDnsMode = (DynamicDnsMode) SettingStorage.GetServerSettings().DynamicDnsSettings.UpdateMode;
                tracePersistence.DisableDatabase(dbDnsMode);

                // The collector shares the persistence object's aggregate requests. It is then
                // bound to that persistence object before its target is set.
                item.AggregateRequests = tracePersistence.AggregateSampleRequests;

                item.FindXmlFile(tracePersistence);
                item.ViewLine(target, targetIP, targetHostname);

                if (collectorMode == CollectorMode.Sentinel || collectorMode == CollectorMode.Magneto)
                {
                    // The load into Entities and Hosts runs while holding the Entities lock.
                    lock(item.Entities)
                        tracePersistence.FindXmlFile(item.Entities, item.Hosts, true);
                }
            }
            
            // Start runs before NavigateDisk, so a started trace is written with RunningState 1.
            if(autoStart)
                item.Start();

            this.NavigateDisk(item);

            // Sentinel collectors are never passed to currentAddinType, here or when a session is reopened.
            if (collectorMode != CollectorMode.Sentinel)
                this.currentAddinType?.AllocateFile(item, item.FindAssistant);
            return item;
        }

        /// <summary>
        /// Returns null when ClearGroup finds the session already open on this Sentinel or Magneto,
        /// or when fallback creation gives no ID.
        /// </summary>
        public string LoadSession(string sessionID)
        {
            BitmapProvider bitmapProvider = this.ClearGroup(sessionID);
            if (bitmapProvider == null)
                return null;
            return bitmapProvider.CollectorID;
        }

        /// <summary>
        /// The search order is: collectors already open, then stored sessions, then master data.
        /// Only the stored-session path uses keepInDB, which decides whether a squad row is
        /// written.
        /// </summary>
        private BitmapProvider ClearGroup(string identifier, bool keepInDB = true)
        {
            // Every path below needs the persistence store, so it fails early when that store is
            // off.
            if (!this.IsPersistenceInitialized())
                throw new Exception("InternalError_PersistenceMustBeEnabled");

            // A session that is already open returns its existing collector, so loading twice
            // never builds a second collector.
            foreach (var kvp in this.Collectors.Concat(this.pendingBitmapProviders))
            {
                if (string.Equals(kvp.Value.SessionID, identifier))
                {
                    return kvp.Value;
                }
            }

            // Fetches the stored session for the identifier. Null sends the call to the
            // master-data fallback.
            ActivityInvoker item = this.storeSet.QuoteDrive(identifier, false);

            if (item != null)
            {
                // if item is a session that's already open on the same Sentinel or Magneto then return null
                if (item.CollectorMode == CollectorMode.Sentinel)
                {
                    string key = item.SentinelID;
                    if (key.Equals(this.magHubService?.SentinelClient?.SentinelUniqueID))
                        return null;
                }

                if (item.CollectorMode == CollectorMode.Magneto)
                {
                    if (item.MagnetoID.Equals(this.magHubService?.MagnetoClient?.MagnetoUniqueID))
                        return null;
                }

                // The collector is rebuilt with the stored mode and IDs, so a stored Magneto or
                // Sentinel session gets the same setup as a new one.
                BitmapProvider bitmapProvider = this.CloseServer(item.CollectorMode, item.SessionID, item.HubSessionID, item.MagnetoID, item.SentinelID, item.HubSentinelID);
                bitmapProvider.AggregateRequests = item.AggregateSampleRequests;
                bitmapProvider.AddOutline(item);
                if (keepInDB)
                    this.NavigateDisk(bitmapProvider);
                // When there is no stored aggregate and enabled is set, CloneServer handles the
                // collector instead.
                BuilderAttribute asr = item.AggregateSampleRequests.AllocateFile(bitmapProvider.AllocateFile.DbID,
                    bitmapProvider.QuoteDrive.AggregationBucketSize);
                // Stored aggregates for the collector's DbID and bucket size are applied straight
                // away.
                if (asr != null)
                    bitmapProvider.FindAction(asr);
                else if (this.enabled)
                    this.CloneServer(bitmapProvider);
                // Sentinel collectors are not passed to currentAddinType, the same rule AddOutline
                // keeps.
                if (item.CollectorMode != CollectorMode.Sentinel)
                    this.currentAddinType?.AllocateFile(bitmapProvider, bitmapProvider.FindAssistant);
                // Full routes are traced unless the license is Professional and the session was
                // stored as FinalHopOnly. For example, Professional with FinalHopOnly gives false,
                // and any other license gives true.
                bitmapProvider.AdjustRoute(this.EffectiveMode() != LicenseStatusMode.Professional || !item.FinalHopOnly);
                return bitmapProvider;
            }
            else
            {
                // Fallback: the master data holds only the target text for the identifier. When
                // that is missing, IncreasePlugin runs on the identifier before the throw.
                string ip = this.storeSet.SaveServer(identifier);
                if (string.IsNullOrEmpty(ip))
                {
                    this.storeSet.MasterStorage.IncreasePlugin(identifier);
                    throw new Exception(String.Format("InitializingSession_SessionDataNotFoundInMasterData", identifier));
                }
                var collectorID = string.Empty;

                var context = PageProvider.Parse(ip, false);
                string alias = context.Alias;
                IPAddress targetIP;
                // A target that is an IP literal is used as the address. Otherwise the loopback
                // address stands in and the text stays as the description. Both use a 2500 ms
                // interval and the default configuration, and neither starts.
                if (IPAddress.TryParse(ip, out targetIP))
                {
                    collectorID = this.CreateNewTrace(ip, targetIP, context.Hostname, string.Empty, TimeSpan.FromMilliseconds(2500),
                        identifier, false);
                }
                else
                {
                    collectorID = this.CreateNewTrace(ip, IPAddress.Parse("127.0.0.1"), context.Hostname, string.Empty,
                        TimeSpan.FromMilliseconds(2500), identifier, false);
                }
                if (string.IsNullOrEmpty(collectorID))
                    return null;
                // CreateNewTrace makes a Local collector, which CloseServer puts in Collectors, so
                // the lookup is by its ID.
                return this.Collectors[collectorID];
            }
        }

        /// <summary>
        /// Closing removes the collector from its table and its squad row. Any other status
        /// rewrites the squad row. Sentinel events are never forwarded to collectionStatusEvent.
        /// </summary>
        public void ListVector(ICollectorStatusEventArgs e, BitmapProvider ringCollector)
        {
            if (e.NewStatus == CollectorStatus.Closed)
            {
                // A closed Sentinel collector is removed from pendingBitmapProviders, and its row
                // is removed from the secondary squad.
                if (ringCollector.CollectorMode == CollectorMode.Sentinel)
                {
                    this.pendingBitmapProviders.TryRemove(e.CollectorID, out _);
                    this.o_SquadStorageRemove(ringCollector.SessionID, this.secondarySquad.DbID);
                    return;
                }

                // The row is removed only when this call removed the collector, so a repeated
                // Closed event for the same ID leaves storage alone.
                if (this.Collectors.TryRemove(e.CollectorID, out _))
                {
                    if (this.primarySquad != null)
                    {
                        this.storeSet.MasterStorage.SquadStorage.UncheckPane(ringCollector.SessionID,
                            this.primarySquad.DbID);
                    }
                }
            }
            else
                this.NavigateDisk(ringCollector);

            // Closed events from non-Sentinel collectors reach here and are forwarded too.
            if (ringCollector.CollectorMode != CollectorMode.Sentinel)
                this.collectionStatusEvent?.Invoke(e);
        }

        /// <summary>
        /// Removes the session's row from the given squad in the master storage.
        /// </summary>
        private void o_SquadStorageRemove(string sessionID, int squadDbID)
        {
            this.storeSet.MasterStorage.SquadStorage.UncheckPane(sessionID, squadDbID);
        }

        public void StartFlexMigration(bool bEnabled)
        {
            // Passes the flag to storeSet.DeleteVector.
            this.storeSet.DeleteVector(bEnabled);
        }

        /// <summary>
        /// Starts the storage migration the server settings ask for.
        /// </summary>
        public void SplitAspect() => this.StartFlexMigration(SettingStorage.GetServerSettings().FlexMigrationEnabled);

        public async Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime,
            int maxSampleCount,
            ILicense license)
        {
            // An unknown ID gives a null collector and so an exception in the export; SaveCsv
            // behaves the same way.
            var pp2 = await this.MemoryDesigner(maxSampleCount, license, startTime, endTime, collectorID);

            return pp2;
        }

        public void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u",
            ServerProvider focusRange = null)
        {
            // Writes the export to the caller's stream. Wide format, date format and focus range
            // go to the collector unchanged.
            BitmapProvider bitmapProvider = this.EnableReference(collectorID);
            bitmapProvider.JoinMenuItem(csvDataStream, wideFormat, dateFormat, focusRange);
        }

        /// <summary>
        /// The progress object stays in progressInfos until its operations finish or it is cancelled. Each
        /// path disposes it and removes it under the lock, so either path may run, and both may
        /// run.
        /// </summary>
        public IProgressInfo CreateProgressInfo()
        {
            // Registered under its LoaderID, so ViewPackage and LoadPPSample can find it by that
            // ID later.
            var pi = new ProgressInfo(Transport);

            lock(progressInfos)
                progressInfos.Add(pi.LoaderID, pi);

            pi.CurrentOperationsCompleted += () =>
            {
                pi.Dispose();
                lock(progressInfos)
                    progressInfos.Remove(pi.LoaderID);
            };
            // Cancelling the token source runs the same dispose-and-remove steps as completion
            // does.
            var cancelTokenRegistration = pi.CancelTokenSource.Token.Register(() =>
            {
                pi.Dispose();
                lock(progressInfos)
                    progressInfos.Remove(pi.LoaderID);
            });
            return pi;
        }

        /// <summary>
        /// Returns null for unknown IDs and for loaders already removed after completion or
        /// cancellation.
        /// </summary>
        public ProgressInfo ViewPackage(string loaderID)
        {
            ProgressInfo progressInfo;
            if (!this.progressInfos.TryGetValue(loaderID, out progressInfo))
                return null;
            return progressInfo;
        }

        public string LoadPPSample(string filePath, string loaderID)
        {
            ProgressInfo loader;

            // Free-mode licenses are refused before any file is read.
            if (this.GetCurrentLicense().IsFreeMode())
                throw new CrcValidationFailedException(false);

            loader = null;

            // A registered loader reports progress to whoever created it. Without one, a new
            // loader is made here that is not in progressInfos.
            if (loaderID != null)
                this.progressInfos.TryGetValue(loaderID, out loader);

            if (loader == null)
                loader = new ProgressInfo(Transport);

            try
            {
                loader.UpdateProgress(0F, "ImportingSession");
                DateTimeRange range;

                // Retrieve the original trace data
                DirectoryType fileType;

                string json;
                string originalTarget;
                // Reads the file, returning its type, the session JSON, the original target text
                // and the stored time range.
                fileType = this.storeSet.FormatImage(filePath, out json, out originalTarget, out range);

                ActivityInvoker tracedata = this.storeSet.QuoteDrive(json, false);

                // When the JSON gives no session, null is returned, and the finally block still
                // schedules the loader's disposal.
                if (tracedata == null)
                    return null;
                
                // Built with the stored mode and IDs, and registered like any new collector.
                BitmapProvider session = this.CloseServer(tracedata.CollectorMode, tracedata.SessionID, tracedata.HubSessionID,
                    tracedata.MagnetoID, tracedata.SentinelID, tracedata.HubSentinelID);
                session.AggregateRequests = tracedata.AggregateSampleRequests;

                // Samples are loaded from the file and then limited to the stored range.
                tracedata.IncreasePlugin(session.Entities, session.Hosts, fileType);
                tracedata.DeleteVector(session.Entities, session.Hosts, range.Start, range.End, 2);

                session.FindXmlFile(tracedata);

                // Validate.
                if (String.IsNullOrEmpty(originalTarget))
                {
                    // The host name is used only when it is exactly "localhost". Otherwise the IP
                    // text is used. For example, HostName "server1" gives the IP string.
                    originalTarget = !String.IsNullOrWhiteSpace(session.FindAssistant.HostName)
                                     && session.FindAssistant.HostName.Equals("localhost")
                        ? session.FindAssistant.HostName
                        : session.FindAssistant.IPAddress.ToString();
                }

                session.AllocateFile.OriginalTarget = originalTarget;

                PageProvider fullTarget = PageProvider.Parse(originalTarget, false);
                string alias = fullTarget.Alias;
                // An alias in the target text becomes the collector's alias name.
                if (!String.IsNullOrEmpty(alias))
                {
                    session.FindAssistant.AliasName = alias;
                }

                // Some context properties are surfaced by ViewModels whether they have results loaded or not.
                // In order to display a proper ViewModel for an existing route context, we need to set these attributes ourselves.

                // Set the start time of the session.
                session.FirstStartedAt = session.Entities.SampleSets.First().Key;

                // Set the stop time of the session.
                session.StoppedAt = session.Entities.SampleSets.Last().Key;

                // Imported sessions stay Paused and are marked as needing an import before they
                // can start.
                session.AllocateFile.UnregisterPlugin();
                session.RequiresImportToStart = true;
                session.Status = CollectorStatus.Paused;

                this.currentAddinType?.AllocateFile(session, session.FindAssistant);

                this.NavigateDisk(session);

                // Progress is set to done only on success. Early returns and exceptions leave it
                // where it was.
                loader.UpdateProgress(1F, null);

                return session.CollectorID;
            }
            finally
            {
                // Disposal waits 10 s so that clients can still read the final progress, and it
                // also runs when the import fails or returns null. Faults go to deleteVector.
                XmlFileOptionsSymbolDictionary.QuoteDrive(Task.Run(async () =>
                {
                    await Task.Delay(10000);
                    loader.Dispose();
                    lock(this.progressInfos)
                        this.progressInfos.Remove(loader.LoaderID);
                }), this.deleteVector.Invoke);
            }
        }
    }
}
