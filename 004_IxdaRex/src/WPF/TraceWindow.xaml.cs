using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls.Docking;
using CoreLib;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;

namespace IxdaRex.WPF
{
	/// <summary>
	/// A document of the main window that shows one trace: the target and interval bar, the hop
	/// grid, the time graphs of the hops and the alert pane; the twin of the summary window for a
	/// single collector.
	/// </summary>
	public partial class TraceWindow : FormDictionary
	{
		public ServerSet vm;

		/// <summary>
		/// Set when the window is to take the focus the next time it is activated.
		/// </summary>
		public bool queryHandle;

		private readonly ObservableCollection<HopRow> hopRows = new ObservableCollection<HopRow>();

		private readonly SymbolQueue timeGraphs;

		private readonly DisplaySettings displaySettings;

		/// <summary>
		/// Raised when the window's title follows a new target.
		/// </summary>
		public event EventHandler TitleChanged;

		protected override event Action ViewModelInitialized;

		public TraceWindow(ServerConnection connection, DockSite dockSite, bool rootNode, bool nameAvailable, ICollector collector = null)
			: base(connection, dockSite, rootNode, nameAvailable)
		{
			InitializeComponent();
			displaySettings = MainWindow.Settings.GetDefaultClientConfiguration().DisplaySettings;
			vm = new ServerSet(connection.PingServer, connection.LicenseService, displaySettings, MainWindow.Instance.GeneralSettings, connection.TargetColumnDefs,
				(action, timeout) => Dispatcher.Invoke(action));
			ViewModel = vm;
			vm.OnDataChanged += MainWindow.ExceptionHandler.FindAssistant;
			timeGraphs = new SymbolQueue(vm.ColumnQueue, displaySettings, vm.TgvmCollection, timeGraphItems, false, timeGraphScrollViewer);
			traceGrid.Initialize(displaySettings, MainWindow.Instance.GeneralSettings, hopRows, timeGraphs, vm.ColDefs, vm.DefaultColDefs, ContextMenu, false);
			traceGrid.IconDoubleClicked = row => vm.ListImage(row.Host);
			vm.TraceGraphViewModel.QuoteDrive += (count, rows, maxLatency, zeroSamples) =>
				ProjectQueue.PublishGroup(Dispatcher, () =>
				{
					foreach (var row in rows.Values)
						traceGrid.AddHopRow(row, false, true);
				});
			vm.SaveTextFile += args => ProjectQueue.PublishGroup(Dispatcher, UpdateTitle);
			controlPanel.TransDest.TargetEntered += StartNewTrace;
			controlPanel.QuoteBookmark(vm.ColumnQueue);
			AspectInfo.PublishGroup(controlPanel.TransGuard, ApplyTraceInterval);
			// The window shows its collector live.
			if (collector != null)
				vm.UncheckToolbox(collector);
			UpdateTitle();
			ViewModelInitialized?.Invoke();
		}

		public override ImageStream TraceGrid => traceGrid;

		public override AddinManager TgvmCollection => vm.TgvmCollection;

		public override DockSite EmbeddedDockSite => dockSite;

		public override ToolWindow AlertToolWindow => alertToolWindow;

		protected override DialogContext ControlPanelControl => controlPanel;

		protected override BitmapQueue GraphTemporals => vm.ColumnQueue;

		protected override Seldevel.ViewModel.WindowDetails FindXmlFile()
		{
			var details = new TraceWindowDetails { SessionID = vm.SessionID };
			details.TimeGraphHostIDs.AddRange(timeGraphs.Select(timeGraph => timeGraph.GraphVM.Host.HostID));
			return details;
		}

		/// <summary>
		/// A trace window keeps its collector whatever its connection does.
		/// </summary>
		public override void AllocateFile(IClientTransport transport, bool isConnected)
		{
		}

		protected override void QuoteBookmark()
		{
			if (!Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(Dispatcher, QuoteBookmark);
				return;
			}
			var visibility = MainWindow.Instance.IsMagnetoEnabled && MainWindow.Instance.License.EffectiveMode != LicenseStatusMode.Free ? Visibility.Visible : Visibility.Collapsed;
			controlPanel.TestHostComboBox.Visibility = visibility;
			controlPanel.TestHostPanel.Visibility = visibility;
			controlPanel.UnregisterPlugin();
		}

		/// <summary>
		/// The trace's configuration gives the display settings of the grid and the graphs.
		/// </summary>
		public override void UnregisterPlugin()
		{
			var configuration = MainWindow.Settings.GetClientConfiguration(vm.QuoteDrive()) ?? MainWindow.Settings.GetDefaultClientConfiguration();
			displaySettings.CopyFrom(configuration.DisplaySettings);
			controlPanel.UncheckPane(GraphTemporals);
			QuoteBookmark();
		}

		public override void QuoteDrive()
		{
			base.QuoteDrive();
			if (queryHandle)
			{
				queryHandle = false;
				controlPanel.TransDest.Focus();
			}
		}

		public override void PublishGroup()
		{
			vm.Dispose();
			MainWindow.Instance?.traceWindows.Remove(this);
		}

		/// <summary>
		/// Starts a trace to the target, as typed in the target box.
		/// </summary>
		public async void StartNewTrace(string target)
		{
			try
			{
				var targetHostAndName = PageProvider.Parse(target, false);
				MainWindow.Instance.TargetHistoryItemList.NavigateControl(target);
				IPAddress targetIP = targetHostAndName.IPAddress;
				if (Utils.ConfigTypeSymbolDictionary.PublishGroup(targetIP))
					targetIP = await ViewEventArgs.PublishGroup(targetHostAndName);
				// The window's trace gives way to the new one (as a reused window's does), its rows
				// leave the grid and the new one is shown live.
				vm.UnregisterPane(true);
				foreach (var row in hopRows.Where(row => row.TraceGraphRow != null).ToList())
					hopRows.Remove(row);
				traceGrid.ResetLoadingRow();
				vm.ColumnQueue.IsLiveScrolling = true;
				await vm.DisposeBuilder(target, targetIP, targetHostAndName.Hostname, vm.QuoteDrive(), vm.AllocateFile(), true);
			}
			catch (Exception ex)
			{
				controlPanel.AllocateFile(ex.Message);
			}
		}

		/// <summary>
		/// Sets the trace's interval from the interval box; an empty or zero text keeps the current
		/// one. Gives the text the box shows.
		/// </summary>
		private string ApplyTraceInterval(string text, bool keepCurrent = false)
		{
			var interval = Seldevel.Utils.TimeSpanParser.TimeSpanFromString(text);
			if (interval == TimeSpan.Zero || keepCurrent)
				interval = vm.AllocateFile();
			vm.FindXmlFile(interval);
			return Seldevel.Utils.TimeSpanParser.TimeSpanToDisplay(interval);
		}

		/// <summary>
		/// Opens a saved trace file in this window.
		/// </summary>
		public async Task SearchMenu(string fileName)
		{
			var bytes = await Task.Run(() => File.ReadAllBytes(fileName));
			var collectorID = ServerConnection.PingServer.LoadPP2(bytes, null, -1, false, null, null);
			vm.TestStore(ServerConnection.PingServer.GetCollectorByID(collectorID));
			UpdateTitle();
		}

		/// <summary>
		/// Saves the trace to a file: all of it, or the range in focus.
		/// </summary>
		public async Task EnableEmulator(string fileName, bool immediate)
		{
			using (var stream = new FileStream(fileName, FileMode.Create))
			{
				if (immediate)
					await vm.CopyReference(stream);
				else
					await vm.RebuildPciture(stream);
			}
		}

		/// <summary>
		/// Exports the trace as text (CSV) with the choices of the Export as Text dialog: wide or
		/// long table, the date format, and all of the trace or only the range in focus.
		/// </summary>
		public void ExportAsText()
		{
			var focus = new ServerProvider { Start = vm.ColumnQueue.FocusLeftTime.Ticks, End = vm.ColumnQueue.FocusRightTime.Ticks };
			var choices = ProjectToken.QuoteDrive(focus);
			var dialog = new Microsoft.Win32.SaveFileDialog { FileName = Title, DefaultExt = ".csv", Filter = "CSV (*.csv)|*.csv" };
			if (choices == null || dialog.ShowDialog() != true)
				return;
			using (var stream = new FileStream(dialog.FileName, FileMode.Create))
				vm.DeployOptions(stream, choices.WideFormat, choices.DateFormat, choices.OnlyCurrentSampleSet ? focus.Start : 0, choices.OnlyCurrentSampleSet ? focus.End : 0);
		}

		private void UpdateTitle()
		{
			Title = vm.TargetHost?.PreferredName ?? string.Empty;
			TitleChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
