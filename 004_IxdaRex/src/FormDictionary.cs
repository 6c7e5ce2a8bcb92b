/*
 * Provides an abstract base for docked trace-style windows. Subclasses supply the grid, control
 * panel, dock site, alert tool window and view-model lookup, and the base wires them together.
 * SearchBookmark refreshes the control panel on the UI thread, then calls the subclass hook and
 * the grid's column visibility update. The alerts panel is built lazily when the alert tool
 * window's popup opens, and the collection and selection handlers push rows to it through
 * SaveTextFile. Column changes are debounced by a 200 ms timer that stores the grid layout as JSON
 * in ephemeral settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls.Docking;
using CoreLib;
using MagHubClient;
using Newtonsoft.Json;
using IxdaRex.WPF;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.ViewModel;

namespace IxdaRex
{
	public abstract partial class FormDictionary : WindowList
	{
		private XmlFileScope viewModel;

		private MagHubClientConnectionState lastState;

		/// <summary>
		/// Set only while a debounced save is pending; DeleteVector creates a timer only when this
		/// is null, so column changes within 200 ms share one tick.
		/// </summary>
		private DispatcherTimer columnStateTimer;

		/// <summary>
		/// Built lazily in the auto-hide popup handler; SaveTextFile does nothing while this is
		/// null.
		/// </summary>
		private AlertsPanel alertsPanel;

		private ServerConnection serverConnection;

		protected abstract DialogContext ControlPanelControl { get; }

		public abstract ImageStream TraceGrid { get; }

		public abstract AddinManager TgvmCollection { get; }

		public abstract DockSite EmbeddedDockSite { get; }

		public abstract ToolWindow AlertToolWindow { get; }

		protected abstract Seldevel.ViewModel.WindowDetails FindXmlFile();

		protected abstract BitmapQueue GraphTemporals { get; }

		/// <summary>
		/// Depends on whether NetworkResolverSymbolDictionary.PublishGroup(this) returns null;
		/// ColumnStateTimer_Tick uses the same test to choose which default column setting it
		/// writes.
		/// </summary>
		private AspectToken GridType
		{
			get
			{
				if (NetworkResolverSymbolDictionary.PublishGroup(this) == null)
				{
					return AspectToken.nextAddress;
				}
				return AspectToken.rootNode;
			}
		}

		protected XmlFileScope ViewModel
		{
			get
			{
				return viewModel;
			}
			set
			{
				viewModel = value;
			}
		}

		private MagHubClientConnectionState _lastState
		{
			get
			{
				return lastState;
			}
			set
			{
				lastState = value;
			}
		}

		/// <summary>
		/// The constructor subscribes two handlers, and they run in subscription order when the
		/// event is raised.
		/// </summary>
		protected virtual event System.Action ViewModelInitialized;

		protected AlertsPanel AlertsPanel
		{
			get
			{
				return alertsPanel;
			}
			set
			{
				alertsPanel = value;
			}
		}

		protected ServerConnection ServerConnection
		{
			get
			{
				return serverConnection;
			}
			set
			{
				serverConnection = value;
			}
		}

		public abstract void AllocateFile(IClientTransport transport, bool nextAddress);

		protected abstract void QuoteBookmark();

		public abstract void UnregisterPlugin();

		protected FormDictionary()
		{
		}

		protected FormDictionary(ServerConnection serverConnection, DockSite dockSite, bool rootNode, bool nameAvailable)
			: base(dockSite)
		{
			base.SerializationId = base.UniqueId.ToString();
			ServerConnection = serverConnection;
			// Looks up a window of this runtime type, which is passed as the template to both
			// initialization handlers.
			FormDictionary templateWindow = BitmapOptionsSymbolDictionary.PublishGroup(MainWindow.Instance.QuoteDrive(GetType()));
			// The window is registered already, so the first of its kind finds itself: no template.
			if (templateWindow == this)
				templateWindow = null;
			// The column layout is applied once the grid has its columns, after the view model.
			ViewModelInitialized += () => OnViewModelInitialized(templateWindow, rootNode, nameAvailable);
			// Runs after OnViewModelInitialized, because a multicast delegate invokes its handlers
			// in the order they were added.
			ViewModelInitialized += () => OnInitialized(templateWindow, rootNode, nameAvailable);
		}

		private void ClearMenuItem()
		{
			// Copies the filter choice from the active trace window. If none is active or its
			// index is -1, the active summary window is used, else 0. For example, with no active
			// window of either kind the index becomes 0.
			int selectedIndex = MainWindow.Instance.traceWindows.FirstOrDefault(window => window.IsActive)?.controlPanel.FilterComboBox.SelectedIndex ?? (-1);
			if (selectedIndex == -1)
			{
				SummaryWindow summaryWindow = MainWindow.Instance.summaryWindows.FirstOrDefault(window => window.IsActive);
				selectedIndex = (summaryWindow == null) ? 0 : summaryWindow.controlPanel.FilterComboBox.SelectedIndex;
			}
			ControlPanelControl.FilterComboBox.SelectedIndex = selectedIndex;
		}

		public void SearchBookmark()
		{
			// The control panel refresh may be queued to the dispatcher when called off the UI
			// thread, so it can run after the two following calls.
			IncreasePlugin();
			QuoteBookmark();
			TraceGrid.UpdateMagnetoColumnVisibility();
		}

		private void IncreasePlugin()
		{
			// From a background thread this reposts itself at Normal priority and returns, so the
			// body always runs on the UI thread.
			if (!base.Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(base.Dispatcher, IncreasePlugin, DispatcherPriority.Normal);
				return;
			}
			try
			{
				ControlPanelControl.TestHostPanel.Visibility = MainWindow.Instance.IsMagnetoEnabled ? Visibility.Visible : Visibility.Collapsed;
				ControlPanelControl.UnregisterPlugin();
			}
			catch (Exception exception)
			{
				// Exceptions go to the application's handler instead of escaping into the
				// dispatcher.
				global::IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(exception);
			}
		}

		public ClientSentinelInfo ResolveBitmap()
		{
			ComboBoxSentinelItem comboBoxSentinelItem = ControlPanelControl.TestHostComboBox.SelectedItem as ComboBoxSentinelItem;
			// Null when nothing is selected or the selection is not a ComboBoxSentinelItem.
			if (comboBoxSentinelItem == null)
			{
				return null;
			}
			return comboBoxSentinelItem.SentinelInfo;
		}

		private void SentinelComboBox_DropDownOpened(object sender, EventArgs e)
		{
			MainWindow.Instance.LoadQueue();
		}

		private void SentinelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxSentinelItem comboBoxSentinelItem = (sender as System.Windows.Controls.ComboBox)?.SelectedItem as ComboBoxSentinelItem;
			// Only the add-a-new-sentinel entry acts; ordinary selections return here.
			if (comboBoxSentinelItem == null || comboBoxSentinelItem.Purpose != ComboBoxSentinelItem.ComboBoxItemPurpose.AddANewSentinel)
			{
				return;
			}
			// Setting SelectedItem raises SelectionChanged again. That second pass returns early
			// unless item 0 is itself the add entry.
			ControlPanelControl.TestHostComboBox.SelectedItem = ControlPanelControl.TestHostComboBox.Items[0];
			MainWindow.Instance.ClearIcon();
		}

		private void ClearIcon(HopRow hop)
		{
			HopRow hopRow = hop;
			// A missing host yields -1, and a missing collector falls back to
			// ControlOptions.colorInstance.
			int hostId = hop.Host?.HostID ?? (-1);
			ICollector collector = hop.Collector;
			hopRow.HasTimeGraph = TgvmCollection.EnableVector(hostId, (collector != null) ? collector.CollectorID : ControlOptions.colorInstance);
			// True for a non-empty host and also when Host is null, since the lifted negation of
			// null is null and ?? turns it into true.
			if (!hop?.Host?.IsEmpty() ?? true)
			{
				CommandDictionary editor = TgvmCollection.GenerateEditor(hop.Host);
				if (editor != null)
				{
					editor.HopNumber = hop.Hop;
				}
			}
		}

		private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// No refresh while the panel is absent or hidden.
			if (AlertsPanel?.IsVisible ?? false)
			{
				SaveTextFile();
			}
		}

		private void BaseTraceWindow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SaveTextFile();
		}

		private void DeleteVector(GridViewColumn column)
		{
			if (columnStateTimer == null)
			{
				try
				{
					columnStateTimer = new DispatcherTimer
					{
						Interval = TimeSpan.FromMilliseconds(200.0)
					};
					columnStateTimer.Tick += ColumnStateTimer_Tick;
					columnStateTimer.Start();
				}
				catch
				{
				}
			}
		}

		private void EmbeddedDockSite_WindowRegistered(object sender, DockingWindowEventArgs e)
		{
			// The alert tool window is closed as soon as it registers. Without a Valid license,
			// AutoHide is queued to the dispatcher and so runs after this handler returns.
			if (e.Window == AlertToolWindow)
			{
				AlertToolWindow.Close();
				if (MainWindow.Instance.License.EffectiveMode != LicenseStatusMode.Valid)
				{
					ProjectQueue.PublishGroup(base.Dispatcher, AlertToolWindow.AutoHide, DispatcherPriority.Normal);
				}
			}
		}

		protected void SaveServer(ToolWindow toolWindow)
		{
			// The primary document is activated before the window is docked and auto-hidden, and
			// its content is then replaced.
			EmbeddedDockSite.ActivatePrimaryDocument();
			toolWindow.Dock();
			toolWindow.AutoHide();
			toolWindow.Content = StreamOptions.colorInstance;
		}

		private void EmbeddedDockSite_WindowsClosing(object sender, DockingWindowsEventArgs e)
		{
			// Only windows for which FileEventArgsSymbolDictionary.PublishGroup is non-null and
			// that host the alerts panel or are the alert tool window get parked. Without a Valid
			// license their close is cancelled.
			using (IEnumerator<DockingWindow> enumerator = e.Windows.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DockingWindow current = enumerator.Current;
					if (FileEventArgsSymbolDictionary.PublishGroup(current) == null)
					{
						continue;
					}
					if (current.Content != AlertsPanel && current != AlertToolWindow)
					{
						continue;
					}
					SaveServer(SelectionHelperSymbolDictionary.PublishGroup(current));
					// When this value is null, the next popup opening builds a fresh panel.
					AlertsPanel = IconScopeSymbolDictionary.colorInstance;
					if (MainWindow.Instance.License.EffectiveMode != LicenseStatusMode.Valid)
					{
						e.Cancel = true;
					}
				}
			}
		}

		private void EmbeddedDockSite_WindowAutoHidePopupOpened(object sender, DockingWindowEventArgs e)
		{
			if (e.Window != AlertToolWindow)
			{
				return;
			}
			// A panel still on its default page is discarded and rebuilt below.
			if (AlertsPanel != null && AlertsPanel.IsOnDefaultPage())
			{
				AlertsPanel = IconScopeSymbolDictionary.colorInstance;
			}
			if (AlertsPanel == null)
			{
				// The new panel gets its targets through SaveTextFile before its first page is
				// shown.
				AlertsPanel = new AlertsPanel(ServerConnection.ScreenService, GridType);
				SaveTextFile();
				AlertsPanel.ShowPage(MemoryConverter.PublishGroup(6410));
			}
			AlertToolWindow.Content = AlertsPanel;
			// The popup background follows the panel's background.
			e.Window.Background = AlertsPanel.Background;
		}

		protected virtual IEnumerable<DirectoryStack> DisableDatabase()
		{
			// All grid rows whose TraceGraphRow has a non-empty host and for which
			// AddinManagerSymbolDictionary.PublishGroup returns null; UncheckPane applies the same
			// filter to the selected rows only.
			return from row in TraceGrid.list.Items.OfType<HopRow>()
				where AddinManagerSymbolDictionary.PublishGroup(row) == null && row.TraceGraphRow != null && !row.TraceGraphRow.Host.IsEmpty()
				select (DirectoryStack)row.TraceGraphRow;
		}

		protected virtual IEnumerable<DirectoryStack> UncheckPane()
		{
			return from row in TraceGrid.list.SelectedItems.OfType<HopRow>()
				where AddinManagerSymbolDictionary.PublishGroup(row) == null && row.TraceGraphRow != null && !row.TraceGraphRow.Host.IsEmpty()
				select (DirectoryStack)row.TraceGraphRow;
		}

		protected void SaveTextFile()
		{
			AlertsPanel alertsPanel = AlertsPanel;
			if (alertsPanel == null)
			{
				return;
			}
			// Both arguments are deferred LINQ queries, so the rows are read whenever SetTargets
			// enumerates them, not here.
			alertsPanel.SetTargets(DisableDatabase(), UncheckPane());
		}

		public Seldevel.ViewModel.WindowDetails FormatImage()
		{
			// A null result from the subclass is returned unchanged; otherwise the grid layout and
			// time graph period are added.
			Seldevel.ViewModel.WindowDetails windowDetails = FindXmlFile();
			if (windowDetails == null)
			{
				return windowDetails;
			}
			windowDetails.ColumnDisplayStates = TraceGrid.GetColumnLayout();
			windowDetails.TimeGraphViewPeriod = GraphTemporals.TimeGraphPeriod;
			return windowDetails;
		}

		private void ColumnStateTimer_Tick(object sender, EventArgs ea)
		{
			// Acts as a one-shot timer. It stops and replaces the field so that a later
			// DeleteVector can start a new debounce.
			columnStateTimer.Stop();
			columnStateTimer = BuilderTableSymbolDictionary.colorInstance;
			if (NetworkResolverSymbolDictionary.PublishGroup(this) != null)
			{
				// Json.NET serializes the current layout into the summary or target default, based
				// on the same test GridType uses.
				ServerInvoker.EphemeralSettings.DefaultSummaryColumnState = JsonConvert.SerializeObject(TraceGrid.GetColumnLayout());
				return;
			}
			ServerInvoker.EphemeralSettings.DefaultTargetColumnState = JsonConvert.SerializeObject(TraceGrid.GetColumnLayout());
		}
	}
	/// <summary>
	/// Holds an action taken, an effective license mode and a new license as plain settable
	/// properties.
	/// </summary>
	public class AspectResolver
	{
		private ClientSetsQuery actionTaken;

		private LicenseStatusMode effectiveMode;

		private Seldevel.Licensing.ILicense newLicense;

		public ClientSetsQuery ActionTaken
		{
			get
			{
				return actionTaken;
			}
			set
			{
				actionTaken = value;
			}
		}

		public LicenseStatusMode EffectiveMode
		{
			get
			{
				return effectiveMode;
			}
			set
			{
				effectiveMode = value;
			}
		}

		public Seldevel.Licensing.ILicense NewLicense
		{
			get
			{
				return newLicense;
			}
			set
			{
				newLicense = value;
			}
		}
	}
	public class NodeLoader : RegistryEventArgs
	{
		public NodeLoader(ServerConnection serverConnection)
			: base(serverConnection, MemoryConverter.PublishGroup(15120))
		{
		}

		protected override void PublishGroup(string command)
		{
			// Commands are matched without regard to case. Both handled commands call
			// SearchBookmark(this) first, and any other command goes to the base class.
			if (string.Equals(command, MemoryConverter.PublishGroup(15066), StringComparison.InvariantCultureIgnoreCase))
			{
				SearchBookmark(this);
				SaveServer();
			}
			else if (string.Equals(command, MemoryConverter.PublishGroup(15089), StringComparison.InvariantCultureIgnoreCase))
			{
				SearchBookmark(this);
				SaveTextFile();
			}
			else
			{
				base.PublishGroup(command);
			}
		}
	}
	public class PcitureEventArgs : RegistryEventArgs
	{
		public PcitureEventArgs(ServerConnection serverConnection)
			: base(serverConnection, MemoryConverter.PublishGroup(15151))
		{
		}
	}
	public class DomainAttribute : RegistryEventArgs
	{
		private DispatcherTimer countdownTimer;

		private Button closeButton;

		private int secondsRemaining;

		/// <summary>
		/// With startCountdown the close button counts down and closing is refused until it reaches
		/// zero. Without it, secondsRemaining stays 0 and closing goes straight to the base.
		/// </summary>
		public DomainAttribute(ServerConnection serverConnection, bool startCountdown)
			: base(serverConnection, MemoryConverter.PublishGroup(15212))
		{
			closeButton = ml.Inputs.GetInputByTagID(MemoryConverter.PublishGroup(15180)).Button;
			if (!startCountdown)
			{
				return;
			}
			secondsRemaining = 10;
			countdownTimer = new DispatcherTimer();
			countdownTimer.Interval = TimeSpan.FromSeconds(1.0);
			countdownTimer.Tick += OnTimerTick;
			countdownTimer.Start();
		}

		protected override void QuoteDrive(string html)
		{
			// After the base renders new html, the close input is looked up again. If it has a
			// button, that button becomes the target and its label is refreshed.
			base.QuoteDrive(html);
			LiteHtmlSharp.Wpf.Input inputByTagID = ml.Inputs.GetInputByTagID(MemoryConverter.PublishGroup(15180));
			if (inputByTagID?.Button != null)
			{
				closeButton = inputByTagID.Button;
				FindAssistant();
			}
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			// Starting from 10, the tenth tick brings the count to 0; the label then switches to
			// the fixed text and the timer stops.
			secondsRemaining--;
			FindAssistant();
			if (secondsRemaining <= 0)
			{
				countdownTimer.Stop();
			}
		}

		protected override void LicenseWindow_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled while any seconds remain.
			if (secondsRemaining > 0)
			{
				e.Cancel = true;
			}
			else
			{
				base.LicenseWindow_Closing(sender, e);
			}
		}

		private void FindAssistant()
		{
			// Exactly zero shows fixed text; any other count is formatted into the label.
			if (secondsRemaining == 0)
			{
				closeButton.Content = MemoryConverter.PublishGroup(5529);
			}
			else
			{
				closeButton.Content = AssistantDesigner.PublishGroup(MemoryConverter.PublishGroup(15199), secondsRemaining);
			}
		}
	}
	public class ActivitySerializer : RegistryEventArgs
	{
		public ActivitySerializer(ServerConnection serverConnection)
			: base(serverConnection, MemoryConverter.PublishGroup(15237))
		{
		}
	}
}
