using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using CoreLib;
using MagHubClient;
using IxdaRex.WPF.ProcessWindow;
using IxdaRex.WPF.SessionManagement;
using ScreenService;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using Utils;

namespace IxdaRex.WPF
{
	/// <summary>
	/// The main window's state: its connection to the engine, its trace and summary windows, the
	/// sentinels and configurations the windows offer, the tray icon; how it is made, joined to
	/// the engine and closed; the methods its other parts call.
	/// </summary>
	public partial class MainWindow : Window, IMainWindow, INotifyPropertyChanged
	{
		public static MainWindow Instance { get; private set; }

		public static XmlFileList ExceptionHandler => ServerInvoker.ExceptionHandler;

		public static SettingStorage Settings => ServerInvoker.Settings;

		/// <summary>
		/// Whether the engine runs in the Windows service this window is connected to.
		/// </summary>
		public static bool IsServiceConnected { get; private set; }

		[DllImport("user32.dll", EntryPoint = "SetClassLongPtr")]
		private static extern IntPtr NavigateDisk(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

		[DllImport("user32.dll", EntryPoint = "SetClassLong")]
		private static extern uint SplitPage(IntPtr hWnd, int nIndex, uint dwNewLong);

		public event PropertyChangedEventHandler PropertyChanged;

		public ServerConnection Connection { get; private set; }

		public IPingServer PingServer => Connection?.PingServer;

		public ILicense License => Connection?.License;

		public ILicenseService LicenseService => Connection?.LicenseService;

		public IAlertSystem AlertSystem => Connection?.AlertSystem;

		public IScreenService ScreenService => Connection?.ScreenService;

		public GeneralSettings GeneralSettings => Settings.GetClientSettings().General;

		/// <summary>
		/// Whether the engine is reached through a transport rather than in this process.
		/// </summary>
		public bool IsRemoting => Connection?.Transport != null;

		public bool ServiceIsConnected => IsServiceConnected;

		public bool IsMagnetoEnabled { get; private set; }

		public bool IsMagnetoOnline { get; private set; }

		public OptionsInvoker TrayIcon { get; private set; }

		public readonly List<TraceWindow> traceWindows = new List<TraceWindow>();

		public readonly List<SummaryWindow> summaryWindows = new List<SummaryWindow>();

		public IEnumerable<FormDictionary> BaseTraceWindows => traceWindows.Cast<FormDictionary>().Concat(summaryWindows);

		public SummaryWindow AllTargetsSummaryWindow { get; private set; }

		/// <summary>
		/// The sentinels of the hub, as last listed.
		/// </summary>
		public readonly List<ClientSentinelInfo> Sentinels = new List<ClientSentinelInfo>();

		/// <summary>
		/// The entries of the windows' sentinel box: this machine, each sentinel, and the entry
		/// that adds a sentinel.
		/// </summary>
		public readonly ObservableCollection<ComboBoxSentinelItem> comboBoxItems = new ObservableCollection<ComboBoxSentinelItem>();

		/// <summary>
		/// The configurations the windows offer.
		/// </summary>
		public readonly ObservableCollection<ToolbarInfo> ob = new ObservableCollection<ToolbarInfo>();

		public readonly SummaryItemList SummaryItemList = new SummaryItemList();

		public CommandList TargetHistoryItemList { get; private set; }

		private LicenseStatusMode os;
		private UIElement ot;
		private FunctionContext ou;
		private BitmapStack ox;
		private IProgressInfo pingServer;
		private MagHubClientConnectionState _magnetoClientState;
		private MagHubClientConnectionState _sentinelClientState;
		private TraceWindow _activeTraceWindow;
		private GroupContext MaghubMessageWindow;
		private bool SentinelNotificationWindowOpen;
		private bool lastNode;
		private Popup _activePopupMessage;
		private CancellationTokenSource _popupCancelToken;
		private readonly Lazy<WpfScreenshot> screenshotter = new Lazy<WpfScreenshot>();

		public MainWindow()
		{
			Instance = this;
			InitializeComponent();
			TargetHistoryItemList = new CommandList();
			TrayIcon = new OptionsInvoker();
			PageSettings.QuoteDrive<QueueSettings>(this, ExtractRegistry);
			PageSettings.QuoteDrive<SessionPathModel>(this, UncheckToolbox);
			PageSettings.QuoteDrive<AspectQueue>(this, ChangeCommand);
			SourceInitialized += (sender, e) => ComponentCollection.NavigateControl(new WindowInteropHelper(this).Handle, ServerInvoker.EphemeralSettings.MainWindowPlacement);
			mainDockingManager.WindowActivated += (sender, e) => _activeTraceWindow = e.Window as TraceWindow ?? _activeTraceWindow;
			// A closed document runs its close hook.
			mainDockingManager.WindowClosed += (sender, e) => (e.Window as WindowList)?.PublishGroup();
			UnregisterPane();
		}

		/// <summary>
		/// Takes the engine's connection: the window's parts follow the engine's events from now on.
		/// </summary>
		public void SetConnection(ServerConnection connection, bool serviceConnected)
		{
			Connection = connection;
			IsServiceConnected = serviceConnected;
			TrayIcon.NavigateControl = GeneralSettings.IconInToolTray;
			var server = connection.PingServer;
			server.CollectionStatusEvent += SelectMenuItem;
			server.AggregationProcessStateChanged += ListDevice;
			server.SquadStartedRunning += IncreasePane;
			server.SquadListUpdated += DetachFile;
			server.SummaryListUpdated += AllocateXmlFile;
			server.MagnetoClientChanged += UnregisterPane;
			server.MagnetoConnectionChanged += args =>
			{
				var machine = new TemplateManager { builder = AsyncVoidMethodBuilder.Create(), args = args, mainWindow = this, state = -1 };
				machine.builder.Start(ref machine);
			};
			server.SentinelOfflineNotification += args => ProjectQueue.PublishGroup(Dispatcher, new AspectFactory { args = args, mainWindow = this }.PublishGroup);
			server.MagHubProtocolConfigured += ListWindow;
			server.MagnetoClientConnectionChanged += EnableVector;
			server.SentinelClientConnectionChanged += GenerateServer;
			server.MagHubMessageNeedsDisplayed += args => ProjectQueue.PublishGroup(Dispatcher, () => GenerateEditor(args));
			server.CloudConnectEnabled += DeleteVector;
			server.AgentEnablementChanged += SaveServer;
			server.CloudConnectExceptionEvent += SaveTextFile;
			connection.LicenseService.LicenseApplied += ClearGroup;
			connection.LicenseService.RemoteLicenseApplied += license => ProjectQueue.PublishGroup(Dispatcher, new OptionsToken { colorInstance = this, license = license }.PublishGroup);
			connection.ForcefullyDisconnected += DisposeProcess;
			if (connection.Transport != null)
				connection.Transport.ConnectionChangedEvent += (transport, state) =>
					ProjectQueue.PublishGroup(Dispatcher, new TemplateSerializer { mainWindow = this, transport = transport }.PublishGroup);
			DisableDrive();
			RefreshMagneto();
			RefreshConfigurations();
			AddOutline();
			LoadQueue();
			ClearConnection();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Closing hides the window to its tray icon when the settings ask so (a shutdown
			// ignores the cancel and goes on).
			if (Connection != null && GeneralSettings.MinimizeWhenWindowClosed)
			{
				e.Cancel = true;
				TrayIcon.NavigateControl = true;
				TrayIcon.UnregisterPlugin();
				return;
			}
			ServerInvoker.EphemeralSettings.MainWindowPlacement = ComponentCollection.AllocateFile(new WindowInteropHelper(this).Handle);
			ServerInvoker.EphemeralSettings.QuoteDrive();
			// The running squad's workspace is saved before the squad closes.
			var squad = PingServer?.GetRunningSquad();
			if (squad != null)
			{
				try
				{
					Seldevel.Persistence.StreamFactory.AllocateFile(squad, OrderConnection(ExceptionHandler.FindAssistant));
				}
				catch (Exception exception)
				{
					ExceptionHandler.FindAssistant(exception);
				}
			}
			if (PingServer != null)
				OrderTemplate();
			TrayIcon.Dispose();
		}

		#region Windows of the main window

		/// <summary>
		/// A new trace window, made active; null when no other trace may be shown.
		/// </summary>
		public TraceWindow SwitchTabToTrace(bool activate, bool focusTarget, bool rootNode, bool nameAvailable)
		{
			return OpenTraceWindow(null, activate, focusTarget, rootNode, nameAvailable);
		}

		/// <summary>
		/// The trace window of the collector, made for it if it has none.
		/// </summary>
		public TraceWindow OpenTraceWindow(ICollector collector, bool activate)
		{
			var existing = collector == null ? null : traceWindows.FirstOrDefault(window => window.vm.CollectorID == collector.CollectorID);
			if (existing != null)
			{
				if (activate)
					existing.Activate();
				return existing;
			}
			return OpenTraceWindow(collector, activate, false, false, false);
		}

		private TraceWindow OpenTraceWindow(ICollector collector, bool activate, bool focusTarget, bool rootNode, bool nameAvailable)
		{
			if (!DeleteRegistry(false))
				return null;
			var window = new TraceWindow(Connection, mainDockingManager, rootNode, nameAvailable, collector) { queryHandle = focusTarget };
			var titleFollower = new ContextQueue { mainWindow = this, traceWindow = window };
			window.TitleChanged += titleFollower.PublishGroup;
			traceWindows.Add(window);
			if (activate)
				window.Activate();
			return window;
		}

		/// <summary>
		/// A new summary with the name; an automatic name when none is given.
		/// </summary>
		public SummaryWindow CreateSummaryWindow(string name)
		{
			var summary = string.IsNullOrEmpty(name) ? PingServer.CreateNewSummaryAutoNamed() : PingServer.CreateNewSummary(name);
			return OpenSummaryWindow(summary, true);
		}

		/// <summary>
		/// The window of the summary with the ID, made for it if it has none; null for an unknown ID.
		/// </summary>
		public SummaryWindow OpenSummaryWindow(string uniqueID)
		{
			var existing = summaryWindows.FirstOrDefault(window => window.summaryModel.UniqueID == uniqueID);
			if (existing != null)
				return existing;
			var summary = PingServer.FindSummaryByUniqueID(uniqueID);
			return summary == null ? null : OpenSummaryWindow(summary, true);
		}

		private SummaryWindow OpenSummaryWindow(ISummary summary, bool isNew)
		{
			var window = new SummaryWindow(Connection, mainDockingManager, summary, isNew);
			summaryWindows.Add(window);
			window.Activate();
			return window;
		}

		/// <summary>
		/// Shows the summary of all targets.
		/// </summary>
		public void DeployProject()
		{
			AllTargetsSummaryWindow = OpenSummaryWindow(PingServer.GetAllTargetsSummary().UniqueID);
			AllTargetsSummaryWindow.Closed += () => AllTargetsSummaryWindow = null;
		}

		/// <summary>
		/// The active trace window, else the last one activated.
		/// </summary>
		private TraceWindow AllocateFile()
		{
			return mainDockingManager.ActiveWindow as TraceWindow ?? traceWindows.FirstOrDefault(window => window == _activeTraceWindow);
		}

		/// <summary>
		/// The active summary window, else the summary of all targets.
		/// </summary>
		public SummaryWindow GetSummaryWindow()
		{
			return mainDockingManager.ActiveWindow as SummaryWindow ?? summaryWindows.FirstOrDefault(window => window.IsActive) ?? AllTargetsSummaryWindow;
		}

		/// <summary>
		/// The first document window of exactly the type.
		/// </summary>
		public WindowList QuoteDrive(Type type)
		{
			return mainDockingManager.DocumentWindows.OfType<WindowList>().FirstOrDefault(new XmlFileType { colorInstance = type }.PublishGroup);
		}

		/// <summary>
		/// Whether another trace may be shown; the engine sets no limit.
		/// </summary>
		private bool DeleteRegistry(bool showMessage)
		{
			return true;
		}

		/// <summary>
		/// Opens the sessions with the IDs.
		/// </summary>
		private void QuoteBookmark(IEnumerable<string> sessionIds)
		{
			var machine = new PathStream { builder = AsyncVoidMethodBuilder.Create(), owner = this, value = ServerInvoker.AppName, sessionIds = sessionIds, colorInstance = -1 };
			machine.builder.Start(ref machine);
		}

		/// <summary>
		/// A new summary with the name, tracing the targets.
		/// </summary>
		private void RegisterCondition(string name, IEnumerable<string> targets)
		{
			var summary = CreateSummaryWindow(name);
			XmlFileOptionsSymbolDictionary.QuoteDrive(AddTargetsAsync(name, targets, summary.summaryModel, summary.LastTraceInterval, summary.ConfigID), ExceptionHandler.FindAssistant);
		}

		/// <summary>
		/// A trace window opens for a new collector and closes with a closed one.
		/// </summary>
		private void RestorePackage(ICollectorStatusEventArgs args)
		{
			new XmlFileSet { colorInstance = args, owner = this }.PublishGroup();
		}

		/// <summary>
		/// Trace windows follow the running collectors.
		/// </summary>
		private void BuildClient()
		{
			new GroupInvoker { context = this }.PublishGroup();
		}

		/// <summary>
		/// The summary list follows the engine's summaries.
		/// </summary>
		private void DisableDrive()
		{
			if (!Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(Dispatcher, DisableDrive);
				return;
			}
			SummaryItemList.Clear();
			foreach (var details in PingServer.GetAllSummaryDetails())
				SummaryItemList.Add(details);
		}

		/// <summary>
		/// The configurations the windows offer follow the engine's, given or read again.
		/// </summary>
		internal void RebuildSymbol(IEnumerable<IBaseConfiguration> configurations)
		{
			configurations = configurations ?? PingServer.GetConfigurations();
			ob.Clear();
			foreach (var configuration in configurations)
			{
				if (!Settings.GetClientSettings().Configurations.Any(new PluginStream { configuration = configuration }.PublishGroup))
					continue;
				ob.Add(new ToolbarInfo(configuration));
			}
		}

		/// <summary>
		/// The sentinel box's entries follow the sentinels.
		/// </summary>
		private void TestStore()
		{
			comboBoxItems.Clear();
			comboBoxItems.Add(new ComboBoxSentinelItem { DisplayText = Environment.MachineName, Purpose = ComboBoxSentinelItem.ComboBoxItemPurpose.LocalMachine });
			foreach (var sentinel in Sentinels)
				comboBoxItems.Add(new ComboBoxSentinelItem { SentinelInfo = sentinel, DisplayText = sentinel.Name, Purpose = ComboBoxSentinelItem.ComboBoxItemPurpose.Sentinel });
			comboBoxItems.Add(new ComboBoxSentinelItem { Purpose = ComboBoxSentinelItem.ComboBoxItemPurpose.AddANewSentinel });
		}

		/// <summary>
		/// Reads the sentinels of the hub.
		/// </summary>
		public void LoadQueue()
		{
			var machine = new MenuItemHelper { builder = AsyncVoidMethodBuilder.Create(), mainWindow = this, state = -1 };
			machine.builder.Start(ref machine);
		}

		/// <summary>
		/// Imports the collector's data before it can be changed.
		/// </summary>
		public Task AllocateMethod(ICollector collector)
		{
			var machine = new ServerConverter { builder = AsyncTaskMethodBuilder.Create(), collector = collector, owner = this, colorInstance = -1 };
			machine.builder.Start(ref machine);
			return machine.builder.Task;
		}

		private void RefreshMagneto()
		{
			var machine = new LineOptions { builder = AsyncVoidMethodBuilder.Create(), owner = this, colorInstance = -1 };
			machine.builder.Start(ref machine);
		}

		private void RefreshConfigurations()
		{
			var machine = new OptionsInfo { builder = AsyncVoidMethodBuilder.Create(), owner = this, colorInstance = -1 };
			machine.builder.Start(ref machine);
		}

		/// <summary>
		/// The engine's aggregation progress shows in the progress bar.
		/// </summary>
		private void PrintPage(string reason)
		{
			new SelectionLayout { colorInstance = pingServer, owner = this }.PublishGroup();
		}

		/// <summary>
		/// Closes the window once the cloud connection has finished connecting, showing the wait
		/// when asked.
		/// </summary>
		private void ClearView(bool showWait, CancellationTokenSource cancellation)
		{
			var scope = new OptionsScope { colorInstance = this, cancellation = cancellation };
			scope.syncTask = Task.Run(scope.PublishGroup);
			if (showWait)
				scope.NavigateControl();
			scope.syncTask.ContinueWith(task => scope.QuoteDrive());
		}

		private void ResolveCondition(object sender, Exception exception)
		{
			ProjectQueue.PublishGroup(Dispatcher, () => MessageBox.Show(this, exception.Message, ServerInvoker.AppName));
		}

		/// <summary>
		/// Refreshes what depends on the connection; true when the engine is remote.
		/// </summary>
		private bool UnregisterPlugin()
		{
			DeleteEditor();
			return IsRemoting;
		}

		/// <summary>
		/// The dock layout kept with a squad: each trace and summary window with its details.
		/// </summary>
		private XmlDockSiteLayout OrderConnection(Action<Exception> onError)
		{
			var layout = new XmlDockSiteLayout();
			foreach (var window in mainDockingManager.DocumentWindows.OfType<FormDictionary>())
			{
				try
				{
					layout.DocumentWindows.Add(new XmlDockingWindow { SerializationId = window.SerializationId, Tag = window.FormatImage() });
				}
				catch (Exception exception)
				{
					onError(exception);
				}
			}
			return layout;
		}

		/// <summary>
		/// The running squad's saved workspace, when the settings ask for it: each summary window
		/// it kept opens again with its details.
		/// </summary>
		private void RestoreWorkspace()
		{
			if (!GeneralSettings.LoadLastSessionOnOpen)
				return;
			var state = Seldevel.ViewModel.WorkspaceState.FindForSquad(PingServer.GetRunningSquad(), Seldevel.Persistence.StreamFactory.PublishGroup, ExceptionHandler.FindAssistant);
			var layout = state == null ? null : Seldevel.Persistence.StreamFactory.QuoteDrive(state);
			foreach (var details in layout?.DocumentWindows.Select(window => window.Tag).OfType<SummaryWindowDetails>() ?? Enumerable.Empty<SummaryWindowDetails>())
				OpenSummaryWindow(details.SummaryUniqueID)?.NavigateDisk(details);
		}

		private void DeployOptions()
		{
			if (_activePopupMessage != null)
				_activePopupMessage.IsOpen = false;
			_activePopupMessage = null;
			_popupCancelToken?.Cancel();
			_popupCancelToken = null;
		}

		/// <summary>
		/// Copies a picture of the whole window.
		/// </summary>
		private void CopyScreen()
		{
			var image = screenshotter.Value.TakeScreenshot(this).Result;
			Clipboard.SetImage(image.Frames[0]);
		}

		/// <summary>
		/// Adds a sentinel.
		/// </summary>
		public void ClearIcon()
		{
			new Toolbox(StubLoader.colorInstance) { Owner = this }.ShowDialog();
			LoadQueue();
		}

		/// <summary>
		/// Closes the trace and summary windows before the settings are migrated.
		/// </summary>
		public void DeleteFile()
		{
			foreach (var window in BaseTraceWindows.ToList())
				window.Close();
		}

		private void RaisePropertyChanged([CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion

		#region Menu

		private void NewTrace_Click(object sender, RoutedEventArgs e) => SwitchTabToTrace(true, true, false, false);

		private void NewSummary_Click(object sender, RoutedEventArgs e) => CreateSummaryWindow(null);

		private void SaveTraceAs_Click(object sender, RoutedEventArgs e) => SaveTraceAs(false);

		private void ExportAsText_Click(object sender, RoutedEventArgs e) => AllocateFile()?.ExportAsText();

		private void ImportWorkspace_Click(object sender, RoutedEventArgs e) => ImportWorkspace();

		private void ExportWorkspace_Click(object sender, RoutedEventArgs e)
		{
			var machine = new ControlService { axr = AsyncVoidMethodBuilder.Create(), axs = this, colorInstance = -1 };
			machine.axr.Start(ref machine);
		}

		private void SessionBrowser_Click(object sender, RoutedEventArgs e) => ShowSessionBrowser();

		private void MigrateSettings_Click(object sender, RoutedEventArgs e) => ActivityTable.FindXmlFile();

		private void Exit_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

		private void CopyScreenshot_Click(object sender, RoutedEventArgs e) => CopyScreenshotToClipboard();

		private void SaveScreenshot_Click(object sender, RoutedEventArgs e) => SaveScreenshotToFile();

		private void Options_Click(object sender, RoutedEventArgs e) => new ClientStream(Connection, Settings) { Owner = this }.ShowDialog();

		private void ProcessConnections_Click(object sender, RoutedEventArgs e)
		{
			var viewModel = new ProcessSelectorViewModel();
			new ProcessSelectorWindow(viewModel, mainDockingManager).Activate();
			viewModel.Start();
		}

		private void AlertLog_Click(object sender, RoutedEventArgs e)
		{
			var machine = new DockingPaneScope { builder = AsyncVoidMethodBuilder.Create(), mainWindow = this, state = -1 };
			machine.builder.Start(ref machine);
		}

		private void RegisterPlugin_Click(object sender, RoutedEventArgs e) => ListNode();

		private void ManageCloudConnect_Click(object sender, RoutedEventArgs e)
		{
			var machine = new TextFileCollection { builder = AsyncVoidMethodBuilder.Create(), owner = this, colorInstance = -1 };
			machine.builder.Start(ref machine);
		}

		private void miEnterLicenseKey_Click(object sender, RoutedEventArgs e)
		{
			var result = new ActivitySettings(Connection) { Owner = this }.IncreasePlugin(false);
			if (result?.ActionTaken == ClientSetsQuery.isPortalLicense)
				result.NewLicense.Apply(result.EffectiveMode);
		}

		private void LicenseDebug_Click(object sender, RoutedEventArgs e) => new EditorService { Owner = this }.ShowDialog();

		private void LicenseDetails_Click(object sender, RoutedEventArgs e) => new DeploymentDictionary(Connection) { Owner = this }.IncreasePlugin(false);

		private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
		{
			var machine = new FunctionService { builder = AsyncVoidMethodBuilder.Create(), mainWindow = this, state = -1 };
			machine.builder.Start(ref machine);
		}

		#endregion

		#region The other halves of the state machines

		private partial struct LineOptions
		{
			void IAsyncStateMachine.MoveNext()
			{
				MainWindow window = owner;
				try
				{
					if (colorInstance == -1)
					{
						boolAwaiter = window.PingServer.IsMagnetoEnabledAsync().GetAwaiter();
						if (!boolAwaiter.IsCompleted)
						{
							colorInstance = 0;
							builder.AwaitUnsafeOnCompleted(ref boolAwaiter, ref this);
							return;
						}
					}
					if (colorInstance == -1 || colorInstance == 0)
					{
						window.IsMagnetoEnabled = boolAwaiter.GetResult();
						connectionInfoAwaiter = window.PingServer.GetMagnetoConnectionInfo().GetAwaiter();
						if (!connectionInfoAwaiter.IsCompleted)
						{
							colorInstance = 1;
							builder.AwaitUnsafeOnCompleted(ref connectionInfoAwaiter, ref this);
							return;
						}
					}
					window.IsMagnetoOnline = connectionInfoAwaiter.GetResult()?.ConnectionState == MagHubClientConnectionState.Connected;
					window.RaisePropertyChanged(nameof(IsMagnetoEnabled));
					window.DeleteEditor();
				}
				catch (Exception e)
				{
					ExceptionHandler.FindAssistant(e);
				}
				colorInstance = -2;
				builder.SetResult();
			}
		}

		private partial struct OptionsInfo
		{
			void IAsyncStateMachine.MoveNext()
			{
				MainWindow window = owner;
				try
				{
					if (colorInstance == -1)
					{
						boolAwaiter = window.PingServer.IsMagnetoEnabledAsync().GetAwaiter();
						if (!boolAwaiter.IsCompleted)
						{
							colorInstance = 0;
							builder.AwaitUnsafeOnCompleted(ref boolAwaiter, ref this);
							return;
						}
					}
					if (colorInstance == -1 || colorInstance == 0)
					{
						window.IsMagnetoEnabled = boolAwaiter.GetResult();
						IPingServer server = window.PingServer;
						configurationsAwaiter = Task.Run(server.GetConfigurations).GetAwaiter();
						if (!configurationsAwaiter.IsCompleted)
						{
							colorInstance = 1;
							builder.AwaitUnsafeOnCompleted(ref configurationsAwaiter, ref this);
							return;
						}
					}
					var rebuild = new DiskSite { mainWindow = window, configurations = configurationsAwaiter.GetResult() };
					ProjectQueue.PublishGroup(window.Dispatcher, rebuild.PublishGroup);
				}
				catch (Exception e)
				{
					ExceptionHandler.FindAssistant(e);
				}
				colorInstance = -2;
				builder.SetResult();
			}
		}

		private partial struct PathStream : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				MainWindow window = owner;
				try
				{
					if (colorInstance == -1)
					{
						var opening = new BitmapHelper { colorInstance = sessionIds, cancellation = new CancellationTokenSource(), window = window };
						Task load = Task.Run(opening.PublishGroup);
						BuilderManager.NavigateControl(value, load, window, null, TimeSpan.FromSeconds(0.5), true, opening.cancellation, false, null, false);
						pendingAwaiter = load.GetAwaiter();
						if (!pendingAwaiter.IsCompleted)
						{
							colorInstance = 0;
							builder.AwaitUnsafeOnCompleted(ref pendingAwaiter, ref this);
							return;
						}
					}
					pendingAwaiter.GetResult();
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception e)
				{
					ExceptionHandler.FindAssistant(e);
				}
				colorInstance = -2;
				builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
		}

		private partial struct ToolboxConverter : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				MainWindow window = mainWindow;
				try
				{
					if (state == -1)
					{
						var license = window.License;
						pendingAwaiter = window.LicenseService.ValidateLicenseKey(license.LicenseKeyCode, license.Username, license.Email, null).GetAwaiter();
						if (!pendingAwaiter.IsCompleted)
						{
							state = 0;
							builder.AwaitUnsafeOnCompleted(ref pendingAwaiter, ref this);
							return;
						}
					}
					var apply = new OptionsToken { colorInstance = window, license = pendingAwaiter.GetResult() };
					ProjectQueue.PublishGroup(window.Dispatcher, apply.PublishGroup);
				}
				catch (Exception e)
				{
					ExceptionHandler.FindAssistant(e);
				}
				state = -2;
				builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
		}

		private partial struct ControlService
		{
			public int colorInstance;
			public MainWindow axs;
			public AsyncVoidMethodBuilder axr;
			private List<Exception> axt;
			private TaskAwaiter axu;
		}

		#endregion

		/// <summary>
		/// Checks the licence key again and applies what the service answers.
		/// </summary>
		private void RevalidateLicense_Click(object sender, RoutedEventArgs e)
		{
			var machine = new ToolboxConverter { builder = AsyncVoidMethodBuilder.Create(), mainWindow = this, state = -1 };
			machine.builder.Start(ref machine);
		}
	}
}
