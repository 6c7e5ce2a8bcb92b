using CoreLib;
using MagHubClient;
using Remoting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Seldevel.Controller
{
	/// <summary>
	/// This interface defines the functionality of the Management Engine that
	/// runs in the server service process.
	/// </summary>
	public interface IPingServer : IDisposable
	{
		/// <summary>
		/// The engine reports state changes to clients through these events rather than through
		/// return values, so clients must subscribe to them to stay current.
		/// </summary>
		event CommandHelper CollectionStatusEvent;
		event ProcessSite SettingsChangedEvent;
		event GroupSettings SessionPersistenceUpdated;
		event DirectoryEditor SquadListUpdated;
		event StubManager SquadStartedRunning;
		event NodeToken SummaryListUpdated;
		event TreeNodeTable AggregationProcessStateChanged;
		event ConditionManager MagnetoClientChanged;
		event DockingPaneType MagnetoConnectionChanged;
		event DriveOptions SentinelConnectionChanged;
		event AddinStack MagnetoSentinelOnlineStatusChanged;
		event OptionsDictionary SentinelOfflineNotification;
		event ViewList MagHubProtocolConfigured;
		event PluginSettings MagnetoClientConnectionChanged;
		event DirectoryProvider SentinelClientConnectionChanged;
		event AspectService SentinelLndDeviceDataReceived;
		event ToolboxInfo MagHubMessageNeedsDisplayed;

		event TemplateService CloudConnectEnabled;
		event TreeNodeType AgentEnablementChanged;

		event DiskLayout CloudConnectExceptionEvent;
		/// <summary>
		/// Gives progress for the aggregation process; the AggregationProcessStateChanged event
		/// signals when that state changes.
		/// </summary>
		IProgressInfo GetAggregationProcessInfo();
		void ThrowTextException();
		bool IsPersistenceInitialized();

		/// <summary>
		/// Gets the MagHub report link from the MaghubClient (settings subfolder)
		/// </summary>
		Task<string> GetManageCloudConnectLink();
		/// <summary>
		/// The Sentinel and Magneto connection info methods return a snapshot of connection state
		/// and the open session counts.
		/// </summary>
		Task<ISentinelConnectionInfo> GetSentinelConnectionInfo();
		Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo();

		/// <summary>
		/// Each of these checks comes in an async form and a blocking form. The blocking form suits
		/// callers that cannot await.
		/// </summary>
		Task<bool> IsMagnetoEnabledAsync();
		bool IsMagnetoEnabled();

		Task<bool> IsSentinelEnabledAsync();
		bool IsSentinelEnabled();
		CloudConnectBetaStatusChangedArgs IsCloudConnectBetaEnabled();

		Task<bool> TestCloudConnectConnection();

		/// <summary>
		/// Direct Sentinel to start its onboard LND services
		/// </summary>
		/// <param name="requestGuid">A GUID used the LND server to match a returned event</param>
		Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp,
			bool useSubnetping, bool useZeroconf);

		/// <summary>
		/// Direct Sentinel to stop its onboard LND services
		/// </summary>
		/// <param name="requestGuid">A GUID used the LND server to match a returned event</param>
		Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid);

		/// <summary>
		/// selfConfig is passed through unchanged with the URL.
		/// </summary>
		void UseMagHubConfigUrl(string urlConfig, bool selfConfig);

		#region Session Handling

		/// <summary>
		/// Opens a saved TraceProbe or IxdaRex session and adds both
		/// the newly created and running session into both maps as
		/// a Running Session.
		/// </summary>
		/// <param name="SessionID">The SessionID to open</param>
		/// <returns>An ErrorPayload object that contains a serialization safe exception snapshot (usually empty)</returns>
		string LoadSession(string sessionID);

		#region Add Session

		/// <summary>
		/// Opens a new TraceProbe session based on a DB4O session and adds both
		/// the newly created and running session into both maps as
		/// a Running Session.
		/// </summary>
		/// <param name="targetDescription">Targets Fully Qualified Name</param>
		/// <param name="targetIP">Targets IP Address</param>
		/// <param name="targetHostname">Targets Host Name that will never resolve the hostname</param>
		/// <param name="configID">The ConfigID</param>
		/// <param name="traceInterval">The trace interval this session will run in</param>
		/// <param name="newSessionID">when specified, this is the sessionID to use, otherwise the id is system generated</param>
		/// <param name="autoStart">when false, the tracing will not automatically begin</param>
		/// <returns>An ErrorPayload object that contains a serialization safe exception snapshot (usually empty)</returns>
		string CreateNewTrace(string targetDescription, System.Net.IPAddress targetIP, string targetHostname,
			string configID, TimeSpan traceInterval, string newSessionID, bool autoStart);

		/// <summary>
		/// Async counterpart of CreateNewTrace. It returns the same serialized error payload
		/// string.
		/// </summary>
		Task<string> CreateNewTraceAsync(string targetDescription, System.Net.IPAddress targetIP,
			string targetHostname, string configID, TimeSpan traceInterval, string newSessionID,
			bool autoStart);

		/// <summary>
		/// Creates the trace on the remote agent identified by sentinelID rather than locally, so
		/// it takes no target IP or session ID.
		/// </summary>
		Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID,
			TimeSpan traceInterval, long sentinelID, bool waitForFirstTrace);

		#endregion

		#region Session List Access and Utility

		/// <summary>
		/// Get the folder where collector's store their sessions
		/// </summary>
		string GetCustomDataFolder();

		/// <summary>
		/// Collectors are keyed by collector ID, which is distinct from the session ID. Use
		/// GetCollectorIDBySessionID to map one to the other.
		/// </summary>
		ICollector GetCollectorByID(string collectorID);
		Task<ICollector> GetCollectorByIDAsync(string collectorID);
		string GetCollectorIDBySessionID(string sessionID);

		/// <summary>
		/// Check ContainsCollectorKey before GetCollectorByID when the ID may not be loaded.
		/// </summary>
		bool ContainsCollectorKey(string collectorID);
		bool HasAnyCollectors();
		int CollectorCount();
		string[] GetDatabaseIntegrity();

		/// <summary>
		/// This method will close a running collector.
		/// This closes any running process and removes the collector from the current logged in users session
		/// immediately.
		/// </summary>
		/// <param name="collectorID">the ID of the collector to close</param>
		void CloseCollector(string collectorID);

		/// <summary>
		/// Counts only running collectors, so it can be lower than CollectorCount.
		/// </summary>
		int RunningCollectorCount();
		string[] GetRunningCollectorsIDs();

		/// <summary>
		/// Pauses the running collectors without closing them. CloseCollectors closes them instead.
		/// </summary>
		void PauseAllRunningCollectors();
		ICollectorSessionData[] GetCollectorSessionData();

		#endregion

		#endregion Session Handling

		/// <summary>
		/// Creates a progress object whose LoaderID ties progress updates to the caller's load
		/// command.
		/// </summary>
		IProgressInfo CreateProgressInfo();

		/// <summary>
		/// Load a PP2 File.
		/// </summary>
		/// <param name="fileBytes">The bytes of the file To load.</param>
		/// <param name="loaderID">LoaderID Command ID given by the client to be returned to the client on progress updates.</param>
		/// <param name="numOfSamples">Number of samples to read then the server will load the rest on a
		///     background thread. If the value is < 0, then all samples are loaded on the foreground.
		///     If the value is > 0 and < 10 then a minimum of 10 samples will be loaded.</param>
		/// <param name="importToDB">Defines if the loaded file should be imported To the current database 
		///     (this only gets set For Workspaces)</param>
		/// <param name="newCollectorID">Overrides the collector id found in the pp2 file. Use this for workspace to create unique ids...
		///     ignored When importToDB = false</param>
		/// <param name="targetDescription">Overrides the original target in the pp2 file. Use this for workspace to create unique ids...
		///     ignored When importToDB = false</param>
		/// <returns>Serialization safe error bundle of any errors that happened during loading (aggregated messages preferred)</returns>
		string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newCollectorID,
			string targetDescription, bool bWorkspace = false);

		/// <summary>
		/// load a .pping file
		/// </summary>
		/// <param name="filePath">The filename of the .pping file</param>
		string LoadPPSample(string filePath, string loaderID);

		/// <returns>data to be saved</returns>
		Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime,
			int maxSampleCount, ILicense license);

		/// <summary>
		/// Saves a session to a CSV stream. This API validates the license
		/// on its own and you don`t have to check it before calling this
		/// method.
		/// </summary>
		/// <param name="collectorID">The collector to save.</param>
		/// <param name="csvDataStream">The stream to save the data to.</param>
		/// <param name="wideFormat">Will generate a wide-table CSV instead of long list. Host will be columns, rows will be measurement per trace.</param>
		/// <param name="dateFormat">C# Date Format string, passed on to Date.ToString(format).</param>
		void SaveCsv(string collectorID, System.IO.Stream csvDataStream, bool wideFormat = false,
			string dateFormat = "u", ServerProvider focusRange = null);

		/// <summary>
		/// Closes any Ad Hoc session currently opened
		/// </summary>
		void CloseAdHocsSessions();

		#region CRUD Session Operations

		/// <summary>
		/// Delete a session from the database
		/// </summary>
		/// <param name="sessionID">the id of the session</param>
		/// <returns>Serialization safe error bundle of any errors on the server (aggregated messages preferred)</returns>
		string DeleteSession(string sessionID);

		/// <summary>
		/// Async counterpart of DeleteSession. It returns the same error bundle string.
		/// </summary>
		Task<string> DeleteSessionAsync(string sessionID);

		/// <summary>
		/// Get A summary of all sessions in the database, including Ad hoc sessions.
		/// </summary>
		/// <returns>An array of summary information about available sessions</returns>
		ISessionSnapshot[] GetAllStoredSessions();

		/// <summary>
		/// Async counterpart of GetAllStoredSessions.
		/// </summary>
		Task<ISessionSnapshot[]> GetAllStoredSessionsAsync();

		/// <summary>
		/// The return type is long because a session's sample count can exceed the int range.
		/// </summary>
		long GetSampleCountForSession(string sessionID);

		/// <summary>
		/// Lists Magneto sessions that are known but not yet loaded.
		/// </summary>
		Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions();

		#endregion

		#region Squad Commands

		/// <summary>
		/// Get all the squads in the database.
		/// </summary>
		/// <returns>An array</returns>
		ISquad[] GetAllStoredSquads();

		/// <summary>
		/// Async counterpart of GetAllStoredSquads.
		/// </summary>
		Task<ISquad[]> GetAllStoredSquadsAsync();

		/// <summary>
		/// Gets the currently open and running squad (which may be the default squad)
		/// </summary>
		/// <returns>An object with details about the squad</returns>
		ISquad GetRunningSquad();

		/// <summary>
		/// Async counterpart of GetRunningSquad.
		/// </summary>
		Task<ISquad> GetRunningSquadAsync();

		/// <summary>
		/// Increments the Ad Hoc cycle count (often called privately)
		/// </summary>
		/// <param name="deleteThreshold">(optional) above this count, the oldest Ad hoc sessions are deleted</param>
		/// <param name="blocking">When false, a thread is started so the calling thread can be immediately freed</param>
		void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true);

		/// <summary>
		/// Starts a new Squad with a given description
		/// </summary>
		/// <param name="description">the string to describe this squad</param>
		/// <returns>A squad object that describes the newly created squad</returns>
		ISquad StartNewSquad(string description);

		/// <summary>
		/// Renames a squad.
		/// </summary>
		/// <param name="description">the new name for the current Squad</param>
		void RenameSquad(string description);

		/// <summary>
		/// Unlike RenameSquad, which acts on the current squad, this renames the squad identified
		/// by squadGuid.
		/// </summary>
		void RenameOtherSquad(string squadGuid, string description);

		/// <summary>
		/// Opens a squad based on the SquadGuid given.
		/// </summary>
		/// <param name="squadGuid">the ID of the squad to open</param>
		OpenSquadResult OpenSquad(string squadGuid);

		/// <summary>
		/// Deletes a persisted squad.
		/// </summary>
		/// <param name="squadGuid">the ID of the squad to delete.</param>
		void DeleteSquad(string squadGuid);

		#endregion

		#region Settings

		#region MetaData

		/// <summary>
		/// Metadata lookups are keyed by a type name string.
		/// </summary>
		IMetaStuff GetSettingMetaUI(string metaUIType);

		MetaUI.MetaSettings GetNewServerConfig();

		IMetaStuff GetPacketTypeMeta(string genName);

		void SaveMetaSettings(MetaUI.MetaSettings settings);

		#endregion MetaData

		/// <summary>
		/// Returns every configuration. GetConfiguration fetches a single one by ID.
		/// </summary>
		IBaseConfiguration[] GetConfigurations();

		#region Sentinel/Cloud Connect

		/// <summary>
		/// The Sentinel management calls are all async.
		/// </summary>
		Task<IEnumerable<ClientSentinelInfo>> GetSentinels();

		Task<int> GetSentinelCount();

		Task<ClientSentinelInfo> CreateSentinel(string sentinelName);

		Task DeleteSentinel(string sentinelUniqueID);

		/// <summary>
		/// hubSentinelID is the long hub ID. DeleteSentinel takes the string unique ID instead.
		/// </summary>
		Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID);

		/// <summary>
		/// Applies an agent configuration of the kind returned by GetAgentConfigSettings.
		/// </summary>
		Task UpdateAgentFromConfig(CloudConnectAgentConfig config);

		#endregion Sentinel/Cloud Connect

		/// <summary>
		/// These calls return strings from the hub, such as links or results. Callers interpret
		/// them.
		/// </summary>
		Task<string> EnableMagnetoFromLicense(string magnetoName);
		Task<string> GetSentinelConfigLink(string sentinelUniqueId);
		Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail);

		/// <summary>
		/// Both tests return their result as a string.
		/// </summary>
		Task<string> TestMagnetoConfiguration(string configUrl);
		Task<string> TestSentinelConfiguration();

		Task<string> GetAutoSentinelConfigLink();

		CloudConnectAgentConfig GetAgentConfigSettings();

		Task EnableCloudConnectBeta(string betaUrl);

		/// <summary>
		/// Returns a string result rather than throwing, in the same style as the other
		/// string-returning calls.
		/// </summary>
		string ClearMaghubClientSettings();

		Task<string> SendSentinelAutoConfigLink(string destinationEmail);

		#endregion Settings

		#region Global Operations

		/// <summary>
		/// Close any running collectors
		/// </summary>
		void CloseCollectors();

		/// <summary>
		/// perform housekeeping jobs for clean exit
		/// </summary>
		void CloseDownSquad();

		/// <summary>
		/// Looks up one configuration by the IDs that GetConfigurations and GetDefaultConfigID
		/// return.
		/// </summary>
		IBaseConfiguration GetConfiguration(string configID);

		/// <summary>
		/// The default normal config as used by the UI.
		/// </summary>
		/// <returns>The configuration ID of the Normal config</returns>
		string GetDefaultConfigID();

		/// <summary>
		/// The interval value of the Normal config as used by the UI.
		/// </summary>
		/// <returns>The timespan</returns>
		TimeSpan GetDefaultTraceInterval();

		/// <summary>
		/// Returns the column definitions used to index route host statistics.
		/// </summary>
		Task<IHostStatDef[]> GetAllHostStatDefs();

		#region Summary Methods (for aggregation)

		/// <summary>
		/// A Summary records target hosts that want to have their data viewed as a total.
		/// This method gets the all host single summary.
		/// </summary>
		/// <returns>the default, built-in Summary that contains all target hosts</returns>
		ISummary GetAllTargetsSummary();

		/// <summary>
		/// A Summary records target hosts that want to have their data viewed as a total.
		/// This method creates a new summary and assigns it an auto-incremental unique ID
		/// </summary>
		/// <param name="description">The text to use as the human-readable name for the aggregation</param>
		/// <returns>An aggregation</returns>
		ISummary CreateNewSummary(string description);

		/// <summary>
		/// Like CreateNewSummary, but the name is chosen for the caller.
		/// </summary>
		ISummary CreateNewSummaryAutoNamed();

		/// <summary>
		/// Returns detail objects rather than live ISummary instances.
		/// </summary>
		List<ISummaryDetails> GetAllSummaryDetails();

		/// <summary>
		/// Summaries are addressed by their UniqueID string, not by DbID.
		/// </summary>
		ISummary FindSummaryByUniqueID(string summaryUniqueID);

		/// <summary>
		/// A summary entry is the pair of collector ID and host ID. The host ID alone is not unique
		/// across collectors.
		/// </summary>
		void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID);

		/// <summary>
		/// DeleteAllSummaries removes every summary in one call.
		/// </summary>
		void DeleteSummary(string summaryUniqueID);

		void DeleteAllSummaries();

		#endregion Summary Methods (for aggregation)

		/// <summary>
		/// Determines if there are any stored sessions in the (local) DB.
		/// Since this can be a lazy method depending on your implementation, there is
		/// no guarantee that you will get a response quickly from a remote server.
		/// </summary>
		bool HasStoredSessions();

		string GetServerVersion();

		Seldevel.ExceptionManagement.ExceptionBundle CreateSupportTicketExceptionBundle();

		/// <summary>
		/// bEnabled selects whether the migration is turned on.
		/// </summary>
		void StartFlexMigration(bool bEnabled);

		/// <summary>
		/// Returns the data file as a byte copy so it can be sent across the process boundary.
		/// </summary>
		byte[] GetMasterDataFileCopy();

		/// <summary>
		/// The nullable return lets a caller tell "no size" apart from zero.
		/// </summary>
		long? GetLegacySessionFileSize();

		#endregion Global Operations
	}

	#region DeploymentType

	/// <summary>
	/// Describes how a client reaches the engine: in process, through the service, or over TCP.
	/// </summary>
	public enum ServerConnectionType
	{
		Local,
		Service,
		TCP
	}

	#endregion DeploymentType

	#region UseWinPcap

	/// <summary>
	/// Controls whether WinPcap is used: never, only when installed, or always.
	/// </summary>
	public enum UseWinPcap
	{
		Never,
		IfAvailable,
		Always
	}

	#endregion
}
