/*
 * Shows a crash report window and sends it as a support ticket. The constructor fills the message,
 * the system state list, the process list, the screenshot tab and the saved contact details from
 * an ExceptionBundle. On Send, btSend_Click checks the name and email and saves them to
 * EphemeralSettings. It then starts BuildReportAsync, which gathers diagnostic lines and
 * attachments and hands them to SendReportAsync for upload. The screenshot can be edited in an
 * external program. A FileSystemWatcher then reloads the bytes into the bundle, so a later send
 * picks up the edited image.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using CoreLib;
using Process = System.Diagnostics.Process;
using Newtonsoft.Json;
using IxdaRex.WPF;
using Seldevel.ExceptionManagement;
using static CoreLib.MethodList;
namespace IxdaRex
{
    public partial class ControlType : Window
    {
        /// <summary>
        /// Wraps each SystemState string for the system state list view and is filled once by
        /// LoadSystemState.
        /// </summary>
        private List<QueueHelper> _systemStateItems;
        /// <summary>
        /// Parsed from SystemRunnningProcesses in the constructor and bound to the processes list
        /// view.
        /// </summary>
        private List<OptionsLoader> _processes;
        private ExceptionBundle _exceptionBundle;
        private readonly XmlFileList _xmlFileList;
        /// <summary>
        /// Attachments that other code can add through ExtraAttachments before Send.
        /// BuildReportAsync copies them first, ahead of the screenshot, master file and add-in zip.
        /// </summary>
        private readonly List<PageManager> _extraAttachments;

        public ControlType(ExceptionBundle exceptionBundle, XmlFileList xmlFileList)
        {
            _xmlFileList = xmlFileList;
            _extraAttachments = new List<PageManager>();
            _systemStateItems = new List<QueueHelper>();
            _processes = new List<OptionsLoader>();
            // InitializeComponent must run before any named control such as tbMessage or
            // lvProcesses is touched below.
            InitializeComponent();
            _exceptionBundle = exceptionBundle;
            tbMessage.Text = _exceptionBundle.DisplayMessage;
            LoadSystemState();
            // Each line is split on '|' into ID, Name and Path, so "1234|app|C:\app.exe" gives
            // three fields. Extra fields are ignored, and a line with fewer than three fields
            // throws here. A null list becomes an empty one.
            _processes = exceptionBundle.SystemRunnningProcesses?.Select(line =>
            {
                var parts = line.Split('|');
                return (new OptionsLoader() { ID = parts[0], Name = parts[1], Path = parts[2] });
            }).ToList() ?? new List<OptionsLoader>();
            lvProcesses.ItemsSource = _processes;
            UpdateScreenshot();
            // Sizing runs after ItemsSource is set, so the Auto columns measure against the loaded
            // rows.
            AutoSizeColumns(lvProcesses.View as GridView);
            AutoSizeColumns(lvSystemState.View as GridView);
            // Restores the contact details saved by the last Send, so the user need not retype
            // them.
            tbName.Text = ServerInvoker.EphemeralSettings.SupportTicketName;
            tbEmail.Text = ServerInvoker.EphemeralSettings.SupportTicketEmail;
            cbSendImage.IsChecked = ServerInvoker.EphemeralSettings.SupportTicketSendImage;
            var focused = tbName.Focus();
        }

        public List<PageManager> ExtraAttachments => _extraAttachments;

        /// <summary>
        /// Hides the screenshot tab when there is no image. Otherwise the image is decoded through
        /// the Dispatcher, because OnScreenshotChanged calls this from a FileSystemWatcher thread
        /// rather than the UI thread.
        /// </summary>
        private void UpdateScreenshot()
        {
            if (_exceptionBundle.Screenshot == null)
            {
                tabScreenshot.Visibility = Visibility.Collapsed;
                return;
            }
            Dispatcher.Invoke(new Action(ShowScreenshot));
        }

        private void LoadSystemState()
        {
            // A null SystemState leaves the list empty instead of throwing.
            var systemState = _exceptionBundle.SystemState ?? new List<string>();
            foreach (var entry in systemState)
                _systemStateItems.Add(new QueueHelper(entry));
            lvSystemState.ItemsSource = _systemStateItems;
        }

        /// <summary>
        /// Only columns whose Width is NaN (Auto) are touched. Setting a fixed width and then NaN
        /// again makes WPF measure the column afresh, so it fits the current content. Columns with
        /// a fixed width keep it.
        /// </summary>
        private void AutoSizeColumns(GridView gridView)
        {
            foreach (GridViewColumn column in gridView.Columns)
            {
                if (Double.IsNaN(column.Width))
                {
                    column.Width = column.ActualWidth;
                    column.Width = Double.NaN;
                }
            }
        }

        private async void btSend_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbName.Text))
            {
                var focused = tbName.Focus();
                // The popup sits on the text box and closes on an outside click, because StaysOpen
                // is false, or on a click on the message itself.
                var viewToken = new ViewToken("Please enter a name.", "", null, false);
                var popup = new Popup { AllowsTransparency = true, StaysOpen = false, IsOpen = true, PlacementTarget = tbName, Child = viewToken };
                viewToken.MouseDown += (o, args) => popup.IsOpen = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(tbEmail.Text))
            {
                tbEmail.Focus();
                var viewToken = new ViewToken("Please enter an email.", "", null, false);
                var popup = new Popup { AllowsTransparency = true, StaysOpen = false, IsOpen = true, PlacementTarget = tbEmail, Child = viewToken };
                viewToken.MouseDown += (o, args) => popup.IsOpen = false;
                return;
            }
            // The settings are saved only after both fields pass the check, so an incomplete form
            // never overwrites the stored values.
            ServerInvoker.EphemeralSettings.SupportTicketName = tbName.Text;
            ServerInvoker.EphemeralSettings.SupportTicketEmail = tbEmail.Text;
            ServerInvoker.EphemeralSettings.SupportTicketSendImage = cbSendImage.IsChecked.GetValueOrDefault();
            ServerInvoker.EphemeralSettings.QuoteDrive();
            // The task is started before NavigateControl receives it, together with the same token
            // source, so the work can be cancelled through that source while the "Sending...."
            // display runs.
            var cancellationTokenSource = new CancellationTokenSource();
            var task = BuildReportAsync(cancellationTokenSource.Token);
            BuilderManager.NavigateControl("Sending....", task, this, null, TimeSpan.Zero, false, cancellationTokenSource, false, null, false);
            try
            {
                // A cancelled build ends in the empty OperationCanceledException handler, so the
                // window stays open with no message.
                var supportTicket = await task;
                if (task.IsFaulted)
                {
                    var messageBoxResult = MessageBox.Show(this, $"There was a problem while sending the report.{Environment.NewLine}{Environment.NewLine}{task.Exception.InnerException.Message}");
                }
                else
                {
                    // An empty reply from the server is shown as "Sent!", and any other reply text
                    // is shown as it is. The window closes only on this path.
                    MessageBox.Show(this, string.IsNullOrEmpty(task.Result) ? "Sent!" : task.Result);
                    Close();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                MessageBox.Show(this, $"There was a problem while sending the report.{Environment.NewLine}{Environment.NewLine}{task.Exception.InnerException.Message}");
            }
        }

        private async Task<string> SendReportAsync(string name, string email, string subject, string description, string[] lines, List<PageManager> attachments, CancellationToken cancellationToken)
        {
            // Four log locations under the current user's data path, and the same four under the
            // all-users path in the next line. Both sets are passed together as one sequence.
            var userFiles = new[] { new ConnectionLoader("Event Log", Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Other), EnvironmentSettings.PublishGroup(7, 162))), new ConnectionLoader("IxdaRex Files", Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Other), EnvironmentSettings.PublishGroup(7, 145))), new ConnectionLoader("IxdaRex Files", Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Other), EnvironmentSettings.PublishGroup(7, 143))), new ConnectionLoader("System Report", DataPaths.GetLogFilePath(DataPaths.SelectionType.Other)) };
            var publicFiles = new[] { new ConnectionLoader("Event Log", Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.AllUsers), EnvironmentSettings.PublishGroup(7, 162))), new ConnectionLoader("IxdaRex Files", Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.AllUsers), EnvironmentSettings.PublishGroup(7, 145))), new ConnectionLoader("IxdaRex Files", Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.AllUsers), EnvironmentSettings.PublishGroup(7, 143))), new ConnectionLoader("System Report", DataPaths.GetLogFilePath(DataPaths.SelectionType.AllUsers)) };
            // Runs on a thread pool thread so that collecting the files does not block the UI. A
            // null result just means no OS_Information.xml attachment is added.
            var osInformation = await Task.Run(() => _xmlFileList.ExceptionLogManager.NavigateControl(userFiles.Concat(publicFiles)));
            if (osInformation != null)
                attachments.Add(new PageManager(osInformation.ZipData, "OS_Information.xml", "OS_Information.xml"));
            try
            {
                var result = await MethodList.SendFeedbackAsync(FileInvoker.ProductInfo.AboutInfo, StoreList.GetMachineId(), name, email, subject, description, lines, attachments.ToArray(), cancellationToken);
                // Execute is reached only after SendFeedbackAsync returns without an exception. A
                // failed send skips it and rethrows to the caller.
                osInformation?.Execute();
                return result;
            }
            catch
            {
                throw;
            }
        }

        private async Task<string> GetWinFormsVersionAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Drops the revision from the runtime version, so "4.0.30319.42000" becomes
                // "4.0.30319", which matches the folder name format of the GAC path below.
                var version = Environment.Version.ToString().Replace($".{Environment.Version.Revision}", "");
                var assemblyPath = Environment.ExpandEnvironmentVariables($@"%windir%\assembly\GAC_MSIL\System.Windows.Forms\{version}_b77a5c561934e089\System.Windows.Forms.dll");
                // The query is given a 2.5 second limit and the caller's token. Any failure,
                // including a timeout, is caught below and turned into a message string, so the
                // caller always gets text back.
                var assemblyInfo = await Utils.ConnectionSetSymbolDictionary.PublishGroup<string>(() => Utils.StubTypeSymbolDictionary.QuoteDrive(OptionsDesigner.PublishGroup(assemblyPath, EnvironmentSettings.PublishGroup(7, 4961))), TimeSpan.FromSeconds(2.5), cancellationToken);
                // Splits on both ':' and ',' and drops the first two pieces. It then rejoins the
                // rest with spaces. If "Version" appears, it keeps the second non-empty piece
                // after splitting on that word, cut at the first comma if there is one.
                var parts = assemblyInfo.Split(new[] { ":", "," }, StringSplitOptions.RemoveEmptyEntries).Skip(2).ToList();
                var joined = string.Join($" ", parts);
                const string versionKey = "Version";
                if (!joined.Contains(versionKey))
                    return joined;
                var afterVersion = joined.Split(new[] { versionKey }, StringSplitOptions.RemoveEmptyEntries)[1];
                var versionNumber = afterVersion.Split(new[] { ',' })[0];
                return "System.Windows.Forms " + versionNumber;
            }
            catch (Exception ex)
            {
                return "Error, please double check manual .NET version. " + ex.Message;
            }
        }

        private async Task<string> BuildReportAsync(CancellationToken cancellationToken)
        {
            // When SystemState is not null this is the bundle's own list, so every line added
            // below also ends up in _exceptionBundle.SystemState.
            var dataLog = _exceptionBundle.SystemState ?? new List<string>();
            // Each probe below has its own try, so a failing probe leaves out only its own line.
            // The empty catches also swallow OperationCanceledException from the awaited calls.
            // Cancellation therefore shows up only at the ThrowIfCancellationRequested checks
            // between the steps.
            try
            {
                var cpuUsage = await Task.Run(() => GetCpuUsage(), cancellationToken);
                dataLog.Add($"CPU usage: {cpuUsage}%");
            }
            catch
            {
            }
            try
            {
                dataLog.AddRange(await BuilderToken.QuoteDrive(MainWindow.Instance.LicenseService, cancellationToken));
            }
            catch
            {
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                dataLog.Add(await BuilderToken.NavigateControl(MainWindow.Instance.PingServer, cancellationToken));
            }
            catch
            {
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var syslogEntries = await BuilderToken.AllocateFile(DataPaths.GetDataPath(DataPaths.SelectionType.Auto, false), cancellationToken);
                if (!string.IsNullOrEmpty(syslogEntries))
                    dataLog.Add($@"Syslog entries in IxdaRex\Log: {syslogEntries}");
            }
            catch
            {
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The user and all-users database locations are always listed. A remote folder is
                // added only if one is configured and exists on disk.
                var dataFolders = new List<BuilderToken.AssemblySet>
                {
                    new BuilderToken.AssemblySet
                    {
                        Path = ClientInvoker.GetDatabaseFilename(DataPaths.SelectionType.Other, true),
                        Description = "User"
                    },
                    new BuilderToken.AssemblySet
                    {
                        Path = ClientInvoker.GetDatabaseFilename(DataPaths.SelectionType.AllUsers, true),
                        Description = "Public: Local data"
                    }
                };
                try
                {
                    var customDataFolder = MainWindow.Instance.PingServer.GetCustomDataFolder();
                    if (!string.IsNullOrEmpty(customDataFolder) && Directory.Exists(customDataFolder))
                        dataFolders.Add(new BuilderToken.AssemblySet
                        {
                            Path = Path.Combine(customDataFolder, "IxdaRex"),
                            Description = "Remote: Local data"
                        });
                }
                catch
                {
                }
                var dataFolderInfo = await BuilderToken.FindXmlFile(dataFolders, cancellationToken);
                if (!string.IsNullOrEmpty(dataFolderInfo))
                    dataLog.Add(dataFolderInfo);
            }
            catch (Exception ex)
            {
                // Unlike the silent probes, a failure here is recorded in the report as a line of
                // text.
                dataLog.Add("Could not get local data folder info. " + ex.Message);
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The custom folder is read again here and logged even when it does not exist
                // locally, while the folder list above kept it only when it existed.
                var remoteDataFolder = MainWindow.Instance.PingServer.GetCustomDataFolder();
                if (!string.IsNullOrEmpty(remoteDataFolder))
                    dataLog.Add("Data folder on remote PC: " + remoteDataFolder);
            }
            catch (Exception ex)
            {
                dataLog.Add("Could not get data folder on remote PC. " + ex.Message);
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var serverInfo = await BuilderToken.PublishGroup(MainWindow.Instance.PingServer, cancellationToken);
                if (!string.IsNullOrEmpty(serverInfo))
                    dataLog.Add(serverInfo);
            }
            catch
            {
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                dataLog.Add($"MainWindow.Instance.IsRemoting: {MainWindow.Instance.IsRemoting}, ... .ServiceIsConnected: {MainWindow.Instance.ServiceIsConnected}");
            }
            catch
            {
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var dotNetVersion = await GetWinFormsVersionAsync(cancellationToken);
                dataLog.Add($"Active .NET version: {dotNetVersion}");
            }
            catch
            {
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A null or empty result is logged as "UNKNOWN". An exception is logged through
                // its message, so this step always adds exactly one line.
                var applicationPath = AssistantLayout.PublishGroup(MemoryConverter.PublishGroup(52413));
                applicationPath = string.IsNullOrEmpty(applicationPath) ? "UNKNOWN" : applicationPath;
                dataLog.Add($"Application path: {applicationPath}");
            }
            catch (Exception ex)
            {
                dataLog.Add($"Application path: {ex.Message}");
            }
            // A header line with the product ID comes first, followed by every collected entry.
            // Each line gets the "Description:" prefix, so "CPU usage: 12.5%" is sent as
            // "Description:CPU usage: 12.5%".
            var lines = new[] { $"Log File:Information{EnvironmentSettings.PublishGroup(5, 74)}Product ID={FileInvoker.ProductInfo.AboutInfo}" }.Concat(dataLog).Select(line => "Description:" + line).ToList();
            var attachments = new List<PageManager>();
            foreach (var pageManager in ExtraAttachments)
                attachments.Add(pageManager);
            // The screenshot is attached only if it exists and the checkbox is ticked at the
            // moment the report is built. It is not taken from the value saved to settings.
            if (_exceptionBundle.Screenshot != null && cbSendImage.IsChecked.GetValueOrDefault())
                attachments.Add(new PageManager(_exceptionBundle.Screenshot, "Screenshot.png", OptionsDesigner.PublishGroup(_exceptionBundle.Id, EnvironmentSettings.PublishGroup(7, 27))));
            if (_exceptionBundle.ZippedMasterFile != null)
                attachments.Add(new PageManager(_exceptionBundle.ZippedMasterFile, "MasterOptionsFile.xml", "MasterOptionsFile.xml"));
            // The add-in zip is always attached, whatever the other options.
            attachments.Add(new PageManager(_exceptionBundle.ToZip(), "AddinFiles.zip", "AddinFiles.zip"));
            // The text boxes are read after the awaits above. Those awaits resume on the window's
            // synchronization context, since the build is started from the Send click handler, so
            // this read runs on the UI thread.
            var name = tbName.Text;
            var email = tbEmail.Text;
            var description = tbDescription.Text;
            return await SendReportAsync(name, email, _exceptionBundle.ShortDisplayMessage, description, lines.ToArray(), attachments, cancellationToken);
        }

        /// <summary>
        /// Takes six back-to-back readings of this process's CPU counter and keeps the highest. It
        /// divides that by the core count to get a share of the whole machine. For example, a peak
        /// of 200 on 8 cores gives 25.
        /// </summary>
        private float GetCpuUsage()
        {
            var performanceCounter = new PerformanceCounter("Process", "% Processor Time", Process.GetCurrentProcess().ProcessName);
            var maxValue = 0f;
            for (var i = 6; i > 0; i--)
            {
                // The first NextValue on a new counter returns 0, so at least one later reading is
                // needed for a non-zero result.
                var value = performanceCounter.NextValue();
                if (value > maxValue)
                    maxValue = value;
            }
            return maxValue / Environment.ProcessorCount;
        }

        private void btEditScreenshot_Click(object sender, RoutedEventArgs e)
        {
            // The GUID prefix gives each edit session its own temp file, so that the watcher's
            // filter matches only this file.
            var path = Path.GetTempPath() + Guid.NewGuid() + "Screenshot.png";
            using (var stream = new FileStream(path, FileMode.Create))
                stream.Write(_exceptionBundle.Screenshot, 0, _exceptionBundle.Screenshot.Length);
            var fileSystemWatcher = new FileSystemWatcher(Path.GetDirectoryName(path)) { Filter = Path.GetFileName(path) };
            // Only LastWrite changes are watched, so the handler runs when the editor saves the
            // file and not when it merely opens or reads it.
            fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
            fileSystemWatcher.Changed += OnScreenshotChanged;
            fileSystemWatcher.EnableRaisingEvents = true;
            try
            {
                // Opens the file with the shell's "Edit" verb. If no editor is registered or the
                // start fails, the exception is swallowed and the temp file just stays unused.
                var process = Process.Start(new ProcessStartInfo(path) { Verb = "Edit", UseShellExecute = true });
            }
            catch
            {
            }
        }

        private void OnScreenshotChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                // Runs on a FileSystemWatcher thread. The new bytes replace the bundle's
                // screenshot, so a later send or copy uses the edited image.
                _exceptionBundle.Screenshot = File.ReadAllBytes(e.FullPath);
            }
            catch (IOException)
            {
                // The editor still holds the file open, so this change is skipped.
                return;
            }
            UpdateScreenshot();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The edit button is shown only while the screenshot tab is selected, and is hidden
            // for every other tab.
            if (tabScreenshot.IsSelected)
            {
                btEditScreenshot.Visibility = Visibility.Visible;
                return;
            }
            btEditScreenshot.Visibility = Visibility.Collapsed;
        }

        private void btCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the whole bundle as indented JSON to the clipboard.
            Clipboard.SetDataObject(_exceptionBundle.ToJson(Formatting.Indented));
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Ends the process at once with exit code 100.
            Environment.Exit(100);
            DialogResult = true;
            Close();
        }

        private void ShowScreenshot()
        {
            // OnLoad caches the pixels during decoding, so the bitmap stays usable after the
            // stream is disposed. Only the first frame is shown, and bytes that are not a valid
            // PNG make the decoder throw.
            using (var memoryStream = new MemoryStream(_exceptionBundle.Screenshot))
            {
                var bitmapSource = new PngBitmapDecoder(memoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                imgScreenshot.Source = bitmapSource;
            }
        }
    }
}
