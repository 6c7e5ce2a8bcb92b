/*
 * Keeps a lock-guarded list of collector and host pairs for a remotable summary, and relays events
 * from those collectors and hosts to its own subscribers. Hosts enter through the constructor when
 * all targets are included, through AddHost, or through a collector Started status; each of these
 * paths ends in AllocateFile. AllocateFile adds a pair once and attaches collector-level handlers
 * only for a collector's first host. Removal goes through ClearMenuItem, which detaches handlers
 * and raises a HostRemoved change. Dispose detaches the handlers held by every stored item. The
 * list is copied under the lock before handlers are detached or notifications raised, so
 * subscribers run outside the lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
	/// <summary>
	/// A summary of tracked hosts that can be reached remotely through its surrogate proxy; every
	/// change to the host set is reported through SummaryChanged with this summary's UniqueID.
	/// </summary>
	[HasSurrogateType(typeof(SummaryProxy))]
	public class AddinType : RemotableService, ISummary
	{
		private QueueResolver controller;
		private bool isAllTargets;
		private string uniqueID;
		private int dbID;
		private string name;
		private string configID;
		/// <summary>
		/// Serves as both the host list and the lock object; every read and write of it takes this
		/// lock.
		/// </summary>
		private List<Store> hosts=new List<Store>();
		
		/// <param name="isAllTargets">Means to include all hosts.</param>
		public AddinType (QueueResolver controller,bool isAllTargets,IServerTransport contractBase,string name,string uniqueID): base(contractBase,ViewTree.PublishGroup(73892),false)
		{
			this.controller=controller;
			this.IsAllTargets=isAllTargets;
			this.name=name;
			this.UniqueID=uniqueID;
			// Starts from the controller's default configuration; callers can replace it later
			// through ConfigurationID or SetConfigID.
			ConfigurationID=controller.DefaultConfigurationID;
			// In all-targets mode, the summary is seeded with the target host of every active
			// collector. It then listens to the controller's status event instead of each
			// collector's, which is why AllocateFile skips the per-collector StatusChanged
			// subscription in this mode.
			if (isAllTargets) {
				var activeTargets=this.controller.JoinMenuItem ();
				for (int i=0; i<activeTargets.Length; ++i) {
				var collector=activeTargets[i];
					var host=collector.TargetHost;
					AllocateFile (collector,host);
				}
				this.controller.CollectionStatusEvent+=UnregisterPlugin;
			}
		}
		
		public List<ISummaryItem> Hosts {
			get {
				lock (hosts) {
					// Returns a new list built under the lock, so callers can enumerate or change
					// it without affecting the tracked hosts.
					return hosts.Cast<ISummaryItem>().ToList();
				}
			}
			set {
				// The set of hosts changes only through AddHost, AllocateFile and the remove
				// methods.
				throw new InvalidOperationException();
			}
		}
		
		public bool IsAllTargets {
			get {
				return isAllTargets;
			}
			set {
				isAllTargets=value;
			}
		}

		public string UniqueID {
			get {
				return uniqueID;
			}
			set {
				uniqueID=value;
			}
		}

		public int DbID {
			get {
				return dbID;
			}
			set {
				dbID=value;
			}
		}

		public string Name {
			get {
				return name;
			}
			set {
				SetName(value);
			}
		}
		
		public void SetName(string newName) {
			// SummaryRenamed fires only on a real change, passing UniqueID and the new name; the
			// constructor writes the field directly and raises nothing.
			if (name!=newName) {
				name=newName;
				if (SummaryRenamed!=null) {
					SummaryRenamed(UniqueID,name);
				}
			}
		}

		/// <summary>
		/// The configuration to use for collectors that will be started.
		/// This does not connect to any collectors.
		/// </summary>
		public string ConfigurationID {
			get {
				return configID;
			}
			set {
				configID=value;
			}
		}

		public void SetConfigID(string configID) {
			ConfigurationID=configID;
		}

		public async Task SetConfigIDAsync(string configID) {
			// Only the property assignment runs on a thread-pool thread; it adds no other work.
			await Task.Run(()=>ConfigurationID=configID).ConfigureAwait(false);
		}
		
		
		

		public event AspectConverter TraceHopEvent;
		public event DiskFactory HostNameResolved;
		public event ProjectInvoker TargetHostChanged;
		public event ClientEventArgs SummaryChanged;
		public event DockingPaneConverter SummaryRenamed;
		public event DatabaseToken CollectorConfigurationChanged;
		public event EmulatorProvider CollectorStatusChanged;
		public event StreamDesigner CollectorTraceIntervalChanged;
		
		/// <summary>
		/// Maps the interface's ContractID to the base service's value in both directions.
		/// </summary>
		string ISummary.ContractID {
			get {
				return base.ContractID;
			}
			set {
				base.ContractID=value;
			}
		}
		
		/// <summary>
		/// Linear search for the exact collector and host pair; returns null when nothing matches.
		/// </summary>
		public Store NavigateControl(string collectorID,int hostID) {
			lock (hosts) {
				foreach (var item in hosts) {
					if (item.CollectorID==collectorID) {
						if (item.HostID==hostID) {
							return item;
						}
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Because this is async void, an exception could not reach the caller; failures are
		/// written to the trace output with their full details instead of being rethrown.
		/// </summary>
		public async void AddHost(string collectorID,int hostID) {
			try {
				var collector=await controller.GetCollectorByIDAsync(collectorID);
				// An unknown collector or host ends the call quietly, with nothing added and no
				// event raised.
				var host=collector!=null?collector.GetHost(hostID):null;
				if (host!=null) {
					AllocateFile(collector,host);
				}
			}
			catch (Exception ex) {
				System.Diagnostics.Trace.TraceError(ex.ToString());
			}
		}

		/// <summary>
		/// Adds nothing when either argument is null; dbID defaults to 0 when the caller does not
		/// know the database ID.
		/// </summary>
		public void AllocateFile(ICollector collector,IHost host,int dbID=0) {
			if (collector!=null && host!=null) {
				Store hostItem;
				bool firstForCollector;
				lock (hosts) {
					if (hosts.FirstOrDefault(delegate(Store sd) {
					                         if (sd.CollectorID==collector.CollectorID) {
					                         	return sd.HostID==host.HostID;
					                         }
					                         return false;
					                         })!=null) {
						
						return;//already
					}
					// Computed before the add, so it is true only when no host of this collector
					// was tracked yet. This keeps collector handlers from being attached more than
					// once.
					firstForCollector=!hosts.Any(delegate(Store sd) {
					                         return sd.CollectorID==collector.CollectorID;
					                         });
					hostItem=new Store();
					// The item is filled before it is added under the lock, so a second call for
					// the same collector and host returns early and readers of Hosts never see an
					// item with no collector or IDs.
					hostItem.HostEvents=collector.GetHostEvents(host.HostID);
					hostItem.Collector=collector;
					hostItem.CollectorID=collector.CollectorID;
					hostItem.HostID=host.HostID;
					hostItem.DbID=dbID;//if it is known
					hosts.Add(hostItem);
				}
				if (firstForCollector) {
					if (!IsAllTargets) {
						collector.StatusChanged+=UnregisterPlugin;
					}
					collector.TargetHostChanged+=FindAssistant;
					collector.ConfigurationChanged+=FindXmlFile;
					collector.TraceIntervalChanged+=DisableDatabase;
				}
				// Host-level handlers are attached for every newly added host, outside the lock.
				hostItem.HostEvents.HostNameChanged+=QuoteBookmark;
				hostItem.HostEvents.TraceHop+=UncheckPane;
				// Copies the event to a local so the null check and the call use the same
				// delegate.
				var summaryChanged=SummaryChanged;
				if (summaryChanged!=null) {
					var e=new PackageOptions();
					e.SummaryGuid=UniqueID;
					e.ChangeType=SummaryChangeType.HostAdded;
					e.CollectorID=collector.CollectorID;
					e.HostID=host.HostID;
					summaryChanged(e);
				}
			}
		}

		void FindXmlFile(IConfigurationChangedArgs args) {
			var collectorConfigurationChanged=CollectorConfigurationChanged;
			if (collectorConfigurationChanged==null){return;}
			collectorConfigurationChanged(args);
		}

		void DisableDatabase(ITraceIntervalChangedArgs args) {
			var collectorTraceIntervalChanged=CollectorTraceIntervalChanged;
			if (collectorTraceIntervalChanged==null){return;}
			collectorTraceIntervalChanged(args);
		}

		public override void Dispose() {
			controller.CollectionStatusEvent-=UnregisterPlugin;
			List<Store> move;
			lock (hosts) {
				// Takes a copy and empties the list under the lock, then detaches handlers without
				// holding it.
				move=hosts.ToList();
				hosts.Clear();
			}
			foreach (var item in move) {
				if (item!=null) {
					if (item.Collector!=null) {
						item.Collector.StatusChanged-=UnregisterPlugin;
						item.Collector.TargetHostChanged-=FindAssistant;
						item.Collector.ConfigurationChanged-=FindXmlFile;
						item.Collector.TraceIntervalChanged-=DisableDatabase;
					}
					if (item.HostEvents!=null) {
						item.HostEvents.HostNameChanged-=QuoteBookmark;
						item.HostEvents.TraceHop-=UncheckPane;
					}
				}
			}
			base.Dispose();
		}
		
		void UncheckPane(ITraceEventArgs args) {
			var traceHop=TraceHopEvent;
			if (traceHop==null){return;}
			traceHop(args);
		}

		void QuoteBookmark(IHostNameResolutionArgs nameResolved) {
			if (HostNameResolved!=null) {HostNameResolved(nameResolved);}
		}

		/// <summary>
		/// On Closed, every host of the collector is removed through ClearMenuItem and
		/// CollectorStatusChanged is not raised. On Paused or Started, hosts stay, one change event
		/// is raised per host, and then the status is forwarded. Any other action is ignored.
		/// </summary>
		void UnregisterPlugin(ICollectorStatusEventArgs args) {
			if (args.Action==CollectorAction.Closed) {
				List<Store> trash;
				lock (hosts) {
					trash=hosts.Where(delegate(Store host) {
					                  return host.CollectorID==args.CollectorID;
					                  }).ToList();
				}
				foreach (var item in trash) {
					if (item.CollectorID==args.CollectorID) {
						ClearMenuItem(item);
					}
				}
			} else {
				if (args.Action==CollectorAction.Paused) {
					List<Store> toRemove;
					lock (hosts) {
						toRemove=hosts.Where(delegate(Store item) {
						                     return item.CollectorID==args.CollectorID;
						                     }).ToList();
					}
					foreach (var collector in toRemove) {
						CloseComponent(SummaryChangeType.CollectorPaused,collector);
					}
					if (CollectorStatusChanged!=null) {
						CollectorStatusChanged(args);
					}
				} else if (args.Action==CollectorAction.Started) {
					// In all-targets mode the started collector's target host is added first, so
					// it is included in the CollectorStarted notifications below.
					if (IsAllTargets) {
						var collector=this.controller.GetCollectorByID(args.CollectorID);
						if (collector!=null) {
							AllocateFile(collector,collector.TargetHost);
						}
					}
					List<Store> toRemove;
					lock (hosts) {
						toRemove=hosts.Where(delegate(Store item) {
						                     return item.CollectorID==args.CollectorID;
						                     }).ToList();
					}
					foreach (var collector in toRemove) {
						CloseComponent(SummaryChangeType.CollectorStarted,collector);
					}
					if (CollectorStatusChanged!=null) {
						CollectorStatusChanged(args);
					}
				}
			}
		}

		void FindAssistant(ITargetHostChangedArgs newArgs) {
			if (TargetHostChanged!=null) {TargetHostChanged(newArgs);}
		}

		/// <summary>
		/// Raises a SummaryChanged of the given type for one item and leaves the host list
		/// unchanged.
		/// </summary>
		void CloseComponent(SummaryChangeType type, ISummaryItem item) {
			var notify=SummaryChanged;
			if (notify!=null) {
				var e=new PackageOptions();
				e.ChangeType=type;
				e.CollectorID=item.CollectorID;
				e.HostID=item.HostID;
				e.SummaryGuid=UniqueID;
				notify(e);
			}
		}
		
		public void RemoveAllHostsFromSession(string sessionID) {
			// Resolves the session to a collector; an unknown session changes nothing. Otherwise
			// every host of that collector is removed.
			var cont=controller.ViewLine(sessionID);
			if (cont!=null) {
				List<Store> items;
				lock (hosts) {
					items=hosts.Where(delegate(Store host) {
					                  return host.CollectorID==cont.CollectorID;
					                  }).ToList();
				}
				foreach (var item in items) {
					ClearMenuItem(item);
				}
			}
		}

		public void RemoveHost(string collectorID,int hostID) {
			Store search;
			lock (hosts) {
				search=hosts.FirstOrDefault(delegate(Store host) {
				                            if (host.CollectorID==collectorID) {
				                            	return host.HostID==hostID;
				                            }
				                            return false;
				                            });
			}
			// A pair that is not tracked raises nothing.
			if (search!=null) {
				ClearMenuItem(search);
			}
		}

		/// <summary>
		/// Example: collector A has hosts 1 and 2. Removing host 1 leaves host 2, so
		/// collectorRemains is true and the collector handlers stay attached. Removing host 2
		/// afterwards finds none left and detaches them.
		/// </summary>
		void ClearMenuItem(ISummaryItem search) {
			lock (hosts) {
				hosts.RemoveAll(delegate(Store item) {
				           	return item.CollectorID==search.CollectorID
				           && item.HostID==search.HostID;
				           }
				           );
			}
			bool collectorRemains;
			lock (hosts) {
				collectorRemains=hosts.Any(delegate(Store item) {
				                 return item.CollectorID==search.CollectorID;
				                 });
			}
			// Host handlers are detached from the events the controller returns now, not from the
			// object stored in the item. Collector-level handlers are detached once no host of
			// that collector remains.
			var collector=this.controller.EnableReference(search.CollectorID);
			if (collector!=null && !collectorRemains) {
				collector.StatusChanged-=UnregisterPlugin;
				collector.TargetHostChanged-=FindAssistant;
				collector.ConfigurationChanged-=FindXmlFile;
				collector.TraceIntervalChanged-=DisableDatabase;
			}
			// When the controller no longer returns the collector, the host handlers are not
			// detached here. The HostRemoved event is still raised.
			var currentHost=collector!=null?collector.GetHostEvents(search.HostID):null;
			if (currentHost!=null) {
				currentHost.HostNameChanged-=QuoteBookmark;
				currentHost.TraceHop-=UncheckPane;
			}
			if (SummaryChanged!=null) {
				var e=new PackageOptions();
				e.ChangeType=SummaryChangeType.HostRemoved;
				e.CollectorID=search.CollectorID;
				e.HostID=search.HostID;
				e.SummaryGuid=UniqueID;
				SummaryChanged(e);
			}
		}
		
		/// <summary>
		/// True if any tracked collector's library info requires aggregating the entire data set;
		/// false when no hosts are tracked. The check runs inside the lock.
		/// </summary>
		public bool AnyRequireEntireDataAggregation() {
			lock (hosts) {
				return hosts.Any(delegate(Store items) {
				                 return QueueResolver.GetCollectorLibInfo(items.Collector).EntireDataAggregationRequired;
				                 });
			}
		}

	}
}
