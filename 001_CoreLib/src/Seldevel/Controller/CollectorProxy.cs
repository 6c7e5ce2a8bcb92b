/*
 * Client-side proxy for a remote collector, used through ICollector and IRemoteCollector. Nearly
 * every method forwards its arguments to the server with DoRemoteFunction or
 * DoRemoteFunctionAsync. The remote member is named either by a number, which GetMemberName(int)
 * resolves through RemotableProxyCore.PublishGroup, or by a plain member name. Events are not
 * stored on the proxy; each add or remove is passed to SubscribeEvent or UnsubscribeEvent under a
 * resolved event name. Local state is limited to the last known status, the cached target host and
 * per-ID caches of hosts and host events, which are filled on first use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using Remoting;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Model)]
	public partial class CollectorProxy: Remotable, ICollector, IRemoteCollector
	{
		/// <summary>
		/// Last status seen or requested. It stays null until Start, Pause, Dispose, a status read
		/// or a service failure in GetStatus sets it.
		/// </summary>
		private CollectorStatus? statusCache;
		/// <summary>
		/// Set on the first GetHost call once OrderConnection has been attached to HostNameChanged,
		/// so later calls skip that subscription.
		/// </summary>
		private bool hostRenamed;

		public CollectorProxy()
		{
		}
		
		/// <summary>
		/// Copies the identifying fields of a BitmapProvider into a new proxy. TargetHostID becomes
		/// 0 when FindAssistant is null.
		/// </summary>
		public static implicit operator CollectorProxy(BitmapProvider collector)
		{
			var proxy = new CollectorProxy { CollectorID = collector.CollectorID,
				TargetHostID = collector.FindAssistant?.HostID ?? 0,
				SessionID = collector.SessionID,
				OriginalTarget = collector.OriginalTarget,
				FirstStartedAt = collector.FirstStartedAt,
				SentinelID = collector.SentinelID,
				HubSentinelID = collector.HubSentinelID,
				IsTracingFullRoute = collector.IsTracingFullRoute };
			return proxy;
		}
		
		public static implicit operator BitmapProvider(CollectorProxy license)
		{
			return null;
		}
		
		/// <summary>
		/// Reads and writes ContractID, so the collector ID and the contract ID are one value.
		/// </summary>
		public string CollectorID
		{
			get { return ContractID; }
			set { ContractID = value; }
		}
		
		public string SentinelID { get; set; }
		public long HubSentinelID { get; set; }

		/// <summary>
		/// Caches the status it is given. When the status is Running and FirstStartedAt still holds
		/// its default, it fills FirstStartedAt with one extra remote call for the server's data
		/// range.
		/// </summary>
		public void UncheckMenu(CollectorStatus status)
		{
			statusCache = status;
			if (status == CollectorStatus.Running)
			{
				// Example: on the first Running read, FirstStartedAt takes the Start of the data
				// range. Later Running reads leave it alone because it is no longer
				// default(DateTime).
				if (FirstStartedAt == default(DateTime))
					FirstStartedAt = GetDataTemporals().Start;
			}
		}

		/// <summary>
		/// Caches the status the same way as GetStatus. Unlike GetStatus, it has no service-failure
		/// filter, so exceptions from the remote call reach the caller.
		/// </summary>
		public async Task<CollectorStatus> GetStatusAsync()
		{
			var status = await GetDataStatusAsync();
			this.UncheckMenu(status);
			return status;
		}

		/// <summary>
		/// The cache reads Closed before the base class releases the proxy.
		/// </summary>
		public override void Dispose()
		{
			statusCache = CollectorStatus.Closed;
			base.Dispose();
		}

		public DateTime FirstStartedAt { get; set; }
		
		public int TargetHostID { get; set; }
		
		public string SessionID { get; set; }
		
		public string ConfigurationID { get; set; }
		public string OriginalTarget { get; set; }
		
		public bool IsTracingFullRoute { get; set; }

		private readonly TimeSpan traceInterval;
		public TimeSpan TraceInterval
		{
			get { return this.traceInterval; }
		}

		private IHost targetHost;

		/// <summary>
		/// Runs when the server says the target host changed: the cached one is dropped, so the
		/// next read of TargetHost fetches the new one.
		/// </summary>
		public void AttachMemory()
		{
			targetHost = null;
		}

		/// <summary>
		/// Loaded lazily and kept until AttachMemory clears it.
		/// </summary>
		public IHost TargetHost
		{
			get
			{
				if (targetHost == null)
				{
					targetHost = GetTargetHost();
					// The host returned by GetTargetHost is passed back through GetHost. GetHost
					// sees that its ID matches targetHost and stores it in the hosts cache without
					// a second remote call. Later GetHost(id) calls and OrderConnection renames
					// then work on this same object.
					targetHost = GetHost(targetHost.HostID);
				}

				return targetHost;
			}
		}

		/// <summary>
		/// Each event accessor registers or removes the handler on the server under the event name
		/// resolved from its number. No local invocation list is kept.
		/// </summary>
		public event ProjectInvoker TargetHostChanged
		{
			add { SubscribeEvent(value, 73909); }
			remove { UnsubscribeEvent(value, 73909); }
		}

		public event MenuItemSerializer HostHasAlertChanged
		{
			add { SubscribeEvent(value, 81717); }
			remove { UnsubscribeEvent(value, 81717); }
		}

		public event ConfigToken PersistenceModeChanged
		{
			add { SubscribeEvent(value, 81756); }
			remove { UnsubscribeEvent(value, 81756); }
		}

		public event MemorySite DynamicDnsModeChanged
		{
			add { SubscribeEvent(value, 81801); }
			remove { UnsubscribeEvent(value, 81801); }
		}

		public event DiskFactory HostNameChanged
		{
			add { SubscribeEvent(value, 81844); }
			remove { UnsubscribeEvent(value, 81844); }
		}

		public event AspectConverter TraceHopEvent
		{
			add { SubscribeEvent(value, 74130); }
			remove { UnsubscribeEvent(value, 74130); }
		}
		
		//ConcurrentDictionary just holds a collection. value is not used.
		private ConcurrentDictionary<CommandHelper, object> statusChangedHelpers = new ConcurrentDictionary<CommandHelper, object>();
		/// <summary>
		/// Besides the server subscription, handlers are also kept as keys in statusChangedHelpers.
		/// A handler added twice is stored once there but is still passed to SubscribeEvent each
		/// time.
		/// </summary>
		public event CommandHelper StatusChanged
		{
			add
			{
				statusChangedHelpers.TryAdd(value, this);
				SubscribeEvent(value, 81875);
			}
			remove
			{
				object oValue;
				bool result = statusChangedHelpers.TryRemove(value, out oValue);
				UnsubscribeEvent(value, 81875);
			}
		}

		public event ConditionService CommentsChanged
		{
			add { SubscribeEvent(value, 81902); }
			remove { UnsubscribeEvent(value, 81902); }
		}

		public event DatabaseToken ConfigurationChanged
		{
			add { SubscribeEvent(value, 81933); }
			remove { UnsubscribeEvent(value, 81933); }
		}

		public event StreamDesigner TraceIntervalChanged
		{
			add { SubscribeEvent(value, 81974); }
			remove { UnsubscribeEvent(value, 81974); }
		}

		public event ProjectInfo FinalHopOnlyChanged
		{
			add { SubscribeEvent(value, 82015); }
			remove { UnsubscribeEvent(value, 82015); }
		}

		public event Action<string> UINotice
		{
			add { SubscribeEvent(value, 82054); }
			remove { UnsubscribeEvent(value, 82054); }
		}
		
		/// <summary>
		/// Handler for HostNameChanged. It updates the alias and host name of a host already in the
		/// cache; hosts not yet cached are ignored, and their names arrive when they are first
		/// fetched.
		/// </summary>
		private void OrderConnection(IHostNameResolutionArgs eventObj)
		{
			IHost host;
			if (hosts.TryGetValue(eventObj.HostID, out host))
			{
				host.AliasName = eventObj.AliasName;
				host.HostName = eventObj.HostName;
			}
		}

		public void NavigateBitmap(TimeSpan interval)
		{
			DoRemoteFunction(GetMemberName(82071), interval);
		}

		public async Task<SessionPersistenceMode> GetPersistenceModeAsync()
		{
			var mode = await GetDataPersistenceModeAsync();
			return mode;
		}

		public Task SetPersistenceMode(SessionPersistenceMode newMode)
		{
			return DoRemoteFunctionAsync(GetMemberName(82147), newMode);
		}

		public void SetDynamicDnsMode(DynamicDnsMode newMode)
		{
			DoRemoteFunction(GetMemberName(82184), newMode);
		}

		/// <summary>
		/// The cache is set to Running before the remote call runs. Pause does the same with
		/// Paused.
		/// </summary>
		public CollectorStatus Start()
		{
			statusCache = CollectorStatus.Running;
			return DoRemoteFunction<CollectorStatus>(GetMemberName(82219));
		}

		public bool IsTracingToFullRoute()
		{
			return DoRemoteFunction<bool>(GetMemberName(82241));
		}

		public CollectorStatus Pause()
		{
			statusCache = CollectorStatus.Paused;
			return DoRemoteFunction<CollectorStatus>(GetMemberName(82282));
		}

		public CollectorStatus AdminAppropriation(bool disable)
		{
			return DoRemoteFunction<CollectorStatus>(GetMemberName(82293), disable);
		}

		public IHost GetTargetHost()
		{
			return DoRemoteFunction<IHost>(GetMemberName(82330));
		}

		/// <summary>
		/// Exception filter for GetStatus. Only when AddinOptions.IsServiceFailure accepts the
		/// exception does it mark the cache Closed and return true; any other exception fails the
		/// filter and propagates unchanged.
		/// </summary>
		private bool BuildClient(Exception ex)
		{
			bool removeEval = AddinOptions.IsServiceFailure(ex);
			if (removeEval)
			{
				statusCache = CollectorStatus.Closed;
			}
			
			return removeEval;
		}

		public IDateTimeRange GetDataTemporals()
		{
			return DoRemoteFunction<IDateTimeRange>(GetMemberName(82468));
		}

		public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad)
		{
			DoRemoteFunction(GetMemberName(82501), startTime, endTime, extraSamplesBefore, maxSamplesToLoad);
		}

		public float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime)
		{
			return DoRemoteFunction<float>(GetMemberName(82548), startTime, endTime);
		}

		public string GetConfigurationName()
		{
			return DoRemoteFunction<string>(GetMemberName(82603));
		}

		public void SetConfiguration(string configID)
		{
			DoRemoteFunction(GetMemberName(82779), configID);
		}

		/// <summary>
		/// The local flag is updated before the server call, together with the optional comment.
		/// </summary>
		public void AdjustRoute(bool showFullRoute, OutlineDictionary comment = null)
		{
			IsTracingFullRoute = showFullRoute;
			DoRemoteFunction(GetMemberName(82812), showFullRoute, comment);
		}

		public Task<TimeSpan> GetTraceIntervalAsync()
		{
			return DoRemoteFunctionAsync<TimeSpan>(GetMemberName(82835));
		}

		public void SetTraceInterval(TimeSpan interval)
		{
			DoRemoteFunction(GetMemberName(82911), interval);
		}

		public string GetSentinelName()
		{
			return DoRemoteFunction<string>(GetMemberName(82944));
		}

		public Task<string> GetSentinelNameAsync()
		{
			return DoRemoteFunctionAsync<string>(GetMemberName(82975));
		}

		public int FindHostByIP(IPAddress ip)
		{
			return DoRemoteFunction<int>(GetMemberName(83016), ip);
		}

		public string GetOriginalTargetWithAlias()
		{
			return DoRemoteFunction<string>(GetMemberName(83041));
		}

		/// <summary>
		/// Returns one shared IHost object per ID, so that rename events and RenameHost reach every
		/// holder.
		/// </summary>
		public IHost GetHost(int hostID)
		{
			if (!hostRenamed)
			{
				hostRenamed = true;
				HostNameChanged += OrderConnection;
			}
			
			IHost host = null;
			// The cache is read under the lock, but the remote fetch happens outside it, so a slow
			// server call does not block other readers.
			lock (hosts)
			{
				if (hosts.TryGetValue(hostID, out host))
				{
					return host;
				}
			}
			
			// Reuses the target host when the IDs match, which avoids a remote call when the
			// TargetHost getter delegates here.
			if (targetHost != null && targetHost.HostID == hostID)
				host = targetHost;
			else
				host = DoRemoteFunction<IHost>(GetMemberName(83094), hostID);

			// A null result is not cached, so the next call for that ID asks the server again.
			if (host != null)
			{
				lock (hosts)
				{
					IHost existing;
					// Another thread may have cached the same ID while this one was fetching.
					// Returning that existing entry keeps one object per ID and avoids an Add on a
					// duplicate key.
					if (hosts.TryGetValue(hostID, out existing))
					{
						return existing;
					}
					else
					{
						hosts.Add(hostID, host);
					}
				}
			}

			return host;
		}

		public int DisableDatabase()
		{
			return DoRemoteFunction<int>(GetMemberName(83109));
		}

		public IList<IComment> GetComments()
		{
			return DoRemoteFunction<IList<IComment>>(GetMemberName(83134));
		}

		public override void SetTransport(IClientTransport transport)
		{
			base.SetTransport(transport);
		}

		public IComment GetComment(DateTime date, double maxDiffMinutes)
		{
			return DoRemoteFunction<IComment>(GetMemberName(83157), date, maxDiffMinutes);
		}

		public IComment UpdateComment(IComment comment, CommentAction action)
		{
			return DoRemoteFunction<IComment>(GetMemberName(83178), comment, action);
		}

		public bool HasBeenPersisted()
		{
			return DoRemoteFunction<bool>(GetMemberName(83205));
		}

		/// <summary>
		/// The result keeps the order and length of hostIDs, with one GetHost call per ID; entries
		/// may be null. An empty input gives an empty array.
		/// </summary>
		public IHost[] GetHosts(int[] hostIDs)
		{
			var list = new List<IHost>();
			foreach (var hostID in hostIDs)
			{
				list.Add(GetHost(hostID));
			}
			return list.ToArray();
		}

		private Dictionary<int, IHostEvents> _hostEvents = new Dictionary<int, IHostEvents>();
		/// <summary>
		/// Caches only non-null results per host ID; a null answer is fetched again next time. The
		/// dictionary is used without a lock.
		/// </summary>
		public IHostEvents GetHostEvents(int hostID)
		{
			IHostEvents hostEvents = null;
			if (!_hostEvents.TryGetValue(hostID, out hostEvents))
			{
				hostEvents = DoRemoteFunction<IHostEvents>(GetMemberName(83238), hostID);
				if (hostEvents != null)
				{
					_hostEvents.Add(hostID, hostEvents);
				}
			}
			
			return hostEvents;
		}

		public void ReResolveDnsName(int hostID)
		{
			DoRemoteFunction(GetMemberName(83265), hostID);
		}

		/// <summary>
		/// The cached host, if any, gets the new alias at once, before the server is told.
		/// </summary>
		public void RenameHost(int hostID, string name)
		{
			IHost host;
			if (hosts.TryGetValue(hostID, out host))
			{
				host.AliasName = name;
			}
			DoRemoteFunction(GetMemberName(83298), hostID, name);
		}

		public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
		{
			return DoRemoteFunction<string>(GetMemberName(83319), wideFormat, dateFormat, focusDateStart, focusDateEnd);
		}

		public void SetHostHasAlert(int hostID, bool hasAlert)
		{
			DoRemoteFunction(GetMemberName(83344), hostID, hasAlert);
		}
		
		private Dictionary<int, bool> _hostHasAlert = new Dictionary<int, bool>();
		
		/// <summary>
		/// Stores the latest alert flag for the host, overwriting any earlier value.
		/// </summary>
		private void DeployProject(IHostHasAlertChangedArgs eventObj)
		{
			_hostHasAlert[eventObj.HostID] = eventObj.HasAlert;
		}
		
		public void PersistEntities(string progressLoaderID)
		{
			DoRemoteFunction(GetMemberName(83400), progressLoaderID);
		}

		Dictionary<int, IHost> hosts = new Dictionary<int, IHost>();

		public bool RequiresEntireDataAggregation()
		{
			return DoRemoteFunction<bool>(GetMemberName(83431));
		}

		public void ProcessSampleSetAggregation(ProgressInfo progressInfo = null)
		{
			DoRemoteFunction(GetMemberName(83490), progressInfo);
		}

		// The members below have no entry of their own in the hidden table; they are called by
		// their server names.
		public SessionPersistenceMode GetPersistenceMode() => DoRemoteFunction<SessionPersistenceMode>(GetMemberName());

		/// <summary>
		/// The async form passes the synchronous member's name, so both reach the same server
		/// member. GetDataStatusAsync, GetConfigurationNameAsync and GetConfigurationIDAsync follow
		/// the same pattern.
		/// </summary>
		Task<SessionPersistenceMode> GetDataPersistenceModeAsync() => DoRemoteFunctionAsync<SessionPersistenceMode>(GetMemberName(nameof(GetPersistenceMode)));

		public bool HostHasAlert(int hostID) => DoRemoteFunction<bool>(GetMemberName(), hostID);

		/// <summary>
		/// A collector the server no longer serves reads as closed.
		/// </summary>
		public CollectorStatus GetStatus()
		{
			// Example: if the call fails with an exception that AddinOptions.IsServiceFailure
			// accepts, BuildClient sets the cache to Closed and this method returns Closed instead
			// of throwing.
			try
			{
				var status = DoRemoteFunction<CollectorStatus>(GetMemberName());
				UncheckMenu(status);
				return status;
			}
			catch (Exception ex) when (BuildClient(ex))
			{
				return CollectorStatus.Closed;
			}
		}

		Task<CollectorStatus> GetDataStatusAsync() => DoRemoteFunctionAsync<CollectorStatus>(GetMemberName(nameof(GetStatus)));

		/// <summary>
		/// The status the server returns after closing goes through UncheckMenu like any other
		/// status read.
		/// </summary>
		public CollectorStatus Close(bool allCollectorsClosing)
		{
			var status = DoRemoteFunction<CollectorStatus>(GetMemberName(), allCollectorsClosing);
			UncheckMenu(status);
			return status;
		}

		public Task<string> GetConfigurationNameAsync() => DoRemoteFunctionAsync<string>(GetMemberName(nameof(GetConfigurationName)));

		public string GetConfigurationID() => DoRemoteFunction<string>(GetMemberName());

		public Task<string> GetConfigurationIDAsync() => DoRemoteFunctionAsync<string>(GetMemberName(nameof(GetConfigurationID)));

		public TimeSpan GetTraceInterval() => DoRemoteFunction<TimeSpan>(GetMemberName());

		public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
			=> DoRemoteFunction<IRouteHostStats>(GetMemberName(), hostIDs, startDatime, endDatime, StatDefIDs);

		public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
			=> DoRemoteFunction<IRouteHostStats>(GetMemberName(), startDatime, endDatime, StatDefIDs);

		public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
			=> DoRemoteFunction<IDataPointBuckets>(GetMemberName(), hostID, startTime, endTime, ticksPerPoint, includeJitter);

		public bool GenerateException(string message) => DoRemoteFunction<bool>(GetMemberName(), message);

		// The member and event names are entries of the hidden string table.
		string GetMemberName(int name) => GetMemberName(RemotableProxyCore.PublishGroup(name));
		/// <summary>
		/// The subscription helpers turn an event number into its name in the same way that
		/// GetMemberName(int) does for methods.
		/// </summary>
		void SubscribeEvent(Delegate handler, int name) => SubscribeEvent(handler, RemotableProxyCore.PublishGroup(name));
		void UnsubscribeEvent(Delegate handler, int name) => UnsubscribeEvent(handler, RemotableProxyCore.PublishGroup(name));

	}	
}
