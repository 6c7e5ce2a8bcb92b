/*
 * A settings window that lists pages in a tree and renders the selected page's template into a
 * content grid. BuildTree fills the tree from the view model's client and server configuration
 * settings, choosing nodes by license mode and the general page by whether Magneto or Sentinel is
 * enabled on the server. Selecting or navigating to a node calls FindXmlFile, which builds a fresh
 * resolver, hands the page's setting group, item and a set of window actions to the page script,
 * and then swaps the rendered content in. Context menu handlers change configurations through the
 * view model by ID and then rebuild the tree, while view model events schedule a re-render of the
 * current page. OK saves on a worker thread and closes the window with a true dialog result.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LiteHtmlSharp.Wpf;
using LocalizationResources;
using MetaUI;
using IxdaRex.WPF.SessionManagement;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Settings;
using Seldevel.ViewModel;

namespace IxdaRex {
	/// <summary>
	/// Interaction logic for ClientStream.xaml
	/// </summary>
	public partial class ClientStream : Window, IResourceLoader {
		/// <summary>
		/// Created in the constructor; it owns the settings that BuildTree reads and the operations
		/// that the menu handlers and page scripts call.
		/// </summary>
		private SettingsViewModel viewModel;
		/// <summary>
		/// Page of the node whose context menu is open. It is set when the menu opens and cleared
		/// when it closes, and the menu handlers act only while it is non-null.
		/// </summary>
		private PageContext contextPage;
		/// <summary>
		/// Last page rendered through selection or client reset; RefreshCurrentPage renders it
		/// again.
		/// </summary>
		private PageContext currentPage;
		/// <summary>
		/// Read once, when the type is first used, from the screen resources.
		/// </summary>
		private static readonly string MasterCss = ScreenResources.Resources.GetString("Seldevel.Documentation.Master.css", true);

		/// <summary>
		/// Load must run before BuildTree, because BuildTree reads viewModel.Settings and indexes
		/// its children.
		/// </summary>
		public ClientStream(ServerConnection serverConnection, SettingStorage settingStorage) {
			InitializeComponent();

			// The license is passed as a lambda, so it is read from the connection each time the
			// view model calls it rather than fixed here.
			this.viewModel = new SettingsViewModel(() => serverConnection.License, serverConnection.PingServer, settingStorage);
			this.viewModel.Load();
			this.viewModel.PingTypeChanged += OnSettingChanged;
			this.viewModel.OnReloadPageNeeded += ScheduleRefresh;

			BuildTree();
		}

		/// <summary>
		/// Clears and rebuilds every node; runs at construction and after each configuration edit.
		/// OpenSource shows the general page and one Files node; InstanceStyle shows Cloud, Global,
		/// Default, general, then one node per configuration group with Files and Database
		/// children; any other mode shows Cloud, Global, general, Files and Database for the first
		/// configuration. Assumes both setting lists have at least one child.
		/// </summary>
		private void BuildTree() {
			treeView.Items.Clear();

			MetaSetting interfaceSettings = viewModel.Settings.GetSetting("ClientConfigurations");
			MetaSetting configSettings = viewModel.Settings.GetSetting("ServerConfigurations");
			// Reset to the first server configuration on every rebuild.
			this.viewModel.CurrentConfigMeta = configSettings.Children[0];

			// Waits synchronously on the async check, so the calling thread, here the UI thread,
			// is held until the server answers.
			bool magnetoEnabled = IxdaRex.WPF.MainWindow.Instance.PingServer.IsMagnetoEnabledAsync()
				.GetAwaiter()
				.GetResult();

			bool sentinelEnabled = IxdaRex.WPF.MainWindow.Instance.PingServer.IsSentinelEnabled();
			TreeViewItem generalNode;

			// Neither enabled gives General; Magneto enabled gives Magneto even when Sentinel is
			// also enabled; only Sentinel gives Sentinel. The header is identical in all three
			// cases, so only the page name differs.
			if (!magnetoEnabled && !sentinelEnabled) {
				generalNode = new TreeViewItem {
					Header = "__NDISLib.AdapterList.PreferredAddress",
					DataContext = new PageContext {
						PageName = "IxdaRex.General"
					}
				};
			}
			else if (magnetoEnabled) {
				generalNode = new TreeViewItem {
					Header = "__NDISLib.AdapterList.PreferredAddress",
					DataContext = new PageContext {
						PageName = "IxdaRex.Magneto"
					}
				};
			}
			else {
				generalNode = new TreeViewItem {
					Header = "__NDISLib.AdapterList.PreferredAddress",
					DataContext = new PageContext {
						PageName = "IxdaRex.Sentinel"
					}
				};
			}

			// OpenSource returns early, so this mode gets only the general and Files nodes.
			if (IxdaRex.WPF.MainWindow.Instance.License.EffectiveMode == LicenseStatusMode.OpenSource) {
				this.treeView.Items.Add(generalNode);

				var filesNode = new TreeViewItem {
					Header = "AdapterXML.DisplayName"
				};

				// Pairs the first group and first item by position, not by matching ID as the
				// InstanceStyle loop does.
				var filesContext = new PageContext {
					PageName = "IxdaRex.Files",
					Group = configSettings.Children[0], //group
					Item = interfaceSettings.Children[0] //item
				};

				filesNode.DataContext = filesContext;
				this.treeView.Items.Add(filesNode);
				return;
			}

			this.treeView.Items.Add(new TreeViewItem {
				Header = "AdapterList.Select",
				DataContext = new PageContext {
					PageName = "IxdaRex.Cloud"
				}
			});

			this.treeView.Items.Add(new TreeViewItem {
				Header = "__Report.MtrReports.AdapterList",
				DataContext = new PageContext {
					PageName = "IxdaRex.Global"
				}
			});

			// Only this mode lists every configuration and so gives nodes that can be removed,
			// cloned or moved.
			if (IxdaRex.WPF.MainWindow.Instance.License.EffectiveMode == LicenseStatusMode.InstanceStyle) {
				this.treeView.Items.Add(new TreeViewItem {
					Header = "__Colors.Choice",
					DataContext = new PageContext {
						PageName = "IxdaRex.Default"
					}
				});

				this.treeView.Items.Add(generalNode);

				foreach (MetaSetting group in configSettings.Children) {
					MetaSetting configGroup = group;
					// Configuration groups and interface settings are paired through equal
					// ID values. The same value is the key that the context
					// menu passes to remove, clone and move.
					MetaSetting item = interfaceSettings.Children
						.FirstOrDefault(setting => setting["ID"].ValueStr == configGroup["ID"].ValueStr);

					// Relies on every group having an interface item with the same ID; with no
					// match, item is null and reading Name throws.
					var configNode = new TreeViewItem {
						Header = item["Name"].ValueStr,
						IsExpanded = true
					};

					// The configuration node and both of its children share the same group and
					// item, so the context menu acts on the same configuration whichever of them
					// is clicked.
					var configContext = new PageContext {
						PageName = "IxdaRex.New",
						Group = configGroup, //group
						Item = item //item
					};

					configNode.DataContext = configContext;

					var configFilesNode = new TreeViewItem {
						Header = "AdapterXML.DisplayName"
					};

					var configFilesContext = new PageContext {
						PageName = "IxdaRex.Files",
						Group = configGroup, //group
						Item = item //item
					};

					configFilesNode.DataContext = configFilesContext;
					configNode.Items.Add(configFilesNode);

					var configDatabaseNode = new TreeViewItem {
						Header = "__DatabaseViewModelFactory.AdapterXML.DisplayName"
					};

					var configDatabaseContext = new PageContext {
						PageName = "IxdaRex.Database",
						Group = configGroup, //group
						Item = item, //item
						IsDatabase = true
					};

					configDatabaseNode.DataContext = configDatabaseContext;
					configNode.Items.Add(configDatabaseNode);

					// Keeps the node header in step when the configuration name is edited on a
					// page.
					item["Name"].OnChange += setting => configNode.Header = setting.ValueStr;
					this.treeView.Items.Add(configNode);
				}
			}
			else {
				// Same first-configuration pairing as the OpenSource branch, with a Database node
				// added.
				this.treeView.Items.Add(generalNode);

				var filesNode = new TreeViewItem {
					Header = "AdapterXML.DisplayName"
				};

				var filesContext = new PageContext {
					PageName = "IxdaRex.Files",
					Group = configSettings.Children[0], //group
					Item = interfaceSettings.Children[0] //item
				};

				filesNode.DataContext = filesContext;
				this.treeView.Items.Add(filesNode);

				var databaseNode = new TreeViewItem {
					Header = "IxdaRex.Files"
				};

				var databaseContext = new PageContext {
					PageName = "IxdaRex.Database",
					Group = configSettings.Children[0], //group
					Item = interfaceSettings.Children[0], //item
					IsDatabase = true
				};

				databaseNode.DataContext = databaseContext;
				this.treeView.Items.Add(databaseNode);
			}
		}

		/// <summary>
		/// Searches only top-level nodes and takes the first whose header equals the argument.
		/// Null, empty or unmatched headers fall back to the first node, which always exists
		/// because every BuildTree branch adds the general node. Marking the node selected raises
		/// SelectedItemChanged when the selection changes, which renders the page again and records
		/// it as currentPage.
		/// </summary>
		public void NavigateControl(string pageHeader) {
			TreeViewItem target = null;

			if (!string.IsNullOrEmpty(pageHeader)) {
				foreach (object entry in this.treeView.Items) {
					TreeViewItem node = entry as TreeViewItem;

					if (node != null) {
						if (object.Equals(node.Header, pageHeader)) {
							target = node;
							break;
						}
					}
				}
			}

			if (target == null) {
				target = (TreeViewItem)this.treeView.Items[0];
			}

			this.FindXmlFile((PageContext)target.DataContext);
			target.IsSelected = true;
		}

		/// <summary>
		/// Invoked when context menu is opening within the TreeView.
		/// Display the context menu only for nodes that belong to a configuration.
		/// </summary>        
		private void treeView_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			// Top-level pages have no Item, so only configuration, Files and Database nodes reach
			// the menu; the page is kept for the click handlers.
			if (e.Source is TreeViewItem && ((TreeViewItem)e.Source).DataContext is PageContext) {
				PageContext page = ((TreeViewItem)e.Source).DataContext as PageContext;

				if (page.Item != null) {
					this.contextPage = page;
					this.UpdateContextMenu(page);
					return;
				}
			}

			e.Handled = true; // don't display context menu
		}

		/// <summary>
		/// Enables menu entries by position 2, 3 and 4, so the order of items in this menu resource
		/// must match these indexes; the other entries are left as they are.
		/// </summary>
		private void UpdateContextMenu(PageContext page) {
			var menu = (ContextMenu)this.FindResource("IxdaRex.Filter");
			((MenuItem)menu.Items[2]).IsEnabled = this.viewModel.CanRemoveConfig(page.Item);
			((MenuItem)menu.Items[3]).IsEnabled = this.viewModel.CanMoveConfigUp(page.Item);
			((MenuItem)menu.Items[4]).IsEnabled = this.viewModel.CanMoveConfigDown(page.Item);
		}

		/// <summary>
		/// Needs no context page; the new configuration appears once the tree is rebuilt.
		/// </summary>
		private void miNew_Click(object sender, RoutedEventArgs e) {
			viewModel.CreateNewConfig();

			this.BuildTree();
		}

		/// <summary>
		/// The configuration is addressed by the ID of its interface item, the same key that pairs
		/// groups and items in BuildTree.
		/// </summary>
		private void miRemove_Click(object sender, RoutedEventArgs e) {
			if (this.contextPage != null) {
				viewModel.RemoveConfigID(contextPage.Item["ID"].ValueStr);
				this.BuildTree();
			}
		}

		private void miMoveUp_Click(object sender, RoutedEventArgs e) {
			if (this.contextPage != null) {
				viewModel.MoveConfigUp(contextPage.Item["ID"].ValueStr);
				this.BuildTree();
			}
		}

		private void miMoveDown_Click(object sender, RoutedEventArgs e) {
			if (this.contextPage != null) {
				viewModel.MoveConfigDown(contextPage.Item["ID"].ValueStr);
				this.BuildTree();
			}
		}

		private void miClone_Click(object sender, RoutedEventArgs e) {
			if (this.contextPage != null) {
				viewModel.CloneConfigID(contextPage.Item["ID"].ValueStr);
				this.BuildTree();
			}
		}

		/// <summary>
		/// Save runs on a worker thread; the await resumes on the UI thread, where DialogResult and
		/// Close are set. If saving throws, the exception is reported and the window stays open.
		/// </summary>
		private async void btOK_Click(object sender, RoutedEventArgs e) {
			try {
				await Task.Run(() => this.viewModel.Save());
				this.DialogResult = true;
				this.Close();
			}
			catch (Exception exception) {
				IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(exception);
			}
		}

		/// <summary>
		/// Invoked when Window is loaded.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// Null selects and renders the first node.
			this.NavigateControl(null);
		}

		private void ClearMainWindowIcon() {
			IxdaRex.WPF.MainWindow.Instance.ClearIcon();
		}

		private void ShowSupportTicket() {
			// The bundle is passed to the exception handler first and then shown in a modal report
			// window, owned by this one, with the description prefilled.
			ExceptionBundle exceptionBundle = IxdaRex.WPF.MainWindow.Instance.PingServer.CreateSupportTicketExceptionBundle();
			IxdaRex.WPF.MainWindow.ExceptionHandler.DeleteVector(exceptionBundle, true);

			ControlType reportWindow = new ControlType(exceptionBundle, IxdaRex.WPF.MainWindow.ExceptionHandler) {
				Owner = this
			};

			reportWindow.tbDescription.AppendText(LocalizationResources.Strings.SupportTicketDiagnosticsQuery);
			reportWindow.ShowDialog();
		}

		/// <summary>
		/// Called from page scripts as an async void, so nothing awaits it; exceptions must be
		/// caught here and are handed to the exception handler. The server's result string is shown
		/// as returned.
		/// </summary>
		private async void TestMagnetoConfiguration(string configuration) {
			try {
				string result = await IxdaRex.WPF.MainWindow.Instance.PingServer.TestMagnetoConfiguration(configuration);
				MessageBox.Show(result);
			}
			catch (Exception exception) {
				IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(exception);
			}
		}

		private void ShowSessionManagement() {
			var sessionViewModel = new SessionManagementViewModel(IxdaRex.WPF.MainWindow.Instance.PingServer);

			var sessionWindow = new ManageSessionsDialog(sessionViewModel) {
				Owner = this
			};

			sessionViewModel.Window = sessionWindow;
			sessionWindow.Show();
		}

		/// <summary>
		/// The two server tests run one after the other, and both outcomes go into a single
		/// formatted message.
		/// </summary>
		private async void TestSentinelConfiguration() {
			try {
				string sentinelResult = await IxdaRex.WPF.MainWindow.Instance.PingServer.TestSentinelConfiguration();
				bool cloudConnected = await IxdaRex.WPF.MainWindow.Instance.PingServer.TestCloudConnectConnection();

				MessageBox.Show(
					BitmapEditor.PublishGroup(
						"IxdaRex.FileSystem.setting.config.messageBox.testResults",
						cloudConnected
							? "IxdaRex.FileSystem.setting.config.messageBox.positive"
							: "IxdaRex.FileSystem.setting.config.messageBox.negative",
						"IxdaRex.FileSystem.setting.config.messageBox.title",
						sentinelResult)
				);
			}
			catch (Exception exception) {
				IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(exception);
			}
		}

		/// <summary>
		/// When the server reports the beta as enabled, enabling is requested; otherwise a web page
		/// is opened through the shell's default handler.
		/// </summary>
		private async void EnableCloudConnectBeta() {
			try {
				if (IxdaRex.WPF.MainWindow.Instance.PingServer.IsCloudConnectBetaEnabled().Enabled) {
					await IxdaRex.WPF.MainWindow.Instance.PingServer.EnableCloudConnectBeta("Unknown");
				}
				else {
					Process.Start(new ProcessStartInfo("https://ixdarex.com/products/cloudconnect-beta.html") { UseShellExecute = true });
				}
			}
			catch (Exception exception) {
				IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(exception);
			}
		}

		/// <summary>
		/// The link request starts before the dialog call and is awaited only after it, so the
		/// request is already running during that call.
		/// </summary>
		private async void ShowAutoSentinelConfig() {
			try {
				Task<string> statusTask = IxdaRex.WPF.MainWindow.Instance.PingServer.GetAutoSentinelConfigLink();

				BuilderManager.NavigateControl(
					LocalizationResources.Text.ConfigureSentinel_Failed_AutoConfig_Title,
					statusTask, this, null, TimeSpan.FromMilliseconds(500), true, null, false, null, false).Close();

				Toolbox toolbox = new Toolbox(StubLoader.rootNode);

				string link = await statusTask;

				// Attached before ShowDialog, so the link is appended once the toolbox window has
				// loaded.
				toolbox.Loaded += delegate(object loadedSender, RoutedEventArgs e) {
					toolbox.gm.AppendText(link);
				};

				toolbox.ShowDialog();
			}
			catch (Exception exception) {
				IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(exception);
			}
		}

		/// <summary>
		/// The server call runs on a worker thread. The selected node keeps its header but is
		/// switched to the General page and rendered again; if nothing is selected, the assignment
		/// throws and the catch reports it.
		/// </summary>
		private async void ResetClientSettings() {
			try {
				string message = await Task.Run(() => IxdaRex.WPF.MainWindow.Instance.PingServer.ClearMaghubClientSettings());
				TreeViewItem selectedNode = (TreeViewItem)this.treeView.SelectedItem;

				selectedNode.DataContext = new PageContext {
					PageName = "IxdaRex.General"
				};

				this.currentPage = (PageContext)selectedNode.DataContext;
				this.FindXmlFile(this.currentPage);
				MessageBox.Show(message);
			}
			catch (Exception exception) {
				IxdaRex.WPF.MainWindow.ExceptionHandler.FindAssistant(exception);
			}
		}

		/// <summary>
		/// Settings are saved before a new instance of the same executable starts, so the new
		/// process reads them; then this application shuts down.
		/// </summary>
		private void RestartForDataDirectory() {
			if (MessageBox.Show(LocalizationResources.Strings.DataDirectoryChangedMessage, LocalizationResources.Strings.DataDirectoryChangedTitle,
				MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
				viewModel.Save();
				Process.Start(Environment.ProcessPath);

				if (IxdaRex.WPF.MainWindow.Instance.IsRemoting) {
					ToolbarLoader.FormatImage();
				}

				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Queued on the dispatcher at ContextIdle instead of rendering inline, so the page is
		/// rebuilt only after the code that raised the change has returned and more urgent
		/// dispatcher work has run.
		/// </summary>
		private void ScheduleRefresh() {
			Dispatcher.BeginInvoke(new Action(this.RefreshCurrentPage),
				System.Windows.Threading.DispatcherPriority.ContextIdle);
		}

		/// <summary>
		/// The setting name is ignored; any ping type change refreshes the page.
		/// </summary>
		private void OnSettingChanged(string settingName) {
			ScheduleRefresh();
		}

		/// <summary>
		/// A value that is not a tree item, such as null while BuildTree clears the tree, is
		/// ignored. currentPage is updated only after a successful render, so on failure it keeps
		/// the previous page.
		/// </summary>
		private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
			PageContext page = null;

			if (e.NewValue is TreeViewItem) {
				page = (PageContext)((TreeViewItem)e.NewValue).DataContext;
			}
			else {
				return;
			}

			try {
				this.FindXmlFile(page);
				currentPage = page;
			}
			catch {
				// Showing the new content has failed, so reselect the previous tree view item
				if (e.OldValue is TreeViewItem) {
					((TreeViewItem)e.OldValue).IsSelected = true;
				}

				throw;
			}
		}

		/// <summary>
		/// Invoked when context menu is closing within the TreeView.
		/// </summary>       
		private void treeView_ContextMenuClosing(object sender, ContextMenuEventArgs e) {
			// Afterwards the menu handlers do nothing until the next menu opens.
			this.contextPage = null; // reset context menu
		}

		/// <summary>
		/// What a tree node renders. Resolver is replaced on every render, while the other fields
		/// are fixed when BuildTree creates the context.
		/// </summary>
		private class PageContext {
			internal string PageName;
			internal MetaSetting Item;
			internal MetaSetting Group;
			internal DirectoryResolver Resolver;
			internal bool IsDatabase;
		}

		/// <summary>
		/// IResourceLoader members serve resources from the main window's screen service;
		/// GetResourceString also supplies the page template in FindXmlFile.
		/// </summary>
		public byte[] GetResourceBytes(string resource) {
			return IxdaRex.WPF.MainWindow.Instance.ScreenService.GetBinaryResource(resource);
		}

		public string GetResourceString(string resource) {
			return IxdaRex.WPF.MainWindow.Instance.ScreenService.GetStringResource(resource);
		}

		/// <summary>
		/// Returns the template header of the ping type.
		/// </summary>
		private string GetTemplateHeader() {
			return this.viewModel.PingTypeTemplate;
		}

		/// <summary>
		/// Shows the page in the content area: its template from the screen service, with its
		/// setting group and item and the window's actions handed to the page's script.
		/// </summary>
		private void FindXmlFile(PageContext page) {
			// Each call builds a new ScrollViewer and resolver. Names come from nameof, so the
			// script sees exactly the C# names: nameof(page.Group) yields "Group" and
			// nameof(viewModel.SetPingType) yields "SetPingType". The old content is removed only
			// after the template is published, so if publishing throws, the previous page stays on
			// screen and the selection handler can restore the old node.
			var scrollViewer = new ScrollViewer();
			page.Resolver = new DirectoryResolver(scrollViewer, page.PageName, this);
			page.Resolver.QuoteDrive();
			page.Resolver.JSEngine
				.Add(nameof(page.Group), page.Group)
				.Add(nameof(page.Item), page.Item)
				.Add(nameof(page.IsDatabase), page.IsDatabase)
				.Add(nameof(GetTemplateHeader), new Func<string>(GetTemplateHeader))
				.Add(nameof(ClearMainWindowIcon), new Action(ClearMainWindowIcon))
				.Add(nameof(ShowSupportTicket), new Action(ShowSupportTicket))
				.Add(nameof(TestMagnetoConfiguration), new Action<string>(TestMagnetoConfiguration))
				.Add(nameof(ShowSessionManagement), new Action(ShowSessionManagement))
				.Add(nameof(TestSentinelConfiguration), new Action(TestSentinelConfiguration))
				.Add(nameof(EnableCloudConnectBeta), new Action(EnableCloudConnectBeta))
				.Add(nameof(ShowAutoSentinelConfig), new Action(ShowAutoSentinelConfig))
				.Add(nameof(ResetClientSettings), new Action(ResetClientSettings))
				.Add(nameof(RestartForDataDirectory), new Action(RestartForDataDirectory))
				.Add(nameof(viewModel.SetInitialPingType), new Action(viewModel.SetInitialPingType))
				.Add(nameof(viewModel.SetPingType), new Action<string, bool>(viewModel.SetPingType))
				.Add(nameof(viewModel.ReloadPage), new Action(viewModel.ReloadPage));
			page.Resolver.EnableReference.PublishGroup(GetResourceString(page.PageName));
			contentGrid.Children.Clear();
			contentGrid.Children.Add(scrollViewer);
		}

		/// <summary>
		/// Shows the currently selected page again.
		/// </summary>
		private void RefreshCurrentPage() {
			// Null until a page has been rendered through selection or client reset, and then
			// nothing is refreshed.
			if (this.currentPage != null) {
				this.FindXmlFile(this.currentPage);
			}
		}
	}
}
