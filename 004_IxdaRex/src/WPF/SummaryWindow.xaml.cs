/*
 * Shows one summary in a dockable window. The constructor builds a MemoryDictionary model from the
 * connection's ping server, feeds an observable list of HopRow rows and a SymbolQueue of time
 * graphs into traceGrid, and wires grid, control-panel and command events to the handlers below.
 * Model notifications and late work are handed to ProjectQueue.PublishGroup with the window's
 * Dispatcher before rows, graphs or panel fields change. Most menu and command actions start from
 * the grid's current selection and reduce it either to distinct collectors or, through
 * summaryModel.ClearRegistry, to entries. configurationId and traceInterval are shared state: the
 * control panel edits them and new or restarted collectors take them. FindXmlFile saves hosts and
 * time-graph flags, and NavigateDisk with RestoreTimeGraphs replays them once the grid has loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CoreLib;
using Remoting;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;
using Seldevel.ViewModel;
using LocalizationResources;
using WebInterface;
using System.Collections.ObjectModel;
using System.Collections;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Controls.Primitives;
using Seldevel.Alerts;

namespace IxdaRex.WPF
{
	public partial class SummaryWindow : FormDictionary
	{
		/// <summary>
		/// Taken from MainWindow.Instance at construction and used to open trace windows for
		/// clicked or selected rows.
		/// </summary>
		private MainWindow mainWindow;

		/// <summary>
		/// The connection's ping server; the model is built on it, and miCloseSummary_Click deletes
		/// the summary through it.
		/// </summary>
		private IPingServer pingServer;

		/// <summary>
		/// Public so that AddToSummaryClick, running in another SummaryWindow, can add hosts
		/// through targetSummary.summaryModel.
		/// </summary>
		public MemoryDictionary summaryModel;

		/// <summary>
		/// Looked up by host through AllocateFile; a null result is how ToggleTimeGraph decides a
		/// row has no graph yet.
		/// </summary>
		private SymbolQueue timeGraphs;

		/// <summary>
		/// Rows shown by traceGrid; every change to this collection refreshes the target-count
		/// label through HopRows_CollectionChanged.
		/// </summary>
		private ObservableCollection<HopRow> hopRows;

		/// <summary>
		/// Starts as the summary's ConfigurationID and is replaced when the filter combo selection
		/// changes; new collectors, restarts and ApplyConfiguration all use the current value.
		/// </summary>
		private string configurationId;

		/// <summary>
		/// Starts from the shared DefaultTraceInterval; ApplyTraceInterval writes to both this
		/// field and the shared default, and NavigateDisk restores it from saved milliseconds.
		/// </summary>
		private TimeSpan traceInterval;

		/// <summary>
		/// One object is handed to the model, the time graphs and traceGrid; UnregisterPlugin
		/// updates it in place with CopyFrom rather than assigning a new object.
		/// </summary>
		private DisplaySettings displaySettings;

		/// <summary>
		/// The window of one summary: its model, its hop rows and time graphs, and every handler of
		/// its bar, grid and menu joined.
		/// </summary>
		public SummaryWindow(ServerConnection connection, global::ActiproSoftware.Windows.Controls.Docking.DockSite site, ISummary summary, bool isNew)
			: base(connection, site, false, false)
		{
			InitializeComponent();
			mainWindow = MainWindow.Instance;
			pingServer = connection.PingServer;
			configurationId = summary.ConfigurationID;
			// Because ApplyTraceInterval also writes this shared default, a newly opened summary
			// starts with the last interval applied in any summary window.
			traceInterval = ServerInvoker.EphemeralSettings.DefaultTraceInterval;
			displaySettings = MainWindow.Settings.GetDefaultClientConfiguration().DisplaySettings;
			// Everything wired below reads summaryModel, so the model must exist before ViewModel,
			// timeGraphs or traceGrid are set up.
			summaryModel = new MemoryDictionary(pingServer, summary, displaySettings, MainWindow.Instance.GeneralSettings, connection.SummaryColumnDefs, connection.License.EffectiveMode, isNew);
			summaryModel.OnDataChanged += MainWindow.ExceptionHandler.FindAssistant;
			ViewModel = summaryModel;
			Title = summaryModel.Name;
			hopRows = new ObservableCollection<HopRow>();
			// Subscribed before the collection is handed to traceGrid, so every row the grid adds
			// or removes updates the target count.
			hopRows.CollectionChanged += HopRows_CollectionChanged;
			// GraphTemporals and TgvmCollection both cast summaryModel to XmlFileScope, so this
			// line has to follow the model's creation.
			timeGraphs = new SymbolQueue(GraphTemporals, displaySettings, TgvmCollection, timeGraphItems, true, timeGraphScrollViewer);
			timeGraphs.CollectionChanged += TimeGraphs_CollectionChanged;
			traceGrid.Initialize(displaySettings, MainWindow.Instance.GeneralSettings, hopRows, timeGraphs, summaryModel.ColDefs, summaryModel.DefaultColDefs, ContextMenu, true, new ServerEventArgs(summaryModel, Dispatcher));
			// Host changes are not applied inline: OnSummaryChanged runs through
			// ProjectQueue.PublishGroup with this window's Dispatcher before it touches hopRows.
			summaryModel.DeleteVector += change => ProjectQueue.PublishGroup(Dispatcher, () => OnSummaryChanged(change));
			summaryModel.SaveServer += RenameSummary;
			// Any change to the grid's selection reloads the control panel, because the interval
			// and filter fields there describe the selected collectors.
			SubscribeSelectionChanged(RefreshControlPanel);
			SubscribeConfigurationChanged(OnConfigurationChanged);
			traceGrid.IPColumnClicked += summaryGrid_IPColumnClicked;
			traceGrid.ReResolveDnsRequest += ForwardHostEvent;
			traceGrid.RenameRequest += ForwardHostTextEvent;
			// Assigned with = rather than +=, so this replaces any handler already set on
			// IconDoubleClicked.
			traceGrid.IconDoubleClicked = TimeGraphToggleRequested;
			controlPanel.FilterComboBox.SelectionChanged += SettingsComboBox_SelectionChanged;
			controlPanel.TransDest.TargetEntered += OnTargetEntered;
			// Focusing the target box clears the grid selection, so panel edits made while typing
			// a new target do not reach the collectors that were selected before.
			controlPanel.TransDest.jx.GotFocus += TargetEditBox_GotFocus;
			controlPanel.ActionButton.Click += AddTargetButton_Click;
			// Redo is reused for reset-and-restart and is gated by
			// CommandResetAndRestart_CanExecute; Stop is reused for stopping the selected traces.
			controlPanel.PrimaryCommandBinding.Command = ApplicationCommands.Redo;
			controlPanel.PrimaryCommandBinding.CanExecute += CommandResetAndRestart_CanExecute;
			controlPanel.PrimaryCommandBinding.Executed += CommandResetAndRestart_Executed;
			controlPanel.SecondaryCommandBinding.Command = ApplicationCommands.Stop;
			controlPanel.SecondaryCommandBinding.Executed += CommandStopTrace_Executed;
			TgvmCollection.QuoteDrive += OnTimeGraphChanged;
			GraphTemporals.UnregisterPlugin += QueueTraceGridTimeUpdate;
			controlPanel.QuoteBookmark(GraphTemporals);
			// ApplyTraceInterval is paired with the interval box; it returns the display form of
			// the interval it actually applied.
			AspectInfo.PublishGroup(controlPanel.TransGuard, ApplyTraceInterval);
			// Runs after traceGrid.Initialize so the grid already exists when its maximum latency
			// is set.
			AttachTraceGrid();
			// Raised last, once the model and every handler are in place.
			ViewModelInitialized?.Invoke();
		}

		/// <summary>
		/// A host joins or leaves the summary: its row is added or removed.
		/// </summary>
		private void OnSummaryChanged(NetworkFactory change)
		{
			// Changes that carry no row are ignored.
			var row = change.TargetItem?.ln;
			if (row == null)
			{
				return;
			}
			if (change.Change == SummaryChangeType.HostRemoved)
			{
				// The row is matched by reference on TraceGraphRow; if no HopRow holds it, nothing
				// is removed.
				var hopRow = hopRows.FirstOrDefault((HopRow candidate) => candidate.TraceGraphRow == row);
				if (hopRow != null)
				{
					hopRows.Remove(hopRow);
				}
				return;
			}
			// Any change other than HostRemoved adds the row to the grid.
			traceGrid.AddHopRow(row, true, true);
		}

		protected override Seldevel.ViewModel.WindowDetails FindXmlFile()
		{
			// TraceInterval is stored in milliseconds, and NavigateDisk reads it back with
			// TimeSpan.FromMilliseconds; an interval of 2.5 seconds is saved as 2500.
			SummaryWindowDetails details = new SummaryWindowDetails
			{
				IsAllTargets = IsAllTargets,
				SummaryUniqueID = summaryModel.UniqueID,
				TraceInterval = traceInterval.TotalMilliseconds
			};
			// One SummaryHostDetails per model entry. RestoreTimeGraphs later matches each one by
			// HostID and SessionID, so both are saved along with the time-graph flag.
			foreach (BookmarkEventArgs entry in summaryModel.IncreasePlugin())
			{
				details.Items.Add(new SummaryHostDetails
				{
					SessionID = entry.SessionID,
					HostID = entry.lo.HostID,
					ShowTimeGraph = TgvmCollection.EnableVector(entry.lo)
				});
			}
			return details;
		}

		/// <summary>
		/// The mirror of miPause_Click: each paused collector of the selected rows runs again.
		/// </summary>
		private void miResume_Click(object sender, RoutedEventArgs e)
		{
			// Rows are reduced to distinct non-null collectors and copied with ToList before the
			// loop, so a collector shared by several selected rows is started only once.
			foreach (Seldevel.Controller.ICollector item in ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>()
														 .Select((HopRow row) => row.TraceGraphRow?.Collector)
														 .Where((Seldevel.Controller.ICollector collector) => collector != null)
														 .Distinct()
														 .ToList())
			{
				// Only paused collectors are started; running or closed ones are left as they are.
				if (item.GetStatus() == CollectorStatus.Paused)
				{
					CollectorStatus collectorStatus = item.Start();
				}
			}
		}

		protected override BitmapQueue GraphTemporals
		{
			get
			{
				// The time-axis state comes from the model, seen through its XmlFileScope view.
				return ((XmlFileScope)summaryModel).ColumnQueue;
			}
		}

		public bool IsAllTargets
		{
			get
			{
				// Reads as false while summaryModel is null.
				return summaryModel?.IsAllTargets ?? false;
			}
		}

		public string ConfigID
		{
			get
			{
				return configurationId;
			}
		}

		public TimeSpan LastTraceInterval
		{
			get
			{
				return traceInterval;
			}
		}

		public override ImageStream TraceGrid
		{
			get
			{
				return traceGrid;
			}
		}

		public override AddinManager TgvmCollection
		{
			get
			{
				return ((XmlFileScope)summaryModel).TgvmCollection;
			}
		}

		public override global::ActiproSoftware.Windows.Controls.Docking.ToolWindow AlertToolWindow
		{
			get
			{
				return alertToolWindow;
			}
		}

		public override global::ActiproSoftware.Windows.Controls.Docking.DockSite EmbeddedDockSite
		{
			get
			{
				return dockSite;
			}
		}

		/// <summary>
		/// Raised at the end of PublishGroup, after the model is disposed and the window has left
		/// summaryWindows.
		/// </summary>
		public event Action Closed;

		protected override DialogContext ControlPanelControl
		{
			get
			{
				return controlPanel;
			}
		}

		protected override event Action ViewModelInitialized;

		private void QueueTraceGridTimeUpdate()
		{
			// Background priority places the label update behind normal-priority dispatcher work.
			ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, new Action(UpdateTraceGridTime), DispatcherPriority.Background);
		}

		private void CommandResetAndRestart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Reset-and-restart can run only when UncheckPane yields at least one item.
			e.CanExecute = UncheckPane().Any();
		}

		private void CommandResetAndRestart_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ResetAndRestartSelected();
		}

		private void CommandStopTrace_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			StopSelectedTraces();
		}

		private void OnTimeGraphChanged(StoreFactory change)
		{
			// DisposeProcess is called on the new graph right away, on the thread that raised the
			// event; only the row update below is dispatched.
			if (change.TimegraphAdded)
			{
				change.NewTimeGraphVM.DisposeProcess();
			}
			ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, new Action(delegate
			{
				HopRow hopRow = traceGrid.FindHopRow(change.HostID, change.CollectorID);
				if (hopRow != null)
				{
					// The flag is recomputed from TgvmCollection when the dispatched action runs,
					// rather than copied from TimegraphAdded, so it reflects the collection's
					// state at that moment.
					hopRow.HasTimeGraph = ((XmlFileScope)summaryModel).TgvmCollection.EnableVector(change.HostID, change.CollectorID);
				}
			}), DispatcherPriority.Normal);
		}

		private void AttachTraceGrid()
		{
			// The grid's latency scale is taken from the model's MaxStatValue before the model's
			// DisableDrive call.
			traceGrid.SetGraphMaxLatency(summaryModel.MaxStatValue);
			summaryModel.DisableDrive();
		}

		private void InvokeLater(Action action)
		{
			// The action is queued twice: first at Background, then at Normal from inside that
			// item, so it runs only after the outer Background item is reached.
			ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, new Action(delegate
			{
				ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, action, DispatcherPriority.Normal);
			}), DispatcherPriority.Background);
		}

		private void OnConfigurationChanged(IConfigurationChangedArgs args)
		{
			// The change arguments are not used; the whole control panel is reloaded from the
			// current selection.
			ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, new Action(RefreshControlPanel), DispatcherPriority.Normal);
		}

		private void TargetEditBox_GotFocus(object sender, RoutedEventArgs e)
		{
			traceGrid.ClearSelection();
		}

		private async void RefreshControlPanel()
		{
			try
			{
				// The panel describes only the selected entries returned by FindPartition; with
				// none selected it keeps whatever it showed before.
				List<BookmarkEventArgs> list = FindPartition();
				if (list.Count == 0)
				{
					return;
				}
				// The first entry's configuration ID and interval are the starting values that
				// every other selected entry is compared against.
				string firstConfigId = await list[0].Collector.GetConfigurationIDAsync();
				TimeSpan? interval = await list[0].Collector.GetTraceIntervalAsync();
				ToolbarInfo toolbarInfo = MainWindow.Instance.ob.FirstOrDefault((ToolbarInfo info) => VectorSerializer.PublishGroup(info.ID, firstConfigId));
				if (toolbarInfo == null)
				{
					// When no toolbar entry passes VectorSerializer.PublishGroup against the first
					// configuration ID, the first toolbar entry is used; it is null only when that
					// list is empty.
					toolbarInfo = MainWindow.Instance.ob.FirstOrDefault();
				}
				foreach (BookmarkEventArgs item in list)
				{
					// Once both the interval and the toolbar entry have been cleared, further
					// entries cannot change the result, so the loop stops early.
					if (!interval.HasValue && toolbarInfo == null)
					{
						break;
					}
					if (interval.HasValue)
					{
						TimeSpan itemInterval = await item.Collector.GetTraceIntervalAsync();
						if (WindowSerializerSymbolDictionary.PublishGroup(interval.GetValueOrDefault(), itemInterval))
						{
							// A cleared interval shows as empty text in the box below.
							interval = null;
						}
					}
					if (toolbarInfo != null)
					{
						string configId = await item.Collector.GetConfigurationIDAsync();
						if (configId != null && PcitureTable.PublishGroup(toolbarInfo?.ID, configId))
						{
							// A cleared toolbar entry leaves the filter combo with no selection
							// (index -1).
							toolbarInfo = null;
						}
					}
				}
				controlPanel.TransGuard.Text = ((!interval.HasValue) ? "" : TimeSpanParser.ToDisplayString(interval.Value));
				if (toolbarInfo == null)
				{
					controlPanel.FilterComboBox.SelectedIndex = -1;
				}
				else
				{
					controlPanel.FilterComboBox.SelectedItem = toolbarInfo;
				}
				// Enabling is chosen in three ways: IsMagnetoOnline enables all three fields; a
				// single entry disables the interval and filter when its SentinelID passes
				// VectorSerializer.PublishGroup against any entry in Sentinels; for several
				// entries, the fields are disabled only when every entry traces the full route.
				if (MainWindow.Instance.IsMagnetoOnline)
				{
					ControlPanelControl.TransGuard.IsEnabled = true;
					ControlPanelControl.FilterComboBox.IsEnabled = true;
					ControlPanelControl.TestHostComboBox.IsEnabled = true;
				}
				else if (list.Count == 1)
				{
					BookmarkEventArgs onlyEntry = list[0];
					if (MainWindow.Instance.Sentinels.Any((Seldevel.Controller.ClientSentinelInfo sentinel) => VectorSerializer.PublishGroup(sentinel.UniqueID, onlyEntry.Collector.SentinelID)))
					{
						ControlPanelControl.TransGuard.IsEnabled = false;
						ControlPanelControl.FilterComboBox.IsEnabled = false;
					}
					else
					{
						ControlPanelControl.TransGuard.IsEnabled = true;
						ControlPanelControl.FilterComboBox.IsEnabled = true;
					}
				}
				else
				{
					List<BookmarkEventArgs> matching = list.Where((BookmarkEventArgs entry) => entry.Collector.IsTracingToFullRoute()).ToList();
					if (matching.Count != 0)
					{
						if (matching.Count == list.Count)
						{
							controlPanel.TransGuard.IsEnabled = false;
							controlPanel.FilterComboBox.IsEnabled = false;
						}
						else
						{
							// A mixed selection, where some but not all entries trace the full
							// route, is cleared. That raises SelectionChanged, which re-enters
							// this method with an empty list and returns early; then the message
							// is shown.
							traceGrid.list.SelectedItems.Clear();
							MessageBox.Show(MainWindow.Instance, MemoryConverter.PublishGroup(53005), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						}
					}
				}
			}
			catch (Exception arg)
			{
				// This is an async void handler, so failures are reported here instead of being
				// lost.
				MainWindow.ExceptionHandler.FindAssistant(arg);
			}
		}

		private void RenameSummary(string summaryId, string newName)
		{
			// Dispatcher.Invoke runs the update synchronously on the UI thread, so the title has
			// changed by the time this method returns.
			object obj = ((DispatcherObject)this).Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
			{
				// Only acts when VectorSerializer.PublishGroup holds for summaryId and this
				// model's UniqueID as text; other summaries' renames are ignored.
				if (VectorSerializer.PublishGroup(summaryId, summaryModel.UniqueID.ToString()))
				{
					((global::ActiproSoftware.Windows.Controls.Docking.DockingWindow)this).Title = newName;
					PageSettings.PublishGroup(new QueueSettings
					{
						SummaryId = summaryId,
						NewName = newName
					});
				}
			}));
		}

		private void summaryGrid_IPColumnClicked(object sender, MouseButtonEventArgs e)
		{
			// Clicks that do not resolve to a TextBlock are ignored.
			if (!(DriveStreamSymbolDictionary.PublishGroup(e.Source) is TextBlock textBlock))
			{
				return;
			}
			HopRow hopRow = VectorFactorySymbolDictionary.PublishGroup(textBlock.DataContext);
			// The final row does not open a trace window, and neither does a row with no matching
			// entry.
			if (hopRow != null && !hopRow.IsFinalRow)
			{
				BookmarkEventArgs bookmarkEventArgs = summaryModel.ClearRegistry(hopRow.Collector.CollectorID, hopRow.Host.HostID);
				if (bookmarkEventArgs != null)
				{
					TraceWindow traceWindow = mainWindow.OpenTraceWindow(bookmarkEventArgs.Collector, true);
				}
			}
		}

		private string ApplyTraceInterval(string text, bool keepCurrent = false)
		{
			// The typed text is parsed first; when DialogScope.PublishGroup holds against zero, or
			// keepCurrent is set, the current interval is used instead.
			TimeSpan timeSpan = TimeSpanParser.TimeSpanFromString(text);
			if (DialogScope.PublishGroup(timeSpan, TimeSpan.Zero) || keepCurrent)
			{
				timeSpan = this.traceInterval;
			}
			// When WindowSerializerSymbolDictionary.PublishGroup holds for the old and new
			// interval, the new one is stored here and as the shared default for new windows.
			if (WindowSerializerSymbolDictionary.PublishGroup(this.traceInterval, timeSpan))
			{
				this.traceInterval = timeSpan;
				ServerInvoker.EphemeralSettings.DefaultTraceInterval = timeSpan;
			}
			// The interval is pushed to the selection in every case, and the box then shows the
			// display form of the interval that was applied.
			ApplyTraceIntervalToSelection(timeSpan);
			return TimeSpanParser.TimeSpanToDisplay(timeSpan);
		}

		private void ApplyTraceIntervalToSelection(TimeSpan interval)
		{
			// The selection is read here on the UI thread, because FindPartition reads
			// SelectedItems; only the collector calls go to the thread pool.
			List<BookmarkEventArgs> list = FindPartition();
			Task.Run((Action)delegate
			{
				foreach (BookmarkEventArgs current in list)
				{
					TimeSpan currentInterval = current.Collector.GetTraceInterval();
					// A collector is updated only when its current interval passes
					// WindowSerializerSymbolDictionary.PublishGroup against a zero TimeSpan and
					// against the new interval.
					if (WindowSerializerSymbolDictionary.PublishGroup(currentInterval, default(TimeSpan)) && WindowSerializerSymbolDictionary.PublishGroup(currentInterval, interval))
					{
						current.Collector.SetTraceInterval(interval);
					}
				}
			});
		}

		private void ToggleTimeGraph(HopRow row)
		{
			// A row whose host has no time graph gets one; a row whose host already has one loses
			// it.
			if (timeGraphs.AllocateFile(row?.TraceGraphRow?.Host) == null)
			{
				ShowTimeGraph(row);
				return;
			}
			HideTimeGraph(row);
		}

		private void ShowTimeGraph(HopRow row)
		{
			// The model creates the graph for the row's collector and host, and the row's flag is
			// set without waiting for the collection event.
			summaryModel.DisconnectDatabase(row?.TraceGraphRow?.Collector, row?.TraceGraphRow?.Host);
			row.HasTimeGraph = true;
		}

		private void HideTimeGraph(HopRow row)
		{
			MenuList timeGraph = timeGraphs.AllocateFile(row?.TraceGraphRow?.Host);
			// When no graph exists for the host, the row's flag is left unchanged.
			if (timeGraph != null)
			{
				((XmlFileScope)summaryModel).TgvmCollection.GenerateServer(timeGraph.GraphVM.Host);
				row.HasTimeGraph = false;
			}
		}

		protected override void QuoteBookmark()
		{
			// Calls from other threads re-post this method to the Dispatcher and return, so the
			// controls below are only touched on the UI thread.
			if (!((DispatcherObject)this).Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, new Action(QuoteBookmark), DispatcherPriority.Normal);
				return;
			}
			try
			{
				// The test-host controls appear only when IsMagnetoEnabled is true and the license
				// mode is not Free.
				bool showSettings = MainWindow.Instance.IsMagnetoEnabled && MainWindow.Instance.License.EffectiveMode != LicenseStatusMode.Free;
				Visibility visibility = showSettings ? Visibility.Visible : Visibility.Collapsed;
				controlPanel.TestHostComboBox.Visibility = visibility;
				controlPanel.TestHostPanel.Visibility = visibility;
				controlPanel.UnregisterPlugin();
			}
			catch (Exception ex)
			{
				MainWindow.ExceptionHandler.FindAssistant(ex);
			}
		}

		public override void UnregisterPlugin()
		{
			// When configurationId names no stored configuration, displaySettings keeps its
			// current values and the combo selection is left as it is.
			ClientConfiguration configuration = MainWindow.Settings.GetClientConfiguration(configurationId);
			if (configuration != null)
			{
				displaySettings.CopyFrom(configuration.DisplaySettings);
				foreach (ToolbarInfo info in MainWindow.Instance.ob)
				{
					if (VectorSerializer.PublishGroup(info.ID, configurationId))
					{
						// The handler is detached while the combo is set, because
						// SettingsComboBox_SelectionChanged calls this method again.
						controlPanel.FilterComboBox.SelectionChanged -= SettingsComboBox_SelectionChanged;
						controlPanel.FilterComboBox.SelectedItem = info;
						controlPanel.FilterComboBox.SelectionChanged += SettingsComboBox_SelectionChanged;
						break;
					}
				}
			}
			else
			{
				configuration = MainWindow.Settings.GetDefaultClientConfiguration();
			}
			controlPanel.UncheckPane(GraphTemporals);
			// The warn and critical latency levels are shown as plain text in the command bar.
			controlPanel.CommandBar.captionText.Text = displaySettings.LatencyLevelWarn.ToString();
			controlPanel.CommandBar.valueText.Text = displaySettings.LatencyLevelCritical.ToString();
			QuoteBookmark();
			if (timeGraphs != null)
			{
				// Each time graph gets the display settings of its own collector's configuration,
				// which can differ from this window's configurationId.
				ApplyDisplaySettings(timeGraphs.Select((MenuList timeGraph) => new ValueTuple<string, Action<DisplaySettings>>(timeGraph.GraphVM.Collector.GetConfigurationID(), delegate (DisplaySettings settings)
				{
					timeGraph.DisplaySettings = settings;
				})));
			}
			if (TraceGrid != null)
			{
				ApplyDisplaySettings(TraceGrid.GetSettingsUpdaters());
			}
		}

		private void ApplyDisplaySettings(IEnumerable<(string, Action<DisplaySettings>)> targets)
		{
			if (targets == null)
			{
				return;
			}
			// Each configuration ID is looked up once per call. With graphs whose IDs are "A", "A"
			// and "B", there are two lookups, and both "A" graphs get the same object.
			Dictionary<string, DisplaySettings> settingsById = new Dictionary<string, DisplaySettings>();
			foreach ((string, Action<DisplaySettings>) target in targets)
			{
				// Targets with a null or empty ID are skipped and keep their current settings.
				if (!string.IsNullOrEmpty(target.Item1))
				{
					if (!settingsById.ContainsKey(target.Item1))
					{
						// An ID with no stored configuration falls back to the default
						// configuration's settings.
						settingsById[target.Item1] = (MainWindow.Settings.GetClientConfiguration(target.Item1) ?? MainWindow.Settings.GetDefaultClientConfiguration()).DisplaySettings;
					}
					target.Item2(settingsById[target.Item1]);
				}
			}
		}

		private void SettingsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ToolbarInfo info = AspectInvokerSymbolDictionary.PublishGroup(controlPanel.FilterComboBox.SelectedItem);
			// A cleared combo selection changes nothing.
			if (info == null)
			{
				return;
			}
			// The order matters: the model gets the new ID first, EnableReference then pushes it
			// to the selected collectors, and UnregisterPlugin reloads display settings for it.
			configurationId = info.ID;
			((XmlFileScope)summaryModel).NavigateControl(configurationId);
			EnableReference();
			UnregisterPlugin();
		}

		public void NavigateDisk(SummaryWindowDetails details)
		{
			Seldevel.ViewModel.WindowDetails windowDetails = details;
			// FocusPeriod is in milliseconds: 30000 focuses on 30 seconds. -1 selects TimeGraph and -2
			// selects All. Zero and other negative values keep the current mode.
			if (windowDetails.FocusPeriod > 0d)
			{
				TimeSpan focusPeriod = TimeSpan.FromMilliseconds(windowDetails.FocusPeriod);
				GraphTemporals.InteractionMode = BitmapQueue.PackageCollection.Live;
				GraphTemporals.FocusPeriod = focusPeriod;
			}
			else if (windowDetails.FocusPeriod == -1d)
			{
				GraphTemporals.InteractionMode = BitmapQueue.PackageCollection.TimeGraph;
			}
			else if (windowDetails.FocusPeriod == -2d)
			{
				GraphTemporals.InteractionMode = BitmapQueue.PackageCollection.All;
			}
			// The saved time-graph period is applied only when it passes
			// WindowSerializerSymbolDictionary.PublishGroup against a zero TimeSpan.
			if (WindowSerializerSymbolDictionary.PublishGroup(windowDetails.TimeGraphViewPeriod, default(TimeSpan)))
			{
				GraphTemporals.TimeGraphPeriod = windowDetails.TimeGraphViewPeriod;
			}
			// When ClearIcon returns true, it overrides the saved mode with a five-minute,
			// live-scrolling time-graph view.
			if (summaryModel.ClearIcon())
			{
				GraphTemporals.InteractionMode = BitmapQueue.PackageCollection.TimeGraph;
				GraphTemporals.TimeGraphPeriod = TimeSpan.FromMinutes(5d);
				GraphTemporals.IsLiveScrolling = true;
			}
			controlPanel.UncheckPane(GraphTemporals);
			UnregisterPlugin();
			// Saved milliseconds become the window interval: 5000 becomes 5 seconds, shown in the
			// interval box.
			traceInterval = TimeSpan.FromMilliseconds(details.TraceInterval);
			controlPanel.TransGuard.Text = TimeSpanParser.TimeSpanToDisplay(traceInterval);
			// Time graphs need the grid's rows, so the restore waits for UserControlLoaded. The
			// continuation is not tied to the UI thread, so the restore is handed back to the
			// Dispatcher.
			Task loaded = traceGrid.UserControlLoaded.ContinueWith((Task loadedTask) =>
			{
				ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, new Action(delegate
				{
					RestoreTimeGraphs(details);
				}), DispatcherPriority.Normal);
			});
		}

		private void RestoreTimeGraphs(SummaryWindowDetails details)
		{
			ReadOnlyCollection<BookmarkEventArgs> entries = summaryModel.IncreasePlugin();
			foreach (SummaryHostDetails hostDetails in details.Items)
			{
				if (hostDetails.ShowTimeGraph)
				{
					// Saved hosts are matched to live entries by HostID and SessionID; saved hosts
					// with no live match are skipped.
					BookmarkEventArgs entry = entries.FirstOrDefault((BookmarkEventArgs candidate) => candidate.lo.HostID == hostDetails.HostID && VectorSerializer.PublishGroup(candidate.SessionID, hostDetails.SessionID));
					// A graph is created only when TgvmCollection does not already show one for
					// the host, so replaying the same details does not add a second graph.
					if (entry != null && !((XmlFileScope)summaryModel).TgvmCollection.EnableVector(entry.lo))
					{
						summaryModel.DisconnectDatabase(entry.Collector, entry.lo);
					}
				}
			}
			Seldevel.ViewModel.WindowDetails windowDetails = details;
			if (windowDetails.ColumnDisplayStates != null)
			{
				traceGrid.ApplyColumnLayout(windowDetails.ColumnDisplayStates);
			}
		}

		public override void AllocateFile(IClientTransport transport, bool isConnected)
		{
			// The transport and connection flag are not used; only a summary of all targets reacts
			// here, by calling DeleteEditor on its model.
			if (IsAllTargets)
			{
				summaryModel.DeleteEditor();
			}
		}

		public Task<ICollector> ViewLine(IPAddress address)
		{
			// The address text serves as the target and the hostname is left empty; the window's
			// current configuration and interval are used.
			return summaryModel.UpdateBuilder(address.ToString(), "", address, configurationId, traceInterval, true);
		}

		public Task<ICollector> AddOutline(IPAddress address, long sentinelId)
		{
			return summaryModel.ViewPackage(address.ToString(), configurationId, traceInterval, sentinelId);
		}

		private async void AddTargetFromTextBox()
		{
			string target = controlPanel.TransDest.jx.Text;
			// An empty box only takes focus back; this return comes before the try, so the box is
			// not cleared.
			if (string.IsNullOrEmpty(target))
			{
				bool num = controlPanel.TransDest.jx.Focus();
				return;
			}
			CoreLib.PageProvider targetHostAndName = null;
			try
			{
				targetHostAndName = CoreLib.PageProvider.Parse(target, false);
				MainWindow.Instance.TargetHistoryItemList.NavigateControl(target);
				IPAddress targetIP = targetHostAndName.IPAddress;
				// When ResolveBitmap returns a sentinel, the collector is created through it with
				// a progress dialog; otherwise it is created directly, resolving the address first
				// if needed.
				Seldevel.Controller.ClientSentinelInfo sentinel = ResolveBitmap();
				if (sentinel != null)
				{
					Task<Seldevel.Controller.ICollector> collectorTask = summaryModel.ViewPackage(target, configurationId, traceInterval, sentinel.ID);
					controlPanel.IsEnabled = false;
					controlPanel.TransDest.jx.IsEnabled = false;
					CancellationTokenSource cancel = new CancellationTokenSource();
					// When the dialog is cancelled, CloseWhenCreated waits for the collector that
					// is still being created and closes it.
					using (cancel.Token.Register(delegate
					{
						CloseWhenCreated(collectorTask);
					}))
					{
						BuilderManager.NavigateControl(OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(53114), sentinel.Name), collectorTask, MainWindow.Instance, null, default(TimeSpan), true, cancel, false, null, false);
						Seldevel.Controller.ICollector newCollector = await collectorTask;
					}
				}
				else
				{
					// When ConfigTypeSymbolDictionary.PublishGroup holds for the parsed address,
					// it is replaced by the result of ViewEventArgs.PublishGroup before the
					// collector is made.
					if (Utils.ConfigTypeSymbolDictionary.PublishGroup(targetIP))
					{
						targetIP = await ViewEventArgs.PublishGroup(targetHostAndName);
					}
					controlPanel.IsEnabled = false;
					controlPanel.TransDest.jx.IsEnabled = false;
					Seldevel.Controller.ICollector newCollector = await summaryModel.UpdateBuilder(target, targetHostAndName.Hostname, targetIP, configurationId, traceInterval, true);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (SelectionOptions ex)
			{
				controlPanel.AllocateFile(ex.Message);
			}
			catch (SocketException ex2)
			{
				// The socket error text gets four arguments: the unparsed target, a newline, the
				// native error code and the SocketError value.
				string text = MemoryConverter.PublishGroup(53149);
				object[] array = DeviceManager.PublishGroup(4);
				array[0] = targetHostAndName.FullUnparsedEnhanced;
				array[1] = Environment.NewLine;
				array[2] = ex2.NativeErrorCode;
				array[3] = ex2.SocketErrorCode;
				string val = string.Format(text, array);
				controlPanel.AllocateFile(val);
			}
			catch (DiskHelper diskHelper)
			{
				controlPanel.AllocateFile(((Exception)diskHelper).Message);
			}
			catch (Exception arg)
			{
				MainWindow.ExceptionHandler.FindAssistant(arg);
			}
			finally
			{
				// Whatever the outcome, the panel is re-enabled, the drop-down closed and the box
				// cleared and refocused, so a failed add does not leave the panel locked.
				controlPanel.IsEnabled = true;
				controlPanel.TransDest.jv.IsDropDownOpen = false;
				controlPanel.TransDest.jx.IsEnabled = true;
				controlPanel.TransDest.jx.Clear();
				bool num2 = controlPanel.TransDest.jx.Focus();
			}
		}

		private async void CloseWhenCreated(Task<Seldevel.Controller.ICollector> collectorTask)
		{
			try
			{
				Seldevel.Controller.ICollector val = await collectorTask;
				// The collector is closed through MainWindow.Instance.PingServer, not this
				// window's pingServer field.
				MainWindow.Instance.PingServer.CloseCollector(val.CollectorID);
			}
			catch (Exception ex)
			{
				MainWindow.ExceptionHandler.FindAssistant(ex);
			}
		}

		private void SortTimeGraphs()
		{
			// Time graphs are reordered to follow the order of hopRows, using only rows with
			// HasTimeGraph set.
			List<MenuList> list = hopRows.Where((HopRow row) => row.HasTimeGraph).Select(FindTimeGraph).ToList();
			timeGraphs.QuoteBookmark(list);
		}

		private void ResetContents()
		{
			// Time graphs are cleared at once, rows are cleared later through the Dispatcher, and
			// the model is disposed straight away.
			timeGraphs.Clear();
			ProjectQueue.PublishGroup(((DispatcherObject)this).Dispatcher, new Action(ClearHopRows), DispatcherPriority.Normal);
			((XmlFileScope)summaryModel).Dispose();
		}

		private void miRenameSummary_Click(object sender, RoutedEventArgs e)
		{
			ActivatorFactory activatorFactory = new ActivatorFactory(summaryModel.Name);
			activatorFactory.Owner = Window.GetWindow((DependencyObject)(object)this);
			bool? flag = activatorFactory.ShowDialog();
			bool result = true;
			// True only for an accepted dialog; a cancelled dialog (false) or one closed without a
			// result (null) keeps the old name.
			if (flag.GetValueOrDefault() == result & flag.HasValue)
			{
				summaryModel.Name = activatorFactory.colorInstance.Text;
				base.Title = summaryModel.Name;
			}
		}

		public List<BookmarkEventArgs> FindPartition()
		{
			// Keeps selected rows whose collector uses a sentinel, maps them through GetEntry, and
			// drops entries with no collector or a Closed collector. The interval, configuration,
			// route and trace-window actions all act on this list.
			return ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>().Where((HopRow row) => row.Collector.IsUsingSentinel()).Select(GetEntry).Where((BookmarkEventArgs entry) => entry?.Collector != null && entry.Collector.GetStatus() != CollectorStatus.Closed).ToList();
		}

		public void EnableReference()
		{
			// The configurationId in effect at this call is sent to each selected entry's
			// collector.
			FindPartition().ForEach(ApplyConfiguration);
		}

		private BookmarkEventArgs GetFocusedEntry()
		{
			HopRow hopRow = traceGrid.GetSelectedHopRow();
			if (hopRow == null)
			{
				return null;
			}
			// Returns null when no row is selected; otherwise returns the model's entry for that
			// row's collector and host.
			return summaryModel.ClearRegistry(hopRow.Collector.CollectorID, hopRow.Host.HostID);
		}

		private void miSortTimeGraphs_Click(object sender, RoutedEventArgs e)
		{
			SortTimeGraphs();
		}

		private void RouteAdjustmentClick(object sender, RoutedEventArgs e)
		{
			if (ActionEditorSymbolDictionary.PublishGroup(sender) is MenuItem menuItem)
			{
				List<BookmarkEventArgs> list = FindPartition();
				// The route direction comes from whether the lower-cased menu header contains a
				// localized string; AdjustRoute receives the opposite of targetFinalHop.
				bool targetFinalHop = menuItem.Header.ToString().ToLowerInvariant().Contains(MemoryConverter.PublishGroup(27183));
				// A single OutlineDictionary with one UTC timestamp and comment is shared by every
				// collector adjusted in this click.
				OutlineDictionary instance = new OutlineDictionary(DateTime.UtcNow, targetFinalHop ? LocalizationResources.Strings.ManualTraceFinalHopComment : LocalizationResources.Strings.ManualTraceFullRouteComment);
				using (List<BookmarkEventArgs>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.Collector.AdjustRoute(!targetFinalHop, instance);
					}
				}
			}
		}

		private void miPause_Click(object sender, RoutedEventArgs e)
		{
			IEnumerable<HopRow> source = ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>();
			// Grouping by collector and taking each group's collector gives one call per distinct
			// collector. Groups with a null collector are dropped, and only Running collectors are
			// paused.
			foreach (Seldevel.Controller.ICollector item in source.GroupBy((HopRow row) => row.TraceGraphRow?.Collector)
														 .Select((IGrouping<Seldevel.Controller.ICollector, HopRow> group) => group.First().TraceGraphRow?.Collector)
														 .Where((Seldevel.Controller.ICollector collector) => collector != null)
														 .ToList())
			{
				if (item.GetStatus() == CollectorStatus.Running)
				{
					CollectorStatus collectorStatus = item.Pause();
				}
			}
		}

		private void miResetAndRestart_Click(object sender, RoutedEventArgs e)
		{
			ResetAndRestartSelected();
		}

		private void ResetAndRestartSelected()
		{
			IEnumerable<HopRow> source = ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>();
			foreach (Seldevel.Controller.ICollector item in source.GroupBy((HopRow row) => row.TraceGraphRow?.Collector)
														 .Select((IGrouping<Seldevel.Controller.ICollector, HopRow> group) => group.First().TraceGraphRow?.Collector)
														 .Where((Seldevel.Controller.ICollector collector) => collector != null)
														 .ToList())
			{
				// One RestartCollector task is started per distinct collector. None is awaited
				// here; each task and FindAssistant are passed to
				// XmlFileOptionsSymbolDictionary.QuoteDrive.
				Utils.XmlFileOptionsSymbolDictionary.QuoteDrive(RestartCollector(item), MainWindow.ExceptionHandler.FindAssistant);
			}
		}

		private void StopSelectedTraces()
		{
			IEnumerable<HopRow> source = ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>();
			foreach (Seldevel.Controller.ICollector item in source.GroupBy((HopRow row) => row.TraceGraphRow?.Collector)
														 .Select((IGrouping<Seldevel.Controller.ICollector, HopRow> group) => group.First().TraceGraphRow?.Collector)
														 .Where((Seldevel.Controller.ICollector collector) => collector != null && collector.GetStatus() == CollectorStatus.Running)
														 .ToList())
			{
				CollectorStatus collectorStatus = item.Close(false);
			}
		}

		private async Task RestartCollector(Seldevel.Controller.ICollector collector)
		{
			// The alerts, target, interval, configuration and persistence mode are all read before
			// Close, because the replacement collector is built from them.
			IEnumerable<Seldevel.Alerts.ISessionAlertConfig> alertConfigs = ServerConnection.AlertSystem.GetAllAlertConfigsForSession(collector.SessionID);
			string hostname = collector.GetOriginalTargetWithAlias();
			TimeSpan targetProbeInterval = collector.GetTraceInterval();
			string configId = await collector.GetConfigurationIDAsync();
			global::Seldevel.Persistence.SessionPersistenceMode persistenceMode = await collector.GetPersistenceModeAsync();
			// The old collector is closed before the try, so it stays closed even when creating
			// the replacement fails or is cancelled.
			CollectorStatus collectorStatus = collector.Close(false);
			CoreLib.PageProvider targetHostAndName = null;

			try
			{
				targetHostAndName = CoreLib.PageProvider.Parse(hostname, false);
				IPAddress targetIP = targetHostAndName.IPAddress;
				// A missing address is resolved only for collectors with no sentinel ID.
				if (Utils.ConfigTypeSymbolDictionary.PublishGroup(targetIP) && string.IsNullOrEmpty(collector.SentinelID))
				{
					targetIP = await ViewEventArgs.PublishGroup(targetHostAndName);
				}
				if (collector.SentinelID != null)
				{
					// Collectors with a sentinel are recreated through their HubSentinelID; others
					// are recreated from the resolved address. Either way the old persistence mode
					// is applied to the new collector.
					collector = await summaryModel.ViewPackage(hostname, configId, targetProbeInterval, collector.HubSentinelID);
					await collector.SetPersistenceMode(persistenceMode).ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					collector = await summaryModel.UpdateBuilder(hostname, targetHostAndName.Hostname, targetIP, configId, targetProbeInterval, true);
					await collector.SetPersistenceMode(persistenceMode).ConfigureAwait(continueOnCapturedContext: false);
				}
				foreach (Seldevel.Alerts.ISessionAlertConfig item in alertConfigs)
				{
					// Each alert the old session belonged to is attached again under the new
					// collector's SessionID.
					ServerConnection.AlertSystem.AddHostToAlert(item.AlertID, collector.SessionID, item.HostID);
				}
			}
			catch (OperationCanceledException)
			{
				// A cancelled restart returns quietly without re-adding alerts.
				return;
			}
			catch (SelectionOptions ex)
			{
				controlPanel.AllocateFile(((Exception)ex).Message);
			}
			catch (SocketException ex2)
			{
				string text = MemoryConverter.PublishGroup(53149);
				object[] array = DeviceManager.PublishGroup(4);
				array[0] = targetHostAndName.FullUnparsedEnhanced;
				array[1] = Environment.NewLine;
				array[2] = ex2.NativeErrorCode;
				array[3] = ex2.SocketErrorCode;
				string val = string.Format(text, array);
				controlPanel.AllocateFile(val);
			}
			catch (DiskHelper diskHelper)
			{
				controlPanel.AllocateFile(((Exception)diskHelper).Message);
			}
			catch (Exception arg)
			{
				MainWindow.ExceptionHandler.FindAssistant(arg);
			}
		}

		private void miShowTrace_Click(object sender, RoutedEventArgs e)
		{
			List<BookmarkEventArgs> list = FindPartition();
			if (list == null)
			{
				return;
			}
			foreach (BookmarkEventArgs item in list)
			{
				// One trace window is opened per selected entry from FindPartition.
				TraceWindow traceWindow = MainWindow.Instance.OpenTraceWindow(item.Collector, true);
			}
		}

		private void miShowTimeGraph_Click(object sender, RoutedEventArgs e)
		{
			// Only rows where HasBitmaps is true are affected. The menu item's checked state
			// decides the outcome for all of them: show where no graph exists, or hide where one
			// does.
			foreach (HopRow item in ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>().Where((HopRow row) => row.HasBitmaps()))
			{
				if (showTimeGraphMenuItem.IsChecked)
				{
					if (!item.HasTimeGraph)
					{
						ShowTimeGraph(item);
					}
				}
				else if (!showTimeGraphMenuItem.IsChecked && item.HasTimeGraph)
				{
					HideTimeGraph(item);
				}
			}
		}

		private void miCloseTargets_Click(object sender, RoutedEventArgs e)
		{
			IEnumerable<HopRow> source = ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>();

			// Acts the same as StopSelectedTraces: each distinct Running collector of the
			// selection is closed.
			foreach (Seldevel.Controller.ICollector item in source.GroupBy((HopRow row) => row.TraceGraphRow?.Collector)
														 .Select((IGrouping<Seldevel.Controller.ICollector, HopRow> group) => group.First().TraceGraphRow?.Collector)
														 .Where((Seldevel.Controller.ICollector collector) => collector != null && collector.GetStatus() == CollectorStatus.Running)
														 .ToList())
			{
				CollectorStatus collectorStatus = item.Close(false);
			}
		}

		/// <summary>
		/// The model is disposed before this window leaves summaryWindows. Closed is raised last.
		/// </summary>
		public override void PublishGroup()
		{
			((XmlFileScope)summaryModel).Dispose();
			if (MainWindow.Instance != null)
			{
				MainWindow.Instance.summaryWindows?.Remove(this);
			}
			Closed?.Invoke();
		}

		private void miHideSummaryTab_Click(object sender, RoutedEventArgs e)
		{
			// Closes only the window; the summary itself is not deleted on the server.
			base.Close();
		}

		private void miCloseSummary_Click(object sender, RoutedEventArgs e)
		{
			// The server-side summary is deleted only when CanClose allows the window to close.
			if (base.CanClose.Value)
			{
				bool flag = base.Close();
				pingServer.DeleteSummary(summaryModel.UniqueID);
			}
		}

		private void BaseWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The close-summary item follows CanClose each time the window's visibility changes.
			closeSummaryMenuItem.IsEnabled = base.CanClose.Value;
		}

		private void BaseWindow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Route menu items appear only under a ValidProfessional license.
			bool flag = MainWindow.Instance.License.EffectiveMode == LicenseStatusMode.ValidProfessional;
			// Only rows for which CanStartTrace is true count toward the menu headers and
			// visibility below.
			List<HopRow> list = ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>().Where((HopRow row) => row.CanStartTrace()).ToList();
			if (list.Count > 0)
			{
				closeTargetsMenuItem.Visibility = Visibility.Visible;
				removeFromSummaryMenuItem.Visibility = Visibility.Visible;
				addToSummaryMenuItem.Visibility = Visibility.Visible;
				if (list.Count > 1)
				{
					closeTargetsMenuItem.Header = StreamStackSymbolDictionary.PublishGroup(MemoryConverter.PublishGroup(27194), list.Count, MemoryConverter.PublishGroup(27241));
					removeFromSummaryMenuItem.Header = StreamStackSymbolDictionary.PublishGroup(MemoryConverter.PublishGroup(27258), list.Count, MemoryConverter.PublishGroup(27273));
					addToSummaryMenuItem.Header = StreamStackSymbolDictionary.PublishGroup(MemoryConverter.PublishGroup(27316), list.Count, MemoryConverter.PublishGroup(27327));
				}
				else
				{
					closeTargetsMenuItem.Header = OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(27194), list[0].Host.PreferredName);
					removeFromSummaryMenuItem.Header = StoreCollection.PublishGroup(MemoryConverter.PublishGroup(27258), list[0].Host.PreferredName, MemoryConverter.PublishGroup(27366));
					addToSummaryMenuItem.Header = StoreCollection.PublishGroup(MemoryConverter.PublishGroup(27316), list[0].Host.PreferredName, MemoryConverter.PublishGroup(27393));
				}
			}
			else
			{
				closeTargetsMenuItem.Visibility = Visibility.Collapsed;
				removeFromSummaryMenuItem.Visibility = Visibility.Collapsed;
				addToSummaryMenuItem.Visibility = Visibility.Collapsed;
			}
			// These counters track, in order, selected rows that are not paused, rows that are
			// paused, rows with a time graph and rows without one.
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			int num5 = 0;
			foreach (HopRow item in list)
			{
				if (!item.Paused)
				{
					num2++;
					// The first row of each kind names the item. With two unpaused rows and one
					// paused row, pause ends with a count header for 2, and resume keeps the
					// paused row's host name.
					if (num2 == 1)
					{
						pauseMenuItem.Header = OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(27416), item.Host.PreferredName);
					}
				}
				else
				{
					num3++;
					if (num3 == 1)
					{
						resumeMenuItem.Header = OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(27429), item.Host.PreferredName);
					}
				}
				if (item.HasTimeGraph)
				{
					num4++;
				}
				else
				{
					num5++;
				}
			}
			// The show-time-graph item is checked when at least one row has a graph.
			showTimeGraphMenuItem.IsChecked = num4 > 0;
			pauseMenuItem.Visibility = ((num2 > 0) ? Visibility.Visible : Visibility.Collapsed);
			resumeMenuItem.Visibility = ((num3 > 0) ? Visibility.Visible : Visibility.Collapsed);
			if (num2 > 1)
			{
				pauseMenuItem.Header = StreamStackSymbolDictionary.PublishGroup(MemoryConverter.PublishGroup(27416), num2, MemoryConverter.PublishGroup(27241));
			}
			if (num3 > 1)
			{
				resumeMenuItem.Header = StreamStackSymbolDictionary.PublishGroup(MemoryConverter.PublishGroup(27429), num3, MemoryConverter.PublishGroup(27241));
			}
			if (list.Count > 1)
			{
				// With four rows of which three trace the full route, the final-hop item is
				// formatted with 3 and the full-route item with 1; each is visible only when its
				// count is above zero.
				int num6 = list.Count((HopRow row) => row.Collector.IsTracingToFullRoute());
				int num7 = list.Count(delegate (HopRow row)
				{
					return !row.Collector.IsTracingToFullRoute();
				});
				resetAndRestartMenuItem.Header = StreamStackSymbolDictionary.PublishGroup(MemoryConverter.PublishGroup(27444), list.Count, MemoryConverter.PublishGroup(27241));
				resetAndRestartMenuItem.IsEnabled = true;
				traceFinalHopMenuItem.Visibility = ((flag && num6 > 0) ? Visibility.Visible : Visibility.Collapsed);
				traceFullRouteMenuItem.Visibility = ((flag && num7 > 0) ? Visibility.Visible : Visibility.Collapsed);
				if (flag && num7 + num6 > 0)
				{
					traceFinalHopMenuItem.Header = string.Format(MemoryConverter.PublishGroup(27481), num6);
					traceFullRouteMenuItem.Header = string.Format(MemoryConverter.PublishGroup(27540), num7);
				}
			}
			else if (list.Count == 1)
			{
				resetAndRestartMenuItem.Header = OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(27444), list.First().Host?.PreferredName);
				resetAndRestartMenuItem.IsEnabled = true;
				HopRow hopRow2 = list.FirstOrDefault();
				if (hopRow2 == null)
				{
					return;
				}
				// A single row shows only the one route item that switches it away from its
				// current mode.
				if (flag)
				{
					if (hopRow2.Collector.IsTracingToFullRoute())
					{
						traceFinalHopMenuItem.Visibility = Visibility.Visible;
						traceFullRouteMenuItem.Visibility = Visibility.Collapsed;
						traceFinalHopMenuItem.Header = MemoryConverter.PublishGroup(27601);
					}
					else
					{
						traceFinalHopMenuItem.Visibility = Visibility.Collapsed;
						traceFullRouteMenuItem.Visibility = Visibility.Visible;
						traceFullRouteMenuItem.Header = MemoryConverter.PublishGroup(27632);
					}
				}
			}
			else
			{
				// With no usable rows, reset-and-restart stays visible but disabled, and both
				// route items are hidden.
				resetAndRestartMenuItem.Header = MemoryConverter.PublishGroup(27665);
				resetAndRestartMenuItem.IsEnabled = false;
				traceFinalHopMenuItem.Visibility = Visibility.Collapsed;
				traceFullRouteMenuItem.Visibility = Visibility.Collapsed;
			}
			if (IsAllTargets)
			{
				// A summary of all targets has no remove action.
				removeFromSummaryMenuItem.Visibility = Visibility.Collapsed;
			}
			// The add submenu is rebuilt each time it opens. The first item has no Tag, which
			// makes AddToSummaryClick create a new summary; then one item is added per summary
			// that is not all targets and passes PcitureTable.PublishGroup against this UniqueID.
			addToSummaryMenuItem.Items.Clear();
			MenuItem menuItem = new MenuItem();
			menuItem.Header = MemoryConverter.PublishGroup(27700);
			menuItem.Click += AddToSummaryClick;
			int num8 = addToSummaryMenuItem.Items.Add(menuItem);
			foreach (ISummaryDetails item2 in MainWindow.Instance.SummaryItemList)
			{
				if (!item2.IsAllTargets && PcitureTable.PublishGroup(item2.UniqueID, summaryModel.UniqueID))
				{
					MenuItem menuItem2 = new MenuItem();
					menuItem2.Header = item2.Name;
					menuItem2.Tag = item2;
					menuItem2.Click += AddToSummaryClick;
					int num9 = addToSummaryMenuItem.Items.Add(menuItem2);
				}
			}
		}

		private void UpdateTargetCountText()
		{
			// One row is left out of the count. With three rows the count is 2, giving the
			// formatted text; with two rows it is 1, giving the singular text; with one row or
			// none it is zero or less.
			int num = hopRows.Count - 1;
			string text;
			text = ((num <= 0) ? MemoryConverter.PublishGroup(27727) : ((num != 1) ? string.Format(MemoryConverter.PublishGroup(27765), num) : MemoryConverter.PublishGroup(27748)));
			TraceGrid.SetTargetCountLabel(text);
		}

		private async void AddToSummaryClick(object sender, RoutedEventArgs args)
		{
			MenuItem menuItem = ActionEditorSymbolDictionary.PublishGroup(sender);
			SummaryWindow targetSummary = null;
			if (menuItem.Tag == null)
			{
				// An item with no Tag makes a new summary; a tagged item opens, then activates,
				// the summary it names.
				targetSummary = MainWindow.Instance.CreateSummaryWindow((string)null);
			}
			else
			{
				ISummaryDetails summaryDetails = StoreSiteSymbolDictionary.PublishGroup(menuItem.Tag);
				targetSummary = MainWindow.Instance.OpenSummaryWindow(summaryDetails.UniqueID);
				if (targetSummary != null)
				{
					((global::ActiproSoftware.Windows.Controls.Docking.DockingWindow)targetSummary).Activate();
				}
			}
			try
			{
				// Only selected rows with a time graph are added, one at a time, each awaited
				// before the next.
				foreach (HopRow item in ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>().Where((HopRow row) => row.HasTimeGraph).ToList())
				{
					await targetSummary.summaryModel.FindPartition(item.TraceGraphRow.Collector.CollectorID, item.Host.HostID);
				}
			}
			catch (Exception arg)
			{
				MainWindow.ExceptionHandler.FindAssistant(arg);
			}
		}

		private void miRemoveFromSummary_Click(object sender, RoutedEventArgs e)
		{
			foreach (HopRow current in ((IEnumerable)traceGrid.list.SelectedItems).OfType<HopRow>().Where((HopRow row) => row.HasTimeGraph).ToList())
			{
				// A row with no collector is looked up with an empty ID, and a row with no host
				// with host ID 0.
				string collectorId = current?.TraceGraphRow?.Collector?.CollectorID ?? "";
				int? hostId = current?.Host?.HostID;
				this.summaryModel.SplitPage(this.summaryModel.ClearRegistry(collectorId, hostId.GetValueOrDefault()));
			}
		}

		public override void QuoteDrive()
		{
			base.QuoteDrive();
			// Sets both logical focus and keyboard focus on the target box.
			controlPanel.TransDest.Focus();
			IInputElement arg = global::System.Windows.Input.Keyboard.Focus(controlPanel.TransDest);
		}

		private void EditAlerts_Click(object sender, RoutedEventArgs e)
		{
			((global::ActiproSoftware.Windows.Controls.Docking.DockingWindow)alertToolWindow).Activate();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		public override void NavigateControl()
		{
			base.NavigateControl();
			// When the alert tool window is open and in AutoHide state, it is passed to
			// SaveServer; a null CanAutoHide counts as allowing auto-hide.
			if (((global::ActiproSoftware.Windows.Controls.Docking.DockingWindow)alertToolWindow).IsOpen && (alertToolWindow.CanAutoHide ?? true) && ((global::ActiproSoftware.Windows.Controls.Docking.DockingWindow)alertToolWindow).State == global::ActiproSoftware.Windows.Controls.Docking.DockingWindowState.AutoHide)
			{
				SaveServer(alertToolWindow);
			}
		}

		public void ToggleStream(Seldevel.Controller.ICollector collector)
		{
			// Selects the grid row for the collector's ID and its target host.
			TraceGrid.SelectDeviceAPING(collector.CollectorID, collector.TargetHost.HostID);
		}

		private int GetTimeGraphAreaHeight()
		{
			return (int)timeGraphItems.ActualHeight;
		}

		private int GetTimeGraphHeight()
		{
			return ((XmlFileScope)summaryModel).GeneralSettings.TimeGraphHeight;
		}

		private void ShowHostInTraceGrid(string collectorId, int hostId)
		{
			traceGrid.SelectDeviceAPING(collectorId, hostId);
		}

		private void SubscribeConfigurationChanged(Action<IConfigurationChangedArgs> handler)
		{
			// The handler is wrapped in a new delegate, so it cannot later be removed by passing
			// the same handler.
			summaryModel.FormatImage += delegate (IConfigurationChangedArgs args)
			{
				handler(args);
			};
		}

		private void RefreshControlPanelGraph()
		{
			controlPanel.UncheckPane(GraphTemporals);
		}

		private void HopRows_CollectionChanged(object s, NotifyCollectionChangedEventArgs e)
		{
			UpdateTargetCountText();
		}

		private void TimeGraphs_CollectionChanged(object s, NotifyCollectionChangedEventArgs e)
		{
			AssistantQueue assistantQueue = timeGraphHeader;
			Visibility visibility;
			// The time-graph header is shown only while at least one graph exists.
			if (!timeGraphs.Any())
			{
				visibility = Visibility.Collapsed;
			}
			else
			{
				visibility = Visibility.Visible;
			}
			assistantQueue.Visibility = visibility;
		}

		private void TimeGraphToggleRequested(HopRow row)
		{
			ToggleTimeGraph(row);
		}

		private void ForwardHostEvent(Seldevel.Controller.ICollector collector, IHost host)
		{
			summaryModel.ToggleStream(collector, host);
		}

		private void ForwardHostTextEvent(Seldevel.Controller.ICollector collector, IHost host, string text)
		{
			summaryModel.AllocateMethod(collector, host, text);
		}

		private void SubscribeSelectionChanged(Action handler)
		{
			traceGrid.list.SelectionChanged += new SelectionChangedEventHandler(delegate
			{
				handler();
			});
		}

		private void OnTargetEntered(string target)
		{
			AddTargetFromTextBox();
		}

		private void AddTargetButton_Click(object s, RoutedEventArgs e)
		{
			AddTargetFromTextBox();
		}

		private void OnGeneralSettingsChanged(GeneralSettings settings)
		{
			timeGraphs.FindAssistant();
		}

		private void UpdateTraceGridTime()
		{
			// The grid's focus label shows what GraphTemporals.FindAssistant returns for a default
			// DateTime.
			traceGrid.SetFocusLabel(GraphTemporals.FindAssistant(default(DateTime)));
		}

		private void RemoveTimeGraphRequested(string collectorId, int hostId)
		{
			RemoveTimeGraph(collectorId, hostId);
		}

		private void RemoveTimeGraph(string collectorId, int hostId)
		{
			timeGraphs.ClearMenuItem(collectorId, hostId);
		}

		private Task RefreshSummaryAsync()
		{
			return summaryModel.SelectMenuItem();
		}

		private MenuList FindTimeGraph(HopRow row)
		{
			return timeGraphs.AllocateFile(row.Host);
		}

		private void ClearHopRows()
		{
			hopRows.Clear();
		}

		private BookmarkEventArgs GetEntry(HopRow row)
		{
			// Can return null; FindPartition drops such entries before they reach any action.
			return summaryModel.ClearRegistry(row.Collector.CollectorID, row.Host.HostID);
		}

		private void ApplyConfiguration(BookmarkEventArgs entry)
		{
			entry.Collector.SetConfiguration(configurationId);
		}
	}
}
