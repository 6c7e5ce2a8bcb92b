/*
 * Keeps a thread-safe registry of hosts keyed by integer ID, with every access locked on the
 * dictionary. Hosts enter through the constructor's empty host at ID 0, AddHostWithKnownID,
 * SetTargetHost or GetOrAddHost, and the last of these assigns the next free ID. Every change
 * stamps the host with a fresh update number inside the lock and raises events after the lock is
 * released. GetHostsAfterUpdateNumber uses those numbers so callers can fetch only the hosts
 * changed since the number they last saw.
 */
namespace Seldevel.Model
{
	using CoreLib;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Threading;

	public class Hosts
	{
		/// <summary>
		/// Raised directly by the name and alias setters, and also by forwarding each registered
		/// host's QuoteDrive event through HandleHostNameChanged.
		/// </summary>
		public event DiskFactory HostNameChanged;
		public event Action<ViewScope> HostCreated;
		public event RegistrySerializer HostUpdated;

		/// <summary>
		/// Starts at 1 because the constructor places the empty host at ID 0; LastHostID reports
		/// one less than this.
		/// </summary>
		private int _nextHostID = 1;
		/// <summary>
		/// Shared counter behind update numbers; incremented by GetNextNumberNumber and raised by
		/// AddHostWithKnownID when an added host carries a higher number.
		/// </summary>
		private long _lastUpdateNumber;
		private Dictionary<int, ViewScope> _hostDict = new Dictionary<int, ViewScope>();

		public Hosts()
		{
			// AddHostWithKnownID throws when Rescan is false, so construction depends on this
			// empty host passing that check.
			EmptyHost = new ViewScope(null, IPAddress.None, null);
			EmptyHost.HostID = 0;
			AddHostWithKnownID(EmptyHost);
		}

		public int LastHostID
		{
			get { return _nextHostID - 1; }
		}

		public long LastUpdateNumber
		{
			get { return _lastUpdateNumber; }
		}

		/// <summary>
		/// Interlocked makes numbers distinct even for callers outside the lock; on a fresh
		/// instance the first call returns 1.
		/// </summary>
		public long GetNextNumberNumber()
		{
			return Interlocked.Increment(ref _lastUpdateNumber);
		}

		public int Count
		{
			get
			{
				lock (_hostDict)
				{
					return _hostDict.Count;
				}
			}
		}

		public ViewScope EmptyHost
		{
			get; private set;
		}

		public ViewScope TargetHost
		{
			get; private set;
		}

		public bool ContainsHostWithId(ViewScope host)
		{
			return ContainsHostWithId(host.HostID);
		}

		public bool ContainsHostWithId(int hostID)
		{
			lock (_hostDict)
			{
				return _hostDict.ContainsKey(hostID);
			}
		}

		public ViewScope FindHostByIP(IPAddress ip)
		{
			lock (_hostDict)
			{
				return _hostDict.Values.FirstOrDefault(h => h.IPAddress.Equals(ip));
			}
		}

		/// <summary>
		/// Picks the lowest-ID host whose NavigateControl accepts the address and that is not in
		/// excludedCandidates, compared by reference, or null if none.
		/// </summary>
		public ViewScope GetHost(IPAddress ipAddress, IEnumerable<ViewScope> excludedCandidates = null)
		{
			lock (_hostDict)
			{
				return _hostDict.Values
					.Where(h => h.NavigateControl(ipAddress) && (excludedCandidates is null || excludedCandidates.All(b => h != b)))
					.OrderBy(h => h.HostID)
					.FirstOrDefault();
			}
		}

		public ViewScope GetHostByHostID(int hostID)
		{
			lock (_hostDict)
			{
				ViewScope res = null;
				_hostDict.TryGetValue(hostID, out res);

				return res;
			}
		}

		/// <summary>
		/// Both bounds are inclusive; for example, 3 to 5 returns whichever of hosts 3, 4 and 5
		/// exist, sorted by ID.
		/// </summary>
		public ViewScope[] GetHostsByHostIDRange(long startHostID, long endHostID)
		{
			List<ViewScope> res = new List<ViewScope>();
			lock (_hostDict)
			{
				foreach (var kvp in _hostDict)
				{
					if (kvp.Key >= startHostID)
					{
						if (kvp.Key <= endHostID)
						{
							res.Add(kvp.Value);
						}
					}
				}
			}

			return res.OrderBy(h => h.HostID).ToArray();
		}

		/// <summary>
		/// Lazy iterator: results follow the order of hostIDs and skip unknown IDs, and the lock is
		/// held from the first MoveNext until enumeration ends.
		/// </summary>
		public IEnumerable<ViewScope> GetHostsByHostIDs(int[] hostIDs)
		{
			lock (_hostDict)
			{
				foreach (int hostID in hostIDs)
				{
					if (_hostDict.TryGetValue(hostID, out ViewScope host))
					{
						yield return host;
					}
				}
			}
		}

		/// <summary>
		/// Resolution is skipped when the global check on the address returns true; otherwise it
		/// runs on the thread pool without being awaited, and a fault, cancellation or null or
		/// empty result stores "&lt;unknown&gt;".
		/// </summary>
		public void BeginResolveDnsName(FormEventArgs dnsResolver, ViewScope host)
		{
			if (!global::Utils.ConfigTypeSymbolDictionary.PublishGroup(host.IPAddress))
			{
				_ = System.Threading.Tasks.Task.Run(() => dnsResolver.PublishGroup(host.IPAddress, false)?.FirstOrDefault())
					.ContinueWith(t =>
					{
						var dnsName = "<unknown>";
						if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
						{
							if (!string.IsNullOrEmpty(t.Result))
							{
								dnsName = t.Result;
							}
						}

						SetDnsHostName(host, dnsName);
					});
			}
		}

		private void HandleHostNameChanged(IHostNameResolutionArgs args)
		{
			HostNameChanged?.Invoke(args);
		}

		public ViewScope[] GetHostsCopy()
		{
			lock (_hostDict)
			{
				return _hostDict.Values.ToArray();
			}
		}

		public ViewScope GetByDbID(int dbID)
		{
			lock (_hostDict)
			{
				return _hostDict.Values.FirstOrDefault(h => h.DbID == dbID);
			}
		}

		public int[] GetHostDbIDs()
		{
			lock (_hostDict)
			{
				return _hostDict.Select(h => h.Value.DbID).ToArray();
			}
		}

		/// <summary>
		/// The upper bound is read before locking, so hosts stamped by concurrent updates after
		/// that point wait for the next call; with updateNumber 10 and a snapshot of 14, hosts
		/// numbered 11 to 14 are returned in ascending order.
		/// </summary>
		public ViewScope[] GetHostsAfterUpdateNumber(long updateNumber)
		{
			var lastUpdateNumber = LastUpdateNumber;
			List<ViewScope> res = new List<ViewScope>();
			lock (_hostDict)
			{
				foreach (var kvp in _hostDict)
				{
					var host = kvp.Value;
					if (host.UpdateNumber > updateNumber
						&& host.UpdateNumber <= lastUpdateNumber)
					{
						res.Add(host);
					}
				}
			}

			return res.OrderBy(h => h.UpdateNumber).ToArray();
		}

		public string[] ToText()
		{
			var hostTextList = new List<string>();
			lock (_hostDict)
			{
				foreach (var host in _hostDict.Values)
				{
					hostTextList.Add(string.Format("H{0}", host.ToText()));
				}
			}

			return hostTextList.ToArray();
		}

		/// <summary>
		/// The old empty host is found by reference and removed, and the replacement is added under
		/// its own HostID; Add throws if another host already holds that ID.
		/// </summary>
		public void ReplaceEmptyHost(ViewScope emptyHost)
		{
			if (!emptyHost.IsEmpty())
			{
				throw new ArgumentException(@"emptyHost must be empty");
			}

			lock (_hostDict)
			{
				var key = _hostDict.First(h => h.Value == EmptyHost).Key;
				_hostDict.Remove(key);
				_hostDict.Add(emptyHost.HostID, emptyHost);
				EmptyHost = emptyHost;
			}
		}

		/// <summary>
		/// Can succeed only once and needs Rescan true. It moves the name handler from any other
		/// instance holding the same ID, raises _nextHostID past the ID and stamps UpdateNumber
		/// only if it is 0.
		/// </summary>
		public void SetTargetHost(ViewScope targetHost)
		{
			if (TargetHost != null)
			{
				throw new Exception(@"To replace TargetHost, call ReplaceTargetHost(ViewScope targetHost)");
			}

			if (!targetHost.Rescan)
			{
				throw new ArgumentException(@"Please set target host using a Target Definition");
			}

			lock (_hostDict)
			{
				if (!_hostDict.TryGetValue(targetHost.HostID, out ViewScope exsitingHost))
				{
					targetHost.QuoteDrive += HandleHostNameChanged;
					_hostDict[targetHost.HostID] = targetHost;
				}
				else
				{
					if (exsitingHost != targetHost)
					{
						exsitingHost.QuoteDrive -= HandleHostNameChanged;
						targetHost.QuoteDrive += HandleHostNameChanged;
						_hostDict[targetHost.HostID] = targetHost;
					}
				}

				if (_nextHostID <= targetHost.HostID)
				{
					_nextHostID = targetHost.HostID + 1;
				}

				if (targetHost.UpdateNumber == 0)
				{
					targetHost.UpdateNumber = GetNextNumberNumber();
				}
			}

			TargetHost = targetHost;
		}

		/// <summary>
		/// A host whose ID is already present is silently ignored. HostCreated fires outside the
		/// lock, and removing the handler before adding it keeps it subscribed once.
		/// </summary>
		public void AddHostWithKnownID(ViewScope host)
		{
			if (!host.Rescan)
			{
				throw new Exception(string.Format("Ignoring non-resolvable {0}", host.ToString()));
			}

			if (!_hostDict.ContainsKey(host.HostID))
			{
				lock (_hostDict)
				{
					_hostDict.Add(host.HostID, host);
					if (_nextHostID <= host.HostID)
					{
						_nextHostID = host.HostID + 1;
					}

					if (_lastUpdateNumber < host.UpdateNumber)
					{
						_lastUpdateNumber = host.UpdateNumber;
					}
				}

				HostCreated?.Invoke(host);
				host.QuoteDrive -= HandleHostNameChanged;
				host.QuoteDrive += HandleHostNameChanged;
			}
		}

		/// <summary>
		/// Lookup and creation share one lock so two callers cannot both create a host for the same
		/// address.
		/// </summary>
		public ViewScope GetOrAddHost(FormEventArgs dnsResolver, string hostName, IPAddress ipAddress, string alias = null, IEnumerable<ViewScope> excludedCandidates = null)
		{
			ViewScope host;
			bool isNew = false;
			lock (_hostDict)
			{
				host = _hostDict.Values
					.Where(h => h.NavigateControl(ipAddress) && (excludedCandidates is null || excludedCandidates.All(b => h != b)))
					.OrderBy(h => h.HostID)
					.FirstOrDefault();

				isNew = host is null;
				if (host is null)
				{
					host = new ViewScope(hostName, ipAddress, alias);
					host.QuoteDrive += HandleHostNameChanged;
					// Skips IDs taken by known-ID adds: with _nextHostID at 5 and IDs 5 and 6
					// present, the host gets 7 and the counter becomes 8.
					while (_hostDict.ContainsKey(_nextHostID))
					{
						_nextHostID++;
					}

					host.HostID = _nextHostID;
					host.UpdateNumber = GetNextNumberNumber();
					_nextHostID++;
					_hostDict.Add(host.HostID, host);
				}
			}

			// Runs for existing hosts too, whenever the caller passes no name.
			if (string.IsNullOrEmpty(hostName))
			{
				BeginResolveDnsName(dnsResolver, host);
			}

			if (isNew)
			{
				HostCreated?.Invoke(host);
			}

			return host;
		}

		/// <summary>
		/// Null becomes empty, and nothing happens unless EditorStack.PublishGroup on the old and
		/// new names returns true.
		/// </summary>
		public void SetDnsHostName(ViewScope host, string dnsHostName)
		{
			dnsHostName = dnsHostName ?? string.Empty;
			if (EditorStack.PublishGroup(host.HostName, dnsHostName))
			{
				long updateNumber;
				lock (_hostDict)
				{
					updateNumber = GetNextNumberNumber();
					// Name and number are written together under the lock so
					// GetHostsAfterUpdateNumber never sees one without the other.
					host.HostName = dnsHostName;
					host.UpdateNumber = updateNumber;
				}

				HostNameChanged?.Invoke(new MenuItemOptions(host));
				HostUpdated?.Invoke(host, updateNumber);
			}
		}

		public void SetAliasName(ViewScope host, string aliasName)
		{
			aliasName = aliasName ?? string.Empty;
			if (EditorStack.PublishGroup(host.AliasName, aliasName))
			{
				long updateNumber;
				lock (_hostDict)
				{
					updateNumber = GetNextNumberNumber();
					host.AliasName = aliasName;
					host.UpdateNumber = updateNumber;
				}

				HostNameChanged?.Invoke(new MenuItemOptions(host));
				HostUpdated?.Invoke(host, updateNumber);
			}
		}

		/// <summary>
		/// Restricted to TargetHost; raises HostUpdated but not HostNameChanged.
		/// </summary>
		public void SetIPAddress(ViewScope host, IPAddress ip)
		{
			if (host != TargetHost)
			{
				throw new Exception(@"Setting the IP address can only be done for the TargetHost");
			}

			if (!host.IPAddress.Equals(ip))
			{
				long updateNumber;
				lock (_hostDict)
				{
					updateNumber = GetNextNumberNumber();
					host.IPAddress = ip;
					host.UpdateNumber = updateNumber;
				}

				HostUpdated?.Invoke(host, updateNumber);
			}
		}
	}
}
