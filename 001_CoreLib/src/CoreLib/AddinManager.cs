/*
 * Keeps one CommandDictionary graph per IHost in dictTimeGraphs, plus workersList, which maps a
 * key built from collector ID and host ID back to the host so trace events can find their graph.
 * FormatImage creates a graph or highlights an existing one. CreateAddinTimeGraphVM wires the
 * graph's events back into this manager and raises QuoteDrive. GenerateServer disposes and removes
 * a graph, then raises QuoteDrive with TimegraphAdded false. ClearIcon and IncreasePlugin copy a
 * view time and period to every graph, guarded by inProcessViewMoved. ListDevice feeds trace
 * events in, and CloseComponent supplies each graph's latency scale.
 */
using Utils;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
namespace CoreLib
{
	public class AddinManager
	{
		public delegate void FileLayout(DateTime ViewLeftTime, DateTime ViewRightTime);
		public delegate void StoreTree(DateTime ViewLeftTime, DateTime ViewRightTime);
		public delegate int TextFileStream(IHost host, string collectorID);
		/// <summary>
		/// Returns the HopNumber for a host and collector; when unset, new graphs get 0 and
		/// existing graphs keep their numbers.
		/// </summary>
		public TextFileStream lv;
		/// <summary>
		/// Holds an entry only for hosts whose graph was actually added to dictTimeGraphs;
		/// GenerateServer removes it using the graph's Key.
		/// </summary>
		private ConcurrentDictionary<string, IHost> workersList = new ConcurrentDictionary<string, IHost>();
		private ConcurrentDictionary<IHost, CommandDictionary> dictTimeGraphs = new ConcurrentDictionary<IHost, CommandDictionary>();
		/// <summary>
		/// Passed to every graph in EnableVector, so all graphs share one cache; SetContextMenu
		/// clears it by setting a new span.
		/// </summary>
		private MenuScope ErrorMenuScope = new MenuScope();
		private XmlFileScope settings;
		private IPingServer server;
		private bool _ForSummary;
		/// <summary>
		/// Blocks re-entry: ClearIcon and IncreasePlugin return at once if a view update is already
		/// running.
		/// </summary>
		private bool inProcessViewMoved = false;
		private LicenseStatusMode _EffectiveMode;
		/// <summary>
		/// Last scale chosen in the shared auto-scale mode of CloseComponent; a change triggers a
		/// refresh of the other graphs.
		/// </summary>
		private float lastMaxLatency;
		public event FileLayout PublishGroup;
		public event Action<StoreFactory> QuoteDrive;
		public event StoreTree NavigateControl;
		public event FileConverter AllocateFile;
		public event Action<string, int> FindXmlFile;
		public event Action DisableDatabase;
		public AddinManager(IPingServer server, XmlFileScope settings, bool forSummary, LicenseStatusMode mode)
		{
			this.server = server;
			this.settings = settings;
			ForSummary = forSummary;
			EffectiveMode = mode;
		}
		public int Count => dictTimeGraphs.Count;
		public bool ForSummary
		{
			get { return _ForSummary; }
			private set { _ForSummary = value; }
		}
		public LicenseStatusMode EffectiveMode
		{
			get { return _EffectiveMode; }
			private set { _EffectiveMode = value; }
		}
		public void UncheckPane()
		{
			using IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
				current.Value.SelectMenuItem();
			}
		}
		public void QuoteBookmark()
		{
			UnregisterPlugin();
		}
		/// <summary>
		/// Disposes every graph and then empties the map; unlike GenerateServer, it raises no
		/// QuoteDrive event and leaves workersList as it is.
		/// </summary>
		public void UnregisterPlugin()
		{
			using (IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
					current.Value.Dispose();
				}
			}
			dictTimeGraphs.Clear();
		}
		/// <summary>
		/// Defaults to 0, and then the per-graph height checks in CreateAddinTimeGraphVM compare 0
		/// against the hide heights.
		/// </summary>
		public Func<int> GetControlHeight { get; set; } = () => 0;


		public Func<int> GetHeightFromSettings { get; set; } = () => 0;


		private CommandDictionary CreateAddinTimeGraphVM(IHost host, string collectorID)
		{
			CommandDictionary timeGraphVM = new CommandDictionary();
			// The lambda reads dictTimeGraphs.Count each time it runs, so the result changes as
			// graphs are added or removed. For example, height 600 with 2 graphs gives the integer
			// 600 / 3 = 200, and jitter is shown only if 200 >= JitterHideHeight.
			timeGraphVM.IsJitterEnabled = () => EffectiveMode == LicenseStatusMode.Professional && settings.DisplaySettings.ShowJitterGraphs && GetControlHeight() / (dictTimeGraphs.Count + 1) >= settings.DisplaySettings.JitterHideHeight;
			timeGraphVM.IsRouteGraphEnabled = () => EffectiveMode == LicenseStatusMode.Professional && settings.DisplaySettings.ShowRouteGraph && GetControlHeight() / (dictTimeGraphs.Count + 1) >= settings.DisplaySettings.RouteHideHeight && !ForSummary;
			timeGraphVM.nl = CloseComponent;
			// An unknown collector returns null before any events are wired or the graph is
			// stored, so FormatImage returns null too.
			ICollector collector = server.GetCollectorByID(collectorID);
			if (collector == null)
			{
				return null;
			}
			timeGraphVM.EnableVector(collector, host, ErrorMenuScope, settings.ColumnQueue, EffectiveMode);
			int num = lv?.Invoke(host, collectorID) ?? 0;
			timeGraphVM.PublishGroup += HandleException;
			timeGraphVM.HopNumber = num;
			timeGraphVM.FindXmlFile += SetContextMenu;
			timeGraphVM.CloseComponent += RemoveTimeGraph;
			timeGraphVM.NavigateControl += delegate
			{
				FindXmlFile?.Invoke(timeGraphVM.Collector.CollectorID, timeGraphVM.Host.HostID);
			};
			// Recomputes HopNumber for every existing graph. A result of 0 keeps the old number.
			// An exception from one graph is reported through AllocateFile, and the loop moves on
			// to the next graph.
			if (lv != null)
			{
				using IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator();
				while (enumerator.MoveNext())
				{
					KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
					try
					{
						int num2 = lv(current.Key, (current.Value?.Collector)?.CollectorID ?? "");
						if (num2 != 0)
						{
							current.Value.HopNumber = num2;
						}
					}
					catch (Exception e)
					{
						AllocateFile?.Invoke(e);
					}
				}
			}
			// TryAdd fails when the host already has a graph, and then no workersList entry is
			// made.
			if (dictTimeGraphs.TryAdd(host, timeGraphVM))
			{
				workersList.TryAdd(CommandDictionary.FreeSelection(collectorID, host.HostID), host);
			}
			QuoteDrive?.Invoke(new StoreFactory
			{
				NewTimeGraphVM = timeGraphVM,
				CollectorID = collectorID,
				HostID = host.HostID,
				TimegraphAdded = true
			});
			return timeGraphVM;
		}
		/// <summary>
		/// Picks a latency scale in one of three ways. When ScaleSampleTimesMS is -2 and this is
		/// not a summary, all graphs share one scale: the MaxLatency of the graph with the highest
		/// HopNumber that has a positive latency. For example, HopNumbers 5 (latency 0) and 3
		/// (latency 42) give 42. A positive ScaleSampleTimesMS is used as a fixed scale. Otherwise
		/// the graph uses its own MaxLatency. Every mode falls back to 10 when no latency is
		/// positive.
		/// </summary>
		public float CloseComponent(CommandDictionary tgvm)
		{
			if (settings != null && settings.DisplaySettings.ScaleSampleTimesMS == -2 && !ForSummary)
			{
				float num = 0f;
				using (IEnumerator<CommandDictionary> enumerator = dictTimeGraphs.Values.OrderByDescending((CommandDictionary gvm) => gvm.HopNumber).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						CommandDictionary current = enumerator.Current;
						if (current.MaxLatency > 0f)
						{
							num = current.MaxLatency;
							break;
						}
					}
				}
				if (num <= 0f)
				{
					num = 10f;
				}
				// Only a changed shared scale refreshes the other graphs; the graph that asked,
				// tgvm, is excluded from the refresh.
				if (lastMaxLatency != num)
				{
					lastMaxLatency = num;
					using IEnumerator<CommandDictionary> enumerator = (from gvm in dictTimeGraphs.Values
						where gvm != tgvm
						orderby gvm.HopNumber descending
						select gvm).GetEnumerator();
					while (enumerator.MoveNext())
					{
						enumerator.Current.SaveTextFile();
					}
				}
				return num;
			}
			if (settings != null && settings.DisplaySettings.ScaleSampleTimesMS > 0)
			{
				return settings.DisplaySettings.ScaleSampleTimesMS;
			}
			float maxLatency = tgvm.MaxLatency;
			return (maxLatency > 0f) ? maxLatency : 10f;
		}
		/// <summary>
		/// Handles a graph's CloseComponent event by removing that graph through the normal removal
		/// path.
		/// </summary>
		private void RemoveTimeGraph(CommandDictionary tgvm)
		{
			GenerateServer(tgvm.Host);
		}
		private void HandleException(Exception e)
		{
			AllocateFile?.Invoke(e);
		}
		public void IncreasePlugin(TimeSpan tspan)
		{
			if (inProcessViewMoved)
			{
				return;
			}
			inProcessViewMoved = true;
			try
			{
				using IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator();
				while (enumerator.MoveNext())
				{
					KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
					current.Value.ViewPeriod = tspan;
				}
			}
			finally
			{
				inProcessViewMoved = false;
			}
		}
		public void ResolveBitmap()
		{
			using IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
				current.Value.ClearIcon();
			}
		}
		public void ClearIcon(CommandDictionary tgvm, DateTime ViewRightTime)
		{
			ClearIcon(tgvm, ViewRightTime, TimeSpan.Zero);
		}
		/// <summary>
		/// Moves every graph to a new right time and period and then raises PublishGroup. The
		/// settings are written before the loop, and outside the try block.
		/// </summary>
		public void ClearIcon(CommandDictionary tgvm, DateTime cloneViewRightTimeToUse, TimeSpan cloneViewPeriodToUse)
		{
			if (inProcessViewMoved)
			{
				return;
			}
			inProcessViewMoved = true;
			// The right time is stored in settings only when live scrolling is off; the period is
			// always stored.
			if (!settings.ColumnQueue.IsLiveScrolling)
			{
				settings.ColumnQueue.TimeGraphRightTime = cloneViewRightTimeToUse;
			}
			settings.ColumnQueue.TimeGraphPeriod = cloneViewPeriodToUse;
			try
			{
				using (IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
						// In live mode each graph jumps to its own newest sample, or to the
						// requested time if it has none. Otherwise a request past the graph's
						// newest sample is clamped to that sample: a request for 12:05 on a graph
						// whose newest sample is 12:00 shows 12:00.
						if (settings.ColumnQueue.IsLiveScrolling)
						{
							current.Value.ViewRightTime = ((current.Value.MostRecentTime != DateTime.MinValue) ? current.Value.MostRecentTime : cloneViewRightTimeToUse);
						}
						else if (cloneViewRightTimeToUse > current.Value.MostRecentTime && current.Value.MostRecentTime != DateTime.MinValue)
						{
							current.Value.ViewRightTime = current.Value.MostRecentTime;
						}
						else
						{
							current.Value.ViewRightTime = cloneViewRightTimeToUse;
						}
						// A zero period means the first graph's current period is kept, and that
						// period is then applied to every remaining graph.
						if (cloneViewPeriodToUse == TimeSpan.Zero)
						{
							cloneViewPeriodToUse = current.Value.ViewPeriod;
						}
						current.Value.ViewPeriod = cloneViewPeriodToUse;
					}
				}
				// The published range uses the requested time, not each graph's clamped right
				// time.
				PublishGroup?.Invoke(cloneViewRightTimeToUse - cloneViewPeriodToUse, cloneViewRightTimeToUse);
			}
			finally
			{
				inProcessViewMoved = false;
			}
		}
		/// <summary>
		/// Handles a graph's FindXmlFile event. Live scrolling is switched on only when the graph's
		/// right edge sits exactly on its newest sample, and only when both times are set.
		/// </summary>
		private void SetContextMenu(CommandDictionary tgvm, DateTime cloneMouseTime, TimeSpan time)
		{
			if (tgvm.MostRecentTime != DateTime.MinValue && tgvm.ViewRightTime != DateTime.MinValue)
			{
				settings.ColumnQueue.IsLiveScrolling = tgvm.ViewRightTime == tgvm.MostRecentTime;
			}
			ErrorMenuScope.ForTimeSpan = time;
			ClearIcon(tgvm, cloneMouseTime, time);
		}
		private IHost GetHost(string collectorID, int hostID)
		{
			string key = CommandDictionary.FreeSelection(collectorID, hostID);
			IHost value = null;
			workersList.TryGetValue(key, out value);
			return value;
		}
		/// <summary>
		/// Toggles a host's graph: removes it if one exists, otherwise tries to create it.
		/// </summary>
		public void SaveTextFile(IHost host, string collectorID)
		{
			if (dictTimeGraphs.ContainsKey(host))
			{
				GenerateServer(host);
			}
			else
			{
				FormatImage(host, collectorID);
			}
		}
		/// <summary>
		/// An existing graph is highlighted and returned; a new one is created only if
		/// CanShowTimegraph allows it.
		/// </summary>
		public CommandDictionary FormatImage(IHost host, string collectorID)
		{
			if (dictTimeGraphs.TryGetValue(host, out var value))
			{
				value.IsHighlighted = true;
				return value;
			}
			if (CanShowTimegraph(host, collectorID))
			{
				return CreateAddinTimeGraphVM(host, collectorID);
			}
			return null;
		}
		public IconQueue CanShowTimegraph { get; set; } = (host, collectorID) => true;
		/// <summary>
		/// Returns whichever graph enumerates first (ConcurrentDictionary has no defined order), or
		/// null when there are none.
		/// </summary>
		public CommandDictionary FreeSelection()
		{
			using (IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
					return current.Value;
				}
			}
			return null;
		}
		public CommandDictionary GenerateEditor(IHost host)
		{
			if (!dictTimeGraphs.TryGetValue(host, out var value))
			{
				return null;
			}
			return value;
		}
		/// <summary>
		/// When nothing matches, FirstOrDefault yields a default pair whose Value is null, so the
		/// method returns null.
		/// </summary>
		public CommandDictionary GenerateEditor(int hostID, string collectorID)
		{
			return (from kvp in dictTimeGraphs
				where kvp.Value.Host.HostID == hostID && kvp.Value.Collector.CollectorID == collectorID
				select kvp).FirstOrDefault().Value;
		}
		public bool EnableVector(IHost host)
		{
			if (host == null)
			{
				return false;
			}
			return dictTimeGraphs.ContainsKey(host);
		}
		public bool EnableVector(int hostID, string collectorID)
		{
			return (from kvp in dictTimeGraphs
				where kvp.Value.Host.HostID == hostID && kvp.Value.Collector.CollectorID == collectorID
				select kvp).Any();
		}
		/// <summary>
		/// Matches on the key's HostID. When nothing matches, the default pair has a null Key and
		/// nothing is removed.
		/// </summary>
		public void GenerateServer(int hostID, string collectorID)
		{
			KeyValuePair<IHost, CommandDictionary> keyValuePair = (from kvp in dictTimeGraphs
				where kvp.Key.HostID == hostID && kvp.Value.Collector.CollectorID == collectorID
				select kvp).FirstOrDefault();
			if (keyValuePair.Key != null)
			{
				GenerateServer(keyValuePair.Key);
			}
		}
		/// <summary>
		/// Disposes the graph before removing it, and then announces the removal with
		/// TimegraphAdded false.
		/// </summary>
		public void GenerateServer(IHost host)
		{
			if (dictTimeGraphs.ContainsKey(host))
			{
				dictTimeGraphs[host].Dispose();
				dictTimeGraphs.TryRemove(host, out var value);
				workersList.TryRemove(value.Key, out var _);
				QuoteDrive?.Invoke(new StoreFactory
				{
					TimegraphAdded = false,
					HostID = host.HostID,
					CollectorID = value.Collector.CollectorID
				});
			}
		}
		public List<IHost> DisposeProcess()
		{
			List<IHost> list = new List<IHost>();
			using (IEnumerator<KeyValuePair<IHost, CommandDictionary>> enumerator = dictTimeGraphs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<IHost, CommandDictionary> current = enumerator.Current;
					list.Add(current.Value.Host);
				}
			}
			return list;
		}
		public ICollection<CommandDictionary> DeleteBitmap()
		{
			return dictTimeGraphs.Values;
		}
		public bool HasTimeGraphs => dictTimeGraphs.Count > 0;
		/// <summary>
		/// Routes a trace event to its graph through workersList and returns quietly when the host
		/// or graph is unknown.
		/// </summary>
		public void ListDevice(ITraceEventArgs e, bool isScrolling = true)
		{
			CommandDictionary value;
			IHost host = GetHost(e.CollectorID, e.HostID);
			if (host == null || !dictTimeGraphs.TryGetValue(host, out value))
			{
				return;
			}
			if (isScrolling && settings.ColumnQueue.IsLiveScrolling)
			{
				// An event's HopNumber seeds the graph only while the graph has none; newer events
				// overwrite it below.
				if (value.HopNumber == 0)
				{
					value.HopNumber = e.HopNumber;
				}
				bool flag = value.FindPartition(Utils.SelectionContextSymbolDictionary.QuoteDrive(e.TraceDate, value.TicksPerPoint - e.TraceInterval.Ticks));
				// A newer event becomes the graph's newest sample, scrolls the view to it, raises
				// NavigateControl and ends here.
				if (e.TraceDate > value.MostRecentTime)
				{
					value.HopNumber = e.HopNumber;
					value.MostRecentTime = e.TraceDate;
					value.ViewRightTime = value.MostRecentTime;
					NavigateControl?.Invoke(value.ViewLeftTime, value.ViewRightTime);
					return;
				}
				// An older event that FindPartition accepts redraws the view instead.
				if (flag)
				{
					value.ProcessView();
					return;
				}
			}
			// In every other case, including when live scrolling is off, MostRecentTime only moves
			// forward.
			if (e.TraceDate > value.MostRecentTime)
			{
				value.MostRecentTime = e.TraceDate;
			}
		}
	}
}
