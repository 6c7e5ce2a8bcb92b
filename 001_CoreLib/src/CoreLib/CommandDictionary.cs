/*
 * Keeps one host's latency graph view for a collector: the visible time window, a cache of
 * data-point buckets fetched from the collector, and the bucket arrays and grid lines a renderer
 * draws. EnableVector must run first, because it wires up the collector, the host events and the
 * graph temporals that most other members read. View setters raise the viewChanged delegate, and
 * EnableVector hooks that delegate to ProcessView. ProcessView signals a background loop, started
 * once by DisposeProcess, which snapshots the view under the cache lock, loads the missing range
 * through SplitPage and then reports loading and data-loaded. NavigateDisk and ViewLine read the
 * cache to build drawable buckets, the auto-scaled MaxLatency and the grid lines. Dispose unhooks
 * the handlers and wakes the loop so that it exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Utils;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Licensing;
using Seldevel.Settings;

namespace CoreLib
{
	public class CommandDictionary : IDisposable
	{
		/// <summary>
		/// Signature of the nl hook; when nl is set, SaveServer returns its value instead of
		/// MaxLatency, so it overrides the y-axis maximum that ViewLine uses.
		/// </summary>
		public delegate float DeviceFactory(CommandDictionary tgViewModel);
		public delegate void MemorySet(int hopNumber, IHost host);
		public delegate void PathEventArgs(CommandDictionary sender, DateTime ViewRightTime, TimeSpan ViewPeriod);
		public delegate void ConnectionInvoker(float maxLatency);
		public delegate void NetworkScope(DateTime mostRecentTime);
		public delegate void ReferenceResolver(bool isLoading);
		public delegate void WindowEditor(int hostID);

		/// <summary>
		/// Preferred name last announced through hostChanged by ClearMenuItem; because it starts
		/// empty, the first non-empty preferred name is always announced.
		/// </summary>
		private string lastPreferredName = string.Empty;
		private int hopNumber;
		private TimeSpan viewPeriod;
		private DateTime viewRightTime;
		/// <summary>
		/// Starts at -1 and only a positive value can replace it, so TicksPerPoint divides by -1
		/// until a caller assigns a real count; IncreasePane returns early while it is not
		/// positive.
		/// </summary>
		private int plotPointCount = -1;
		/// <summary>
		/// Auto-scaled y-axis maximum in milliseconds; EnableVector writes -1 here directly so no
		/// change event fires, and NavigateDisk raises or lowers it afterwards.
		/// </summary>
		private float maxLatency;
		/// <summary>
		/// Output array of NavigateDisk, reallocated only when PlotPointCount + 2 changes, so
		/// callers get the same instance back on later calls.
		/// </summary>
		private ResourceSettings[] dataBuckets;

		/// <summary>
		/// Guards DisposeProcess so the synchronization loop is started only once.
		/// </summary>
		private bool syncStarted;
		private DateTime oldestPossibleTime;
		private DateTime mostRecentTime;

		/// <summary>
		/// Cached result of Collector.GetComments; commentsDirty marks it stale after a collector
		/// swap or a CommentsChanged notification, and the next EnableReference or OrderFunction
		/// call with refresh set reloads it.
		/// </summary>
		private IList<IComment> comments = new List<IComment>();
		private bool commentsDirty = true;
		/// <summary>
		/// Snapshot from the last completed load, including the contained range that SplitPage
		/// wrote into it; IncreasePane skips a pass when a new snapshot matches it.
		/// </summary>
		private AssistantFactory lastUpdate = new AssistantFactory();

		/// <summary>
		/// Wakes the synchronization loop; it starts signalled so the first pass runs at once, and
		/// as an AutoResetEvent, several Set calls made while a pass is running collapse into one
		/// further pass.
		/// </summary>
		private AutoResetEvent syncEvent = new AutoResetEvent(true);
		/// <summary>
		/// Cancelled only by Dispose; the loop checks it after each wake-up.
		/// </summary>
		private CancellationTokenSource cancellation = new CancellationTokenSource();

		private TextFileToken tickMarks;
		private BuilderContext invokeOnMainThread;
		private FileConverter errorOccurred;
		private ReferenceResolver loadingChanged;
		private Action navigateRequested;
		/// <summary>
		/// Public hook that, when not null, supplies the max latency read by SaveServer and
		/// ViewLine.
		/// </summary>
		public DeviceFactory nl;
		private WindowEditor dataLoaded;
		private PathEventArgs viewChanged;
		private ConnectionInvoker maxLatencyChanged;
		private NetworkScope mostRecentTimeChanged;
		private EventHandler<ushort> hopNumberChanged;
		private Action unregisterRequested;
		private ICollector collector;
		private MemorySet hostChanged;
		private Action<CommandDictionary> closeRequested;
		private BitmapQueue graphTemporals;
		private IHost host;
		private string key;
		private LicenseStatusMode effectiveMode;
		private Func<bool> isJitterEnabled;
		private Func<bool> isRouteGraphEnabled;
		private bool isHighlighted;
		private Action<CommandDictionary> highlightChanged;
		/// <summary>
		/// Bucket cache; its colorInstance collection is both the store keyed by tick and the lock
		/// object shared by RegisterComponent, IncreasePane, SplitPage, NavigateDisk and
		/// FindPartition.
		/// </summary>
		private BuilderType dataCache = new BuilderType();
		private IHostEvents hostEvents;
		/// <summary>
		/// NaN never compares equal, so the first ViewLine call always computes grid lines instead
		/// of returning an unset gridLines.
		/// </summary>
		private float lastMaxLatency = float.NaN;
		private double lastGraphHeight = double.NaN;
		private QueueSerializer gridLines;

		public TextFileToken TickMarks
		{
			get { return tickMarks; }
			private set { tickMarks = value; }
		}

		public BuilderContext InvokeOnMainThread
		{
			get { return invokeOnMainThread; }
			set { invokeOnMainThread = value; }
		}

		/// <summary>
		/// Subscribers receive exceptions that escape the synchronization loop in AttachReference.
		/// </summary>
		public event FileConverter PublishGroup
		{
			// Lock-free subscribe: combine with the current delegate and publish only if no other
			// thread replaced the field meanwhile, otherwise retry with the fresh value; each
			// event in this class uses the same loop.
			add
			{
				FileConverter initialValue, newValue;
				do
				{
					initialValue = errorOccurred;
					FileConverter derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref errorOccurred, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			// Unsubscribes with the same compare-and-swap retry; removing a handler that was never
			// added leaves the delegate unchanged.
			remove
			{
				FileConverter initialValue, newValue;
				do
				{
					initialValue = errorOccurred;
					FileConverter derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref errorOccurred, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		/// <summary>
		/// Raised with true when SplitPage begins a load and with false when it finishes while the
		/// collector is not closed.
		/// </summary>
		public event ReferenceResolver QuoteDrive
		{
			add
			{
				ReferenceResolver initialValue, newValue;
				do
				{
					initialValue = loadingChanged;
					ReferenceResolver derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref loadingChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				ReferenceResolver initialValue, newValue;
				do
				{
					initialValue = loadingChanged;
					ReferenceResolver derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref loadingChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		public event Action NavigateControl
		{
			add
			{
				Action initialValue, newValue;
				do
				{
					initialValue = navigateRequested;
					Action derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref navigateRequested, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				Action initialValue, newValue;
				do
				{
					initialValue = navigateRequested;
					Action derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref navigateRequested, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		/// <summary>
		/// Raised with the host ID after SplitPage has merged new buckets, unless the collector
		/// closed during the load.
		/// </summary>
		public event WindowEditor AllocateFile
		{
			add
			{
				WindowEditor initialValue, newValue;
				do
				{
					initialValue = dataLoaded;
					WindowEditor derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref dataLoaded, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				WindowEditor initialValue, newValue;
				do
				{
					initialValue = dataLoaded;
					WindowEditor derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref dataLoaded, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		/// <summary>
		/// Raised by the view setters, PlotPointCount, ClearIcon and comment changes; EnableVector
		/// subscribes GenerateServer here, which wakes the synchronization loop.
		/// </summary>
		public event PathEventArgs FindXmlFile
		{
			add
			{
				PathEventArgs initialValue, newValue;
				do
				{
					initialValue = viewChanged;
					PathEventArgs derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref viewChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				PathEventArgs initialValue, newValue;
				do
				{
					initialValue = viewChanged;
					PathEventArgs derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref viewChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		/// <summary>
		/// Raised through SaveTextFile when MaxLatency changes to a new non-zero value.
		/// </summary>
		public event ConnectionInvoker DisableDatabase
		{
			add
			{
				ConnectionInvoker initialValue, newValue;
				do
				{
					initialValue = maxLatencyChanged;
					ConnectionInvoker derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref maxLatencyChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				ConnectionInvoker initialValue, newValue;
				do
				{
					initialValue = maxLatencyChanged;
					ConnectionInvoker derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref maxLatencyChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		public event NetworkScope UncheckPane
		{
			add
			{
				NetworkScope initialValue, newValue;
				do
				{
					initialValue = mostRecentTimeChanged;
					NetworkScope derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref mostRecentTimeChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				NetworkScope initialValue, newValue;
				do
				{
					initialValue = mostRecentTimeChanged;
					NetworkScope derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref mostRecentTimeChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		/// <summary>
		/// Raised by HopNumber with the new value cast to ushort.
		/// </summary>
		public event EventHandler<ushort> QuoteBookmark
		{
			add
			{
				EventHandler<ushort> initialValue, newValue;
				do
				{
					initialValue = hopNumberChanged;
					EventHandler<ushort> derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref hopNumberChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				EventHandler<ushort> initialValue, newValue;
				do
				{
					initialValue = hopNumberChanged;
					EventHandler<ushort> derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref hopNumberChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		public event Action UnregisterPlugin
		{
			add
			{
				Action initialValue, newValue;
				do
				{
					initialValue = unregisterRequested;
					Action derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref unregisterRequested, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				Action initialValue, newValue;
				do
				{
					initialValue = unregisterRequested;
					Action derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref unregisterRequested, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		public ICollector Collector
		{
			get { return collector; }
			// Swapping the collector invalidates the cached comments, since they came from the
			// previous collector.
			set
			{
				collector = value;
				commentsDirty = true;
			}
		}

		/// <summary>
		/// Raised when the hop number changes or when ClearMenuItem sees a new preferred name.
		/// </summary>
		public event MemorySet FindAssistant
		{
			add
			{
				MemorySet initialValue, newValue;
				do
				{
					initialValue = hostChanged;
					MemorySet derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref hostChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				MemorySet initialValue, newValue;
				do
				{
					initialValue = hostChanged;
					MemorySet derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref hostChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		public event Action<CommandDictionary> CloseComponent
		{
			add
			{
				Action<CommandDictionary> initialValue, newValue;
				do
				{
					initialValue = closeRequested;
					Action<CommandDictionary> derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref closeRequested, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				Action<CommandDictionary> initialValue, newValue;
				do
				{
					initialValue = closeRequested;
					Action<CommandDictionary> derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref closeRequested, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		public BitmapQueue GraphTemporals
		{
			get { return graphTemporals; }
			private set { graphTemporals = value; }
		}

		public IHost Host
		{
			get { return host; }
			private set { host = value; }
		}

		public string Key
		{
			get { return key; }
			private set { key = value; }
		}

		public LicenseStatusMode EffectiveMode
		{
			get { return effectiveMode; }
			private set { effectiveMode = value; }
		}

		/// <summary>
		/// Reads Collector, so this is only valid after EnableVector.
		/// </summary>
		public bool IsTracing
		{
			get { return Collector.GetStatus() == CollectorStatus.Running; }
		}

		public string MostUsefulName
		{
			get
			{
				// Uses the preferred name only when the host name is not just the IP address
				// rendered as text. Otherwise it returns "unknown" when there is no host or the
				// ConfigTypeSymbolDictionary.PublishGroup check is true, and the IP-based text
				// from DisableDatabase in all other cases.
				if (Host != null && Host.PreferredName != null && Host.HostName != Host.IPAddress?.ToString())
					return Host.PreferredName;

				if (Host == null || Utils.ConfigTypeSymbolDictionary.PublishGroup(Host.IPAddress))
					return "unknown";

				return Utils.ConfigTypeSymbolDictionary.DisableDatabase(Host.IPAddress);
			}
		}

		public int HopNumber
		{
			get { return hopNumber; }
			set
			{
				// Both notifications fire only on a real change; values outside 0 to 65535 wrap in
				// the ushort cast, so 70000 arrives as 4464.
				if (value != hopNumber)
				{
					hopNumber = value;
					hopNumberChanged?.Invoke(this, (ushort)HopNumber);
					hostChanged?.Invoke(HopNumber, Host);
				}
			}
		}

		public Func<bool> IsJitterEnabled
		{
			get { return isJitterEnabled; }
			set { isJitterEnabled = value; }
		}

		public Func<bool> IsRouteGraphEnabled
		{
			get { return isRouteGraphEnabled; }
			set { isRouteGraphEnabled = value; }
		}

		/// <summary>
		/// Both call the host-supplied predicates each time they are read, and read as false when
		/// no predicate is set.
		/// </summary>
		public bool JitterEnabled => IsJitterEnabled?.Invoke() ?? false;
		public bool RouteGraphEnabled => IsRouteGraphEnabled?.Invoke() ?? false;

		/// <summary>
		/// Called from GenerateEditor when a host name changes; it raises hostChanged only when the
		/// preferred name differs from the one last announced. Host must already be set.
		/// </summary>
		public void ClearMenuItem()
		{
			if (Host.PreferredName != lastPreferredName)
			{
				lastPreferredName = Host.PreferredName;
				hostChanged?.Invoke(HopNumber, Host);
			}
		}

		public TimeSpan ViewPeriod
		{
			get { return viewPeriod; }
			set
			{
				// Raises viewChanged only on a real change, which also wakes the sync loop through
				// GenerateServer.
				if (value != viewPeriod)
				{
					viewPeriod = value;
					viewChanged?.Invoke(this, ViewRightTime, ViewPeriod);
				}
			}
		}

		public DateTime ViewRightTime
		{
			// An unset right edge (zero ticks) reads as the current UTC time, so an unset view
			// follows the clock.
			get { return viewRightTime.Ticks > 0 ? viewRightTime : DateTime.UtcNow; }
			set
			{
				if (viewRightTime != value)
				{
					viewRightTime = value;
					viewChanged?.Invoke(this, viewRightTime, viewPeriod);
				}
			}
		}

		public string GraphTimeLabel
		{
			get
			{
				// If either graph bound is still DateTime.MinValue or MaxValue, the range is
				// treated as unknown and only the period text is shown.
				if (GraphTemporals.TimeGraphLeftTime == DateTime.MinValue || GraphTemporals.TimeGraphLeftTime == DateTime.MaxValue ||
					GraphTemporals.TimeGraphRightTime == DateTime.MinValue || GraphTemporals.TimeGraphRightTime == DateTime.MaxValue)
				{
					return ViewPeriod.ToDisplayString();
				}

				var leftTime = GraphTemporals.TimeGraphLeftTime.ToLocalTime();
				var rightTime = GraphTemporals.TimeGraphRightTime.ToLocalTime();
				// This flag is true when the shown span is at least one hour; the other flag
				// passed for each endpoint is true when that endpoint is a day or more before now.
				// TextFileToken.GetCompleteComponents receives both flags to choose the endpoint
				// format.
				bool twentyFourHours = (rightTime - leftTime) >= TimeSpan.FromHours(1);
				string leftString = TextFileToken.GetCompleteComponents(leftTime, DateTime.Now - leftTime >= TimeSpan.FromDays(1), twentyFourHours);
				string rightString = TextFileToken.GetCompleteComponents(rightTime, DateTime.Now - rightTime >= TimeSpan.FromDays(1), twentyFourHours);
				return string.Concat(ViewPeriod.ToDisplayString(), " graph from ", leftString, " to ", rightString, LocalTime.TimeZoneAbbreviation);
			}
		}

		/// <summary>
		/// Clamps a proposed right edge so the window starts no more than 20% of a period before
		/// OldestPossibleTime and ends no later than MostRecentTime, with the second clamp applied
		/// last. Example: a 10 minute period, oldest 12:00 and proposed 12:05 give a left edge of
		/// 11:55, below the 11:58 floor, so the result is 12:08; with MostRecentTime at 12:06 it
		/// becomes 12:06. An unset MostRecentTime skips that clamp.
		/// </summary>
		public DateTime SearchBookmark(DateTime rightTime)
		{
			var leftTime = rightTime - ViewPeriod;
			long margin = (long)(ViewPeriod.Ticks * 0.2f);
			var minimumDate = OldestPossibleTime.AddTicks(-margin);

			if (leftTime < minimumDate)
				rightTime = minimumDate + ViewPeriod;

			if (rightTime > MostRecentTime)
			{
				if (MostRecentTime != DateTime.MinValue)
					rightTime = MostRecentTime;
			}

			return rightTime;
		}

		/// <summary>
		/// Switches the graph to live mode and snaps the right edge to the newest trace time.
		/// </summary>
		public void IncreasePlugin()
		{
			GraphTemporals.InteractionMode = BitmapQueue.PackageCollection.Live;
			GraphTemporals.IsLiveScrolling = true;
			ResolveBitmap();
		}

		public void ResolveBitmap()
		{
			// Goes through the setter, so viewChanged fires only if the edge actually moves.
			ViewRightTime = MostRecentTime;
		}

		/// <summary>
		/// Forces a viewChanged notification without changing state, which wakes the sync loop and
		/// lets listeners redraw.
		/// </summary>
		public void ClearIcon()
		{
			viewChanged?.Invoke(this, viewRightTime, viewPeriod);
		}

		public DateTime ViewLeftTime
		{
			// The left edge is derived from the right edge and ViewPeriod, so changing either one
			// moves it.
			get { return ViewRightTime != DateTime.MinValue ? ViewRightTime - ViewPeriod : DateTime.MinValue; }
		}

		/// <summary>
		/// Plain setter with no notification; SearchBookmark uses it as the floor, and
		/// RegisterComponent includes it in the snapshot.
		/// </summary>
		public DateTime OldestPossibleTime
		{
			get { return oldestPossibleTime; }
			set { oldestPossibleTime = value; }
		}

		public DateTime MostRecentTime
		{
			get { return mostRecentTime; }
			set
			{
				// Raises mostRecentTimeChanged only on change; EnableVector writes the field
				// directly to avoid the event during setup.
				if (mostRecentTime != value)
				{
					mostRecentTime = value;
					mostRecentTimeChanged?.Invoke(value);
				}
			}
		}

		public int PlotPointCount
		{
			get { return plotPointCount; }
			set
			{
				// Values of zero or below are ignored, which keeps the count usable as a divisor
				// in TicksPerPoint and DeleteVector.
				if (value > 0)
				{
					if (plotPointCount != value)
					{
						plotPointCount = value;
						viewChanged?.Invoke(this, ViewRightTime, ViewPeriod);
					}
				}
			}
		}

		/// <summary>
		/// Maps a time to a fractional point position in the view. Example: a 12:00 to 12:10 view
		/// with 600 points puts 12:05 at 300 / 600 × 600 = 300. A zero-width view returns 0 instead
		/// of dividing by zero.
		/// </summary>
		public double DeleteVector(DateTime time)
		{
			if (ViewRightTime - ViewLeftTime == TimeSpan.Zero) return 0;
			return (time - ViewLeftTime).TotalSeconds / (ViewRightTime - ViewLeftTime).TotalSeconds * PlotPointCount;
		}

		public long TicksPerPoint
		{
			// Example: a 10 minute period (6,000,000,000 ticks) over 600 points gives 10,000,000
			// ticks, one second per point.
			get { return ViewPeriod.Ticks / PlotPointCount; }
		}

		/// <summary>
		/// The nl hook, when present, overrides the auto-scaled MaxLatency.
		/// </summary>
		public float SaveServer()
		{
			return nl?.Invoke(this) ?? MaxLatency;
		}

		public void SaveTextFile()
		{
			// Re-announces the current max latency to DisableDatabase subscribers without changing
			// it.
			maxLatencyChanged?.Invoke(maxLatency);
		}

		public float MaxLatency
		{
			get { return maxLatency; }
			set
			{
				// Zero is rejected and only a changed value is stored, so a computed zero keeps
				// the previous scale and raises no event.
				if (maxLatency != value)
				{
					if (value != 0.0f)
					{
						maxLatency = value;
						SaveTextFile();
					}
				}
			}
		}

		public bool IsHighlighted
		{
			get { return isHighlighted; }
			set
			{
				if (isHighlighted != value)
				{
					isHighlighted = value;
					highlightChanged?.Invoke(this);
				}
			}
		}

		public event Action<CommandDictionary> FormatImage
		{
			add
			{
				Action<CommandDictionary> initialValue, newValue;
				do
				{
					initialValue = highlightChanged;
					Action<CommandDictionary> derivedValue = initialValue + value;
					newValue = Interlocked.CompareExchange(ref highlightChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
			remove
			{
				Action<CommandDictionary> initialValue, newValue;
				do
				{
					initialValue = highlightChanged;
					Action<CommandDictionary> derivedValue = initialValue - value;
					newValue = Interlocked.CompareExchange(ref highlightChanged, derivedValue, initialValue);
				}
				while (newValue != initialValue);
			}
		}

		/// <summary>
		/// Builds the per-host key; collector "c1" with host 5 gives "c1/host/5".
		/// </summary>
		public static string FreeSelection(string collectorID, int hostID)
		{
			return collectorID + "/host/" + hostID;
		}

		/// <summary>
		/// Handler for the host's HostNameChanged event; it reacts only if the collector still
		/// returns a host for the reported ID.
		/// </summary>
		private void GenerateEditor(IHostNameResolutionArgs args)
		{
			if (Collector.GetHost(args.HostID) != null)
				ClearMenuItem();
		}

		/// <summary>
		/// Binds this view to a collector and host, and must come before the other members.
		/// Collector is set first because the next lines read it. View fields are assigned directly
		/// so no viewChanged fires during setup, and GenerateServer is subscribed last. Oldest and
		/// most-recent times fall back to the right edge when the temporals hold DateTime.MinValue.
		/// </summary>
		public void EnableVector(ICollector newCollector, IHost newHost, MenuScope tickMarkScope, BitmapQueue temporals, LicenseStatusMode mode)
		{
			Collector = newCollector;
			hostEvents = Collector.GetHostEvents(newHost.HostID);
			hostEvents.HostNameChanged += GenerateEditor;
			Collector.CommentsChanged += DeleteBitmap;
			EffectiveMode = mode;

			TickMarks = new TextFileToken(this, tickMarkScope);
			GraphTemporals = temporals;
			viewRightTime = GraphTemporals.TimeGraphRightTime;
			viewPeriod = GraphTemporals.TimeGraphPeriod;
			Key = FreeSelection(newCollector.CollectorID, newHost.HostID);

			Host = newHost;
			maxLatency = -1.0f;
			oldestPossibleTime = GraphTemporals.OldestTrace != DateTime.MinValue ? GraphTemporals.OldestTrace : ViewRightTime;
			mostRecentTime = GraphTemporals.MostRecentTrace != DateTime.MinValue ? GraphTemporals.MostRecentTrace : ViewRightTime;

			// From here on, each viewChanged also signals the sync loop.
			FindXmlFile += GenerateServer;
		}

		private void GenerateServer(CommandDictionary sender, DateTime rightTime, TimeSpan period)
		{
			ProcessView();
		}

		/// <summary>
		/// Starts the long-running synchronization loop once; later calls return immediately. It
		/// must follow EnableVector, because the loop reads Collector.
		/// </summary>
		public void DisposeProcess()
		{
			if (syncStarted) return;
			syncStarted = true;
			var task = Task.Factory.StartNew(AttachReference, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// CommentsChanged handler: marks the comments stale and raises viewChanged so that the
		/// view and the loop react.
		/// </summary>
		private void DeleteBitmap(ICommentChangeArgs args)
		{
			commentsDirty = true;
			ClearIcon();
		}

		/// <summary>
		/// Only asks CloseComponent subscribers to close this view; nothing is torn down here.
		/// </summary>
		public void ListDevice()
		{
			closeRequested?.Invoke(this);
		}

		public void SelectMenuItem()
		{
			unregisterRequested?.Invoke();
		}

		/// <summary>
		/// Only signals the sync loop; the loading work happens on the loop's thread.
		/// </summary>
		public void ProcessView()
		{
			syncEvent.Set();
		}

		/// <summary>
		/// Taking the snapshot and asking dataCache.QuoteDrive for the pending range inside one
		/// lock keeps both consistent with each other and with the cache that SplitPage writes
		/// under the same lock.
		/// </summary>
		private Tuple<ServerProvider, AssistantFactory> RegisterComponent()
		{
			lock (dataCache.colorInstance)
			{
				AssistantFactory details = new AssistantFactory
				{
					OldestContained = dataCache.OldestContained,
					NewestContained = dataCache.NewestContained,
					ViewLeftTicks = ViewLeftTime.Ticks,
					ViewRightTicks = ViewRightTime.Ticks,
					TicksPerPoint = TicksPerPoint,
					OldestPossibleTicks = OldestPossibleTime.Ticks,
					MostRecentTicks = MostRecentTime.Ticks,
					PlotPointCount = PlotPointCount,
					ViewPeriod = ViewPeriod,
					JitterEnabled = JitterEnabled,
					RouteGraphEnabled = RouteGraphEnabled,
				};

				return Tuple.Create(dataCache.QuoteDrive(ViewPeriod, PlotPointCount, JitterEnabled, RouteGraphEnabled, ViewLeftTime, ViewRightTime, OldestPossibleTime, MostRecentTime, TicksPerPoint), details);
			}
		}

		/// <summary>
		/// Runs RegisterComponent through ConnectionSetSymbolDictionary.PublishGroup with a
		/// six-second limit and blocks for the result; a TaskCanceledException is rethrown as
		/// TimeoutException, which IncreasePane handles.
		/// </summary>
		private Tuple<ServerProvider, AssistantFactory> CloseServer()
		{
			try
			{
				return Utils.ConnectionSetSymbolDictionary.PublishGroup(RegisterComponent, TimeSpan.FromSeconds(6), CancellationToken.None).GetAwaiter().GetResult();
			}
			catch (TaskCanceledException)
			{
				throw new TimeoutException();
			}
		}

		/// <summary>
		/// One load pass. A non-forced pass gives up on timeout; a forced pass falls through,
		/// clears the cache and snapshots while holding the lock itself, then reloads everything.
		/// </summary>
		public void IncreasePane(bool force)
		{
			if (PlotPointCount <= 0)
				return;

			Tuple<ServerProvider, AssistantFactory> tuple = null;
			try
			{
				tuple = CloseServer();
			}
			catch (TimeoutException)
			{
				if (!force)
					return;
			}

			if (tuple != null)
			{
				var update = tuple.Item1;
				var details = tuple.Item2;

				// The pass is skipped when update.QuoteDrive() is true, when Start is not before
				// End, or when PublishGroup finds the snapshot equal to lastUpdate.
				if (update.QuoteDrive() || update.Start >= update.End || !lastUpdate.PublishGroup(details))
					return;


				SplitPage(update, details);
				// Stored after SplitPage so it carries the contained range that SplitPage wrote.
				lastUpdate = details;
			}
			else if (force)
			{
				lock (dataCache.colorInstance)
				{
					dataCache.PublishGroup();
					tuple = RegisterComponent();
				}

				SplitPage(tuple.Item1, tuple.Item2);
				lastUpdate = tuple.Item2;
			}
		}

		/// <summary>
		/// Body of the sync thread: each wake-up runs one non-forced IncreasePane until Dispose
		/// cancels or the collector closes. XmlFileEventArgs and OperationCanceledException end the
		/// loop with no report; any other exception is passed to PublishGroup subscribers and also
		/// ends the loop.
		/// </summary>
		private void AttachReference()
		{
			Utils.TemplateStackSymbolDictionary.PublishGroup("Graph synchronization thread");

			try
			{
				while (true)
				{
					syncEvent.WaitOne();

					// Checked after waking, so the Set in Dispose makes the loop exit instead of
					// loading.
					if (cancellation.IsCancellationRequested || Collector.GetStatus() == CollectorStatus.Closed)
						break;

					IncreasePane(false);
				}
			}
			catch (XmlFileEventArgs)
			{

			}
			catch (OperationCanceledException)
			{

			}
			catch (Exception ex)
			{
				errorOccurred?.Invoke(ex);
			}
		}

		/// <summary>
		/// Loads buckets for the range in update from the collector and merges them into dataCache.
		/// The cache may keep up to five periods on each side of the view; a range that reaches
		/// outside that band triggers a full reload of the view, widened by a fifth of its width on
		/// each side.
		/// </summary>
		private void SplitPage(ServerProvider update, AssistantFactory details)
		{
			long leftLimit = details.ViewLeftTicks - details.ViewPeriod.Ticks * 5; // Load 5 periods to left
			long rightLimit = details.ViewRightTicks + details.ViewPeriod.Ticks * 5; // Load 5 periods to right

			loadingChanged?.Invoke(true);

			DateTime startTime = new DateTime(update.Start, DateTimeKind.Utc);
			DateTime endTime = new DateTime(update.End, DateTimeKind.Utc);

			// Returns without loading once the collector is closed.
			if (Collector.GetStatus() == CollectorStatus.Closed)
				return;

			bool reloadAll = false;
			if (startTime.Ticks < leftLimit || endTime.Ticks > rightLimit)
			{
				reloadAll = true;
				// Example: a view 1000 ticks wide at 30 ticks per point gives 200, trimmed to 180,
				// so the reload reaches 180 ticks past each edge and bucket keys stay on the point
				// grid.
				long viewExtent = (details.ViewRightTicks - details.ViewLeftTicks) / 5;
				viewExtent -= viewExtent % details.TicksPerPoint; // Align expanded view to be a multiple of ticksPerPoint
				startTime = new DateTime(details.ViewLeftTicks - viewExtent);
				endTime = new DateTime(details.ViewRightTicks + viewExtent);
				details.NewestContained = long.MinValue;
				details.OldestContained = long.MinValue;
			}

			using (var updated = Collector.GetDataPointBuckets(Host.HostID, startTime, endTime, details.TicksPerPoint, details.JitterEnabled))
			{
				lock (dataCache.colorInstance)
				{
					// A full reload, or a change in point count, period or jitter setting, empties
					// the cache; otherwise only entries outside the five-period band are trimmed.
					if (reloadAll || dataCache.PlotPointCount != details.PlotPointCount || dataCache.ViewPeriod != details.ViewPeriod ||
						dataCache.JitterEnabled != details.JitterEnabled)
					{
						dataCache.PublishGroup();
					}
					else
					{
						int leftRemovedCount = 0, rightRemovedCount = 0;

						// When we reload part of dictionary, we want to keep off-screen values when possible so that they don't reload immediatelly when scrolling
						var firstIterated = EmulatorStream.NavigateControl(dataCache.colorInstance.Where(x => x.Key <= leftLimit), x => x.Key);
						// Trims from the left while the oldest key lies before leftLimit, stopping
						// at the entry that EmulatorStream.NavigateControl picked from those at or
						// before leftLimit.
						while (dataCache.colorInstance.Count > 0 && dataCache.colorInstance.Keys[0] < leftLimit && dataCache.colorInstance.Keys[0] != firstIterated.Key)
						{
							dataCache.colorInstance.RemoveAt(0);
							++leftRemovedCount;
						}

						// Trims each entry past rightLimit, working from the newest end.
						while (dataCache.colorInstance.Count > 0 && dataCache.colorInstance.Keys[dataCache.colorInstance.Count - 1] > rightLimit)
						{
							dataCache.colorInstance.RemoveAt(dataCache.colorInstance.Count - 1);
							++rightRemovedCount;
						}
					}

					if (updated != null)
					{
						foreach (var bucket in updated.Points)
						{
							// Unit numbers count back from endTime: unit 0 is keyed at endTime and
							// unit 3 at endTime minus three points. Assigning by key replaces any
							// entry already at that tick.
							long t = details.TicksPerPoint * bucket.UnitNumber;
							DateTime key = endTime - TimeSpan.FromTicks(t);
							dataCache.colorInstance[key.Ticks] = bucket;
						}
					}

					// Records the span actually held, or long.MinValue for both bounds when the
					// cache is empty; IncreasePane then keeps these details as lastUpdate.
					details.OldestContained = dataCache.colorInstance.Count == 0 ? long.MinValue : dataCache.colorInstance.Keys[0];
					details.NewestContained = dataCache.colorInstance.Count == 0 ? long.MinValue : dataCache.colorInstance.Keys[dataCache.colorInstance.Count - 1];

					dataCache.RouteChangesEnabled = details.RouteGraphEnabled;
					dataCache.JitterEnabled = details.JitterEnabled;
					dataCache.PlotPointCount = details.PlotPointCount;
					dataCache.ViewPeriod = details.ViewPeriod;
				}

				// Completion notifications are suppressed if the collector closed during the load.
				if (Collector.GetStatus() != CollectorStatus.Closed)
				{
					loadingChanged?.Invoke(false);
					dataLoaded?.Invoke(Host.HostID);
				}
			}
		}

		/// <summary>
		/// Builds the drawable bucket array for the current view from the cache and updates the
		/// auto-scaled MaxLatency. Buckets are filled from right to left: for each bucket end, the
		/// cache index moves left to the earliest key at or after that end, and that entry supplies
		/// the bucket's values. Buckets with no such entry keep colorInstance false and are skipped
		/// by the connector pass.
		/// </summary>
		public ResourceSettings[] NavigateDisk()
		{
			float maxLatencyLocal = 0.0f;
			lock (dataCache.colorInstance)
			{
				// Returns a fresh empty array, not the reused one, when there is nothing to draw.
				if (ViewRightTime == DateTime.MinValue || dataCache.colorInstance.Count == 0)
					return new ResourceSettings[0];

				int viewBucketCount = PlotPointCount + 2; // 2 fill data are added for stragglers on each edge of the graph...
				int plotBucketCount = PlotPointCount;

				// Existing buckets are passed through PublishGroup before reuse instead of being
				// reallocated.
				if (dataBuckets == null || dataBuckets.Length != viewBucketCount)
					dataBuckets = new ResourceSettings[viewBucketCount];

				for (int bucketNumber = 0; bucketNumber < dataBuckets.Length; ++bucketNumber)
				{
					var bucket = dataBuckets[bucketNumber];
					if (bucket == null)
					{
						bucket = new ResourceSettings();
						dataBuckets[bucketNumber] = bucket;
					}
					else
						bucket.PublishGroup();
				}

				long ticksPerPoint = TicksPerPoint;
				if (dataCache.colorInstance.Keys.Count == 0)
					return dataBuckets;

				// The search starts at the rightmost bucket's start. A negative result is read as
				// the complement of the insertion point, as with List.BinarySearch, and a point
				// past the end is pulled back to the last key.
				long periodStart = ViewPackage(viewBucketCount - 1, ticksPerPoint);
				int index = StreamProvider.QuoteDrive(dataCache.colorInstance.Keys, periodStart);
				if (index < 0)
				{
					index = ~index;
					if (index == dataCache.colorInstance.Keys.Count)
						--index;
				}

				long firstKey = dataCache.colorInstance.Keys[index];
				IDataPointBucket currentBucket = dataCache.colorInstance.Values[index];

				int startingPointIndex = -1;
				for (int bucketNumber = viewBucketCount - 1; bucketNumber >= 0; --bucketNumber)
				{
					ResourceSettings bucket = dataBuckets[bucketNumber];
					long end = ViewPackage(bucketNumber, ticksPerPoint);

					while (index > 0 && dataCache.colorInstance.Keys[index - 1] >= end)
					{
						--index;
						currentBucket = dataCache.colorInstance.Values[index];
						firstKey = dataCache.colorInstance.Keys[index];
					}

					// An entry keyed before this bucket's end leaves the bucket unfilled.
					if (firstKey >= end)
					{
						// When the bucket to the right was filled from an entry flagged
						// IsStartTrace and this bucket uses a different entry, that right
						// neighbour is marked HasNotParticipating.
						if (startingPointIndex > -1)
						{
							if (startingPointIndex != index && bucketNumber < viewBucketCount - 1)
							{
								dataBuckets[bucketNumber + 1].HasNotParticipating = true;
								startingPointIndex = -1;
							}
						}

						// The entry's period begins after this bucket ends, so the bucket lies in
						// a gap before it. At the oldest entry, the bucket gets the
						// DriveSet.nextAddress latency and processing moves on. Before a
						// start-of-trace entry, the bucket is only marked. Otherwise it takes the
						// entry's route data and first latency as a single sample.
						if (end < firstKey - currentBucket.Period)
						{
							if (index == 0)
							{
								bucket.HasNotParticipating = true;
								bucket.AverageLatency = DriveSet.nextAddress;
								bucket.BucketNumber = bucketNumber;
								bucket.colorInstance = true;
								continue;
							}
							else if (currentBucket.IsStartTrace)
								bucket.HasNotParticipating = true;
							else
							{
								bucket.RouteBitMask = currentBucket.RouteBitMask;
								bucket.RouteHostLatencies = currentBucket.RouteHostLatencies;
								bucket.RouteHostSentCount = currentBucket.RouteHostSentCount;
								bucket.RouteHostLostCount = currentBucket.RouteHostLostCount;
								bucket.RouteLength = currentBucket.RouteLength;
								bucket.AverageLatency = currentBucket.FirstLatency;
								bucket.Jitter = currentBucket.Jitter;
								bucket.LatencyCount = 1;
								// Counts one lost packet when DriveSet.QuoteDrive reports true for
								// that first latency.
								bucket.LostPacketCount = DriveSet.QuoteDrive(currentBucket.FirstLatency) ? (short)1 : (short)0;
								bucket.HasNotParticipating = currentBucket.FirstIsNotParticipating;
							}
							startingPointIndex = -1;
						}
						else
						{
							// The bucket overlaps the entry, so it copies the entry's aggregate
							// values; a start-of-trace entry is remembered for the neighbour check
							// above.
							bucket.RouteBitMask = currentBucket.RouteBitMask;
							bucket.RouteLength = currentBucket.RouteLength;
							bucket.RouteHostLatencies = currentBucket.RouteHostLatencies;
							bucket.RouteHostSentCount = currentBucket.RouteHostSentCount;
							bucket.RouteHostLostCount = currentBucket.RouteHostLostCount;
							bucket.AverageLatency = currentBucket.AverageLatency;
							bucket.Jitter = currentBucket.Jitter;
							bucket.LatencyCount = currentBucket.LatencyCount;
							bucket.LostPacketCount = currentBucket.LostPacketCount;
							bucket.HasNotParticipating = currentBucket.HasNotParticipating;
							startingPointIndex = currentBucket.IsStartTrace ? index : -1;
						}

						bucket.LatencyMinimum = currentBucket.LatencyMinimum;
						bucket.LatencyMaximum = currentBucket.LatencyMaximum;
						bucket.BucketNumber = bucketNumber;
						bucket.colorInstance = true;

						// Tracks the largest average among filled buckets, including gap buckets
						// that copied a first latency.
						if (bucket.AverageLatency > maxLatencyLocal)
							maxLatencyLocal = bucket.AverageLatency;
					}
				}

				// Create connector lines between graph points; fill in nulls...
				for (int elementNumber = 0; elementNumber < dataBuckets.Length; ++elementNumber)
				{
					// The connector value is the lower of the non-negative neighbour averages that
					// sit below this bucket; previous 5, current 8 and next 6 give 5. Jitter from
					// the next bucket counts only when that bucket HasData.
					var current = dataBuckets[elementNumber];
					if (!current.colorInstance)
						continue;

					ResourceSettings next = elementNumber + 1 < dataBuckets.Length ? dataBuckets[elementNumber + 1] : null;
					ResourceSettings previous = elementNumber > 0 ? dataBuckets[elementNumber - 1] : null;

					if (previous != null)
					{
						if (current.AverageLatency > previous.AverageLatency && previous.AverageLatency >= 0.0f)
							current.AverageLatencyConnector = previous.AverageLatency;

						if (current.Jitter > previous.Jitter && previous.Jitter >= 0.0f)
							current.JitterConnector = previous.Jitter;
					}

					if (next != null)
					{
						if (current.AverageLatency > next.AverageLatency && next.AverageLatency >= 0f)
						{
							if (float.IsNaN(current.AverageLatencyConnector) || next.AverageLatency < current.AverageLatencyConnector)
								current.AverageLatencyConnector = next.AverageLatency;
						}

						if (current.Jitter > next.Jitter && next.Jitter >= 0f)
						{
							if ((float.IsNaN(current.JitterConnector) || next.Jitter < current.JitterConnector))
							{
								if (next.HasData)
									current.JitterConnector = next.Jitter;
							}
						}
					}
				}

				// Choose auto y-axis max latency; design below chooses max values of [10, 20, 25, 50, 75, 100, 200, 250, 500, 750, 1000, etc.]
				if (maxLatencyLocal < 0.2f)
					maxLatencyLocal = ((float)Math.Ceiling(maxLatencyLocal * 100.0f)) / 100.0f;
				else if (maxLatencyLocal < 4.0f)
					maxLatencyLocal = ((float)Math.Ceiling(maxLatencyLocal * 10.0f)) / 10.0f;
				else if (maxLatencyLocal < 10.0f)
					maxLatencyLocal = (float)Math.Ceiling(maxLatencyLocal);
				else
					maxLatencyLocal = ((float)Math.Ceiling(maxLatencyLocal / 10.0f)) * 10.0f + 10.0f;

				// The rounding above maps 0.137 to 0.14, 2.34 to 2.4, 7.2 to 8 and 43 to 60. A
				// larger value is adopted at once, but a smaller one only when it is more than 15%
				// lower, so a drop from 60 to 50 (16.7%) rescales the axis.
				if (maxLatencyLocal > MaxLatency)
					MaxLatency = maxLatencyLocal;
				else if ((MaxLatency - maxLatencyLocal) / MaxLatency > 0.15) // cool down by at least 15%...
					MaxLatency = maxLatencyLocal;

				return dataBuckets;
			}
		}

		/// <summary>
		/// Computes horizontal grid lines for a graph of the given pixel height, and returns the
		/// cached result when the height and max latency are unchanged. It aims for at most ten
		/// slots about 30 pixels apart, snaps the step to 1, 2, 2.5, 5, 7.5 or 10 times a power of
		/// ten, and keeps only lines whose height value exceeds 10.
		/// </summary>
		public QueueSerializer ViewLine(DisplaySettings displaySettings, double graphHeight)
		{
			float maxLatencyLocal = SaveServer();
			if (lastGraphHeight == graphHeight && lastMaxLatency == maxLatencyLocal)
				return gridLines;

			lastMaxLatency = maxLatencyLocal;
			lastGraphHeight = graphHeight;

			var latencies = new List<float>();

			double maxY = graphHeight / 30.0;
			if (maxY > 10) maxY = 10; // a maximum height of 10 slots
			double latencyLineSpacing = maxLatencyLocal / maxY;

			// Example: height 300 and max 60 give 10 slots and a spacing of 6. Order 1 with base 6
			// becomes base 60 at order 0, which snaps to 75, so the step is 7.5ms and maxY is 8.
			// Lines fall 37.5 pixels apart at 262.5, 225 and so on down to 37.5; the eighth, at 0,
			// fails the greater-than-10 test.
			int latencyOrder = (int)Math.Round(Math.Log10(latencyLineSpacing));
			int latencyOrderBase = (int)Math.Round(latencyLineSpacing / Math.Pow(10, latencyOrder - 1));

			if (latencyOrderBase < 10)
			{
				latencyOrderBase *= 10;
				--latencyOrder;
			}

			if (latencyOrderBase <= 10) // nice intervals: 10, 20, 25, 50
				latencyOrderBase = 10;
			else if (latencyOrderBase <= 20)
				latencyOrderBase = 20;
			else if (latencyOrderBase <= 25)
				latencyOrderBase = 25;
			else if (latencyOrderBase <= 50)
				latencyOrderBase = 50;
			else if (latencyOrderBase <= 75)
				latencyOrderBase = 75;
			else
				latencyOrderBase = 100;

			latencyLineSpacing = Math.Round((double)latencyOrderBase / 10.0, 2) * Math.Pow(10, latencyOrder);
			maxY = Math.Round(maxLatencyLocal / latencyLineSpacing);
			double scaledLineSpacing = graphHeight / (maxLatencyLocal / latencyLineSpacing);

			for (int i = 1; i <= maxY; ++i)
			{
				double line = graphHeight - i * scaledLineSpacing;
				float lineF = (float)line;
				if (lineF > 10)
					latencies.Add(lineF);
			}

			gridLines = new QueueSerializer
			{
				LatencyHeights = latencies,
				LatencyIncrement = (float)latencyLineSpacing,
			};

			// Fractional steps need decimals in the label: the count starts at minus the order and
			// grows, up to 10, until the scaled step is a whole number. Whole steps keep the
			// default "{0}ms".
			if (latencyOrder < 0)
			{
				int extraDecimals = -latencyOrder;
				while (Math.Round(latencyLineSpacing * Math.Pow(10, extraDecimals)) != latencyLineSpacing * Math.Pow(10, extraDecimals) && extraDecimals < 10)
					++extraDecimals;
				gridLines.FormatString = "{0:0." + new string('0', extraDecimals) + "}ms";
			}

			return gridLines;
		}

		/// <summary>
		/// Bucket number rounded up: 25 ticks past the left edge at 10 ticks per point gives 3.
		/// </summary>
		public int AddOutline(long ticks, long leftTicks, long ticksPerPoint)
		{
			long ScreenToBucketNumber = (ticks - leftTicks + ticksPerPoint - 1) / ticksPerPoint; // round up
			return (int)ScreenToBucketNumber;
		}

		/// <summary>
		/// Rounded down: the same 25 ticks gives 2; integer division truncates toward zero, so -5
		/// ticks also gives 0.
		/// </summary>
		public int ClearGroup(long ticks, long leftTicks, long ticksPerPoint)
		{
			long ScreenToBucketNumber = (ticks - leftTicks) / ticksPerPoint; // floor
			return (int)ScreenToBucketNumber;
		}

		public int ClearGroup(long ticks)
		{
			return ClearGroup(ticks, ViewLeftTime.Ticks, TicksPerPoint);
		}

		public int ClearGroup(DateTime time)
		{
			return ClearGroup(time.Ticks);
		}

		/// <summary>
		/// Start time of a bucket on the grid measured from ViewLeftTime, without alignment.
		/// </summary>
		public DateTime ListVector(int bucketNumber)
		{
			return ViewLeftTime.AddTicks(bucketNumber * TicksPerPoint);
		}

		public long ViewPackage(int bucketNumber)
		{
			return ViewLeftTime.Ticks + bucketNumber * TicksPerPoint;
		}

		/// <summary>
		/// The left edge first goes through SelectionContextSymbolDictionary.QuoteDrive with the
		/// given step; NavigateDisk uses this form for its bucket ends.
		/// </summary>
		public long ViewPackage(int bucketNumber, long ticksPerPoint)
		{
			return Utils.SelectionContextSymbolDictionary.QuoteDrive(ViewLeftTime, ticksPerPoint).Ticks + bucketNumber * TicksPerPoint;
		}

		/// <summary>
		/// Leaves live mode and pins the graph's right focus to the given time.
		/// </summary>
		public void UpdateBuilder(DateTime focusTime)
		{
			GraphTemporals.InteractionMode = BitmapQueue.PackageCollection.Fixed;
			GraphTemporals.FocusRightTime = focusTime;
		}

		/// <summary>
		/// Drops cached entries from fromTime onward, working from the newest end and relying on
		/// ascending key order; returns whether anything was removed.
		/// </summary>
		public bool FindPartition(DateTime fromTime)
		{
			bool changed = false;
			lock (dataCache.colorInstance)
			{
				while (dataCache.colorInstance.Count > 0 && dataCache.colorInstance.Keys[dataCache.colorInstance.Count - 1] >= fromTime.Ticks)
				{
					dataCache.colorInstance.RemoveAt(dataCache.colorInstance.Count - 1);
					changed = true;
				}
			}

			return changed;
		}

		public IComment EnableReference(DateTime time, double toleranceMinutes, bool refresh = true)
		{
			return EnableReference(time, TimeSpan.FromMinutes(toleranceMinutes), refresh);
		}

		/// <summary>
		/// Returns the first comment in list order whose date is strictly within tolerance of time,
		/// which is not necessarily the closest one, or null if there is none. With refresh false,
		/// a stale list is searched as it is.
		/// </summary>
		public IComment EnableReference(DateTime time, TimeSpan tolerance, bool refresh = true)
		{
			IComment result = null;
			if (commentsDirty && refresh)
			{
				comments = Collector.GetComments();
				commentsDirty = false;
			}

			foreach (var comment in comments)
			{
				if ((time - comment.Date).Duration() < tolerance)
				{
					result = comment;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns comments inside the visible window, both ends included, using JoinMenuItem as
		/// the filter.
		/// </summary>
		public List<IComment> OrderFunction(bool refresh = true)
		{
			if (commentsDirty && refresh)
			{
				comments = Collector.GetComments();
				commentsDirty = false;
			}

			return comments.Where(JoinMenuItem).ToList();
		}

		/// <summary>
		/// Builds an HTML-style tooltip for one bucket. Bucket numbers 0 through PlotPointCount
		/// inclusive are accepted. It runs NavigateDisk again, which can also adjust MaxLatency,
		/// then searches the result for the bucket with that number.
		/// </summary>
		public string AttachMemory(DateTime time, int bucketNumber)
		{
			if (bucketNumber < 0 || bucketNumber > PlotPointCount)
				return null; // Dot is not on current screen

			ResourceSettings dataBucket = null;
			var buckets = NavigateDisk();
			for (int i = 0; i < buckets.Length; ++i)
			{
				var bucket = buckets[i];
				if (bucket.BucketNumber == bucketNumber)
				{
					dataBucket = bucket;
					break;
				}
			}
			if (dataBucket == null || !dataBucket.HasData)
				return null; // Dot is not on current screen

			string spacing = "&nbsp;&nbsp;";
			var toolTip = new StringBuilder("Time: " + time.ToLocalTime() + "<br />");
			// A single sample shows its latency only when it is positive; several samples show
			// count, average, min and max; none shows "No data".
			if (dataBucket.LatencyCount == 1)
			{
				if (dataBucket.AverageLatency > 0.0f)
					toolTip.Append(Environment.NewLine + "Latency: " + Math.Round(dataBucket.AverageLatency, 2) + "ms");
			}
			else if (dataBucket.LatencyCount > 1)
				toolTip.Append(
					Environment.NewLine + dataBucket.LatencyCount + " samples" + Environment.NewLine + "Average: " + Math.Round(dataBucket.AverageLatency, 2) + "ms" + spacing +
					"Min: " + Math.Round(dataBucket.LatencyMinimum, 2) + "ms" + spacing +
					"Max: " + Math.Round(dataBucket.LatencyMaximum, 2) + "ms");
			else
				toolTip.Append(Environment.NewLine + "No data");

			if (dataBucket.LostPacketCount > 0)
				toolTip.Append(Environment.NewLine + "Packet Loss: " + Math.Round(dataBucket.LostPacketPc, 2) + "%");

			return toolTip.ToString();
		}

		public void QuoteVector()
		{
			navigateRequested?.Invoke();
		}

		/// <summary>
		/// Unhooks the handlers that EnableVector added, then cancels before signalling, so the
		/// woken loop sees the cancellation and exits. EnableVector must have run, since hostEvents
		/// and Collector are dereferenced here.
		/// </summary>
		public void Dispose()
		{
			hostEvents.HostNameChanged -= GenerateEditor;
			Collector.CommentsChanged -= DeleteBitmap;
			FindXmlFile -= GenerateServer;
			cancellation.Cancel();
			syncEvent.Set();
		}

		private bool JoinMenuItem(IComment comment)
		{
			return comment.Date <= ViewRightTime && comment.Date >= ViewLeftTime;
		}

		/// <summary>
		/// Snapshot of view and cache state, used to decide whether a load pass has anything new to
		/// do.
		/// </summary>
		public class AssistantFactory
		{
			private long oldestContained;
			private long newestContained;
			private long viewLeftTicks;
			private long viewRightTicks;
			private long ticksPerPoint;
			private long oldestPossibleTicks;
			private long mostRecentTicks;
			private int plotPointCount;
			private TimeSpan viewPeriod;
			private bool jitterEnabled;
			private bool routeGraphEnabled;

			public long OldestContained
			{
				get { return oldestContained; }
				set { oldestContained = value; }
			}

			public long NewestContained
			{
				get { return newestContained; }
				set { newestContained = value; }
			}

			public long ViewLeftTicks
			{
				get { return viewLeftTicks; }
				set { viewLeftTicks = value; }
			}

			public long ViewRightTicks
			{
				get { return viewRightTicks; }
				set { viewRightTicks = value; }
			}

			public long TicksPerPoint
			{
				get { return ticksPerPoint; }
				set { ticksPerPoint = value; }
			}

			public long OldestPossibleTicks
			{
				get { return oldestPossibleTicks; }
				set { oldestPossibleTicks = value; }
			}

			public long MostRecentTicks
			{
				get { return mostRecentTicks; }
				set { mostRecentTicks = value; }
			}

			public int PlotPointCount
			{
				get { return plotPointCount; }
				set { plotPointCount = value; }
			}

			public TimeSpan ViewPeriod
			{
				get { return viewPeriod; }
				set { viewPeriod = value; }
			}

			public bool JitterEnabled
			{
				get { return jitterEnabled; }
				set { jitterEnabled = value; }
			}

			public bool RouteGraphEnabled
			{
				get { return routeGraphEnabled; }
				set { routeGraphEnabled = value; }
			}

			/// <summary>
			/// Do the 2 values differ?
			/// </summary>
			public bool PublishGroup(AssistantFactory other)
			{
				// Compares ten fields; ViewPeriod is carried for SplitPage but is not part of the
				// comparison.
				bool equals = OldestContained == other.OldestContained && NewestContained == other.NewestContained &&
					ViewLeftTicks == other.ViewLeftTicks && ViewRightTicks == other.ViewRightTicks && TicksPerPoint == other.TicksPerPoint && OldestPossibleTicks == other.OldestPossibleTicks &&
					MostRecentTicks == other.MostRecentTicks && PlotPointCount == other.PlotPointCount && JitterEnabled == other.JitterEnabled &&
					RouteGraphEnabled == other.RouteGraphEnabled;

				return !equals;
			}
		}

		/// <summary>
		/// Result of ViewLine: the pixel heights of the grid lines, the millisecond step between
		/// them and the label format.
		/// </summary>
		public class QueueSerializer
		{
			private List<float> latencyHeights;
			private float latencyIncrement;
			private string formatString;

			/// <summary>
			/// Default label for whole-number steps; ViewLine replaces it when the step has
			/// decimals.
			/// </summary>
			public QueueSerializer()
			{
				FormatString = "{0}ms";
			}

			public List<float> LatencyHeights
			{
				get { return latencyHeights; }
				set { latencyHeights = value; }
			}

			public float LatencyIncrement
			{
				get { return latencyIncrement; }
				set { latencyIncrement = value; }
			}

			public string FormatString
			{
				get { return formatString; }
				set { formatString = value; }
			}
		}
	}
}
