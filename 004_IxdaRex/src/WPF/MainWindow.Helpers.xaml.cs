/*
 * Helper members of the main window: small event handlers that pass work on to other window
 * methods, shutdown of the ping server connection, and nested types that carry state for lambdas
 * and asynchronous work. Session restore starts in BitmapHelper, which runs one background task
 * per session id. Each BookmarkOptions task finds or loads a collector and queues a
 * DirectoryStream step on the dispatcher, which opens a trace window or cancels the whole restore
 * when the target limit is hit. Progress helpers subscribe to IProgressInfo events and post the
 * percent to the dispatcher before the progress bar is touched. IAsyncStateMachine structs drive
 * opening the cloud link and the demo import; they store 0 while suspended on an await and -2 once
 * finished.
 */
using ActiproSoftware.Windows.Controls.Docking;
using CoreLib;
using Process = System.Diagnostics.Process;
using MagHubClient;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using IxdaRex.WPF.SessionManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IxdaRex.WPF
{
    public partial class MainWindow : Window, IMainWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a new WindowSerializer on each call from the current License and
        /// ServerInvoker.MachineMD5, and returns it typed as PackageLoader.
        /// </summary>
        private PackageLoader DetachBuilder()
        {
            return new WindowSerializer(License, ServerInvoker.MachineMD5);
        }

        private void UnregisterPane()
        {
            // Collapsed rather than Hidden, so when ActivityTable.PublishGroup is false the
            // element also gives up its layout space.
            nameCollection.Visibility = ActivityTable.PublishGroup ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The state argument is not read; any change only triggers QuoteVector.
        /// </summary>
        private void ChangeCommand(AspectQueue state)
        {
            QuoteVector();
        }

        private void UncheckToolbox(SessionPathModel pm)
        {
            // Only the session ids of the path model are passed on.
            QuoteBookmark(pm.SessionIDs);
        }

        private void ExtractRegistry(QueueSettings nm)
        {
            // Renames the summary item whose UniqueID matches; with no match the rename is
            // dropped, and with duplicate ids only the first match is renamed.
            var summaryDetails = SummaryItemList.FirstOrDefault(sd => sd.UniqueID == nm.SummaryId);
            if (summaryDetails != null)
                summaryDetails.Name = nm.NewName;
        }

        private void AllocateXmlFile()
        {
            DisableDrive();
        }

        private void ListWindow(IMaghubProtocolConfiguredArgs envelope)
        {
            // The envelope is not read; the notification only triggers DeleteBitmap.
            DeleteBitmap();
        }

        private void EditAssembly()
        {
            MaghubMessageWindow = MenuScopeSymbolDictionary.colorInstance;
        }

        /// <summary>
        /// Brings the window to the front: shows it if hidden, restores it if minimized, then
        /// activates and focuses it.
        /// </summary>
        private void TestProject()
        {
            if (!IsVisible)
                Show();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;

            var activated = Activate();
            // Setting Topmost to true and then straight back to false raises the window above
            // other top-level windows once without leaving it pinned on top.
            Topmost = true;
            Topmost = false;
            var focus = Focus();

            // DeleteEditor runs only after the window is shown, restored and activated.
            DeleteEditor();
        }

        private void SearchMethod()
        {
            // Does the same DisableDrive step as AllocateXmlFile, with BuildClient run first.
            BuildClient();
            DisableDrive();
        }

        private void EditPackage()
        {
            RegisterComponent();
            ProcessView();
            FindAction();
        }

        private void DetachFile()
        {
            lastNode = true;
        }

        /// <summary>
        /// Closes server-side sessions: ad hoc sessions are closed unless the license is in Trial
        /// mode while still connected, and when disconnected the squad is also closed and the ping
        /// server disposed.
        /// </summary>
        internal void OrderTemplate()
        {
            // Example: Trial and connected makes the test false, so ad hoc sessions stay open;
            // Trial and disconnected makes it true, so they are closed.
            if (License.EffectiveMode != LicenseStatusMode.Trial || !ServiceIsConnected)
                PingServer.CloseAdHocsSessions();
            if (!ServiceIsConnected)
            {
                // CloseDownSquad comes before Dispose so the server object is not used after it is
                // disposed.
                PingServer.CloseDownSquad();
                ((IDisposable)PingServer).Dispose();
            }
        }

        private void ClearConnection()
        {
            // A trace tab is opened first when no trace windows exist, so at least one exists
            // before the tab buttons flag is set.
            if (!BaseTraceWindows.Any())
            {
                var tw = SwitchTabToTrace(true, true, false, false);
            }
            // The bool from DeleteRegistry(false), which elsewhere decides whether another target
            // may be opened, controls whether containers show new tab buttons.
            pu.ContainersHaveNewTabButtons = DeleteRegistry(false);
        }

        public void ShowSessionBrowser()
        {
            var vm = new SessionManagementViewModel(PingServer);
            // Owner ties the dialog to this window, so it stays above it and is closed with it;
            // Show keeps it modeless.
            var sessionWindow = new ManageSessionsDialog(vm) { Owner = this };

            // The back reference is set before Show, so the view model already has its window when
            // the dialog first appears.
            vm.Window = sessionWindow;
            sessionWindow.Show();
        }

        /// <summary>
        /// Predicate holder that matches a WindowList by exact runtime type; a derived type does
        /// not match because Type equality is used.
        /// </summary>
        private sealed class XmlFileType
        {
            public System.Type colorInstance;
            internal bool PublishGroup(WindowList colorInstance) { return colorInstance.GetType() == this.colorInstance; }
        }

        /// <summary>
        /// Shared holder of the predicate and selector logic used for queries over trace, summary
        /// and form windows. The static delegate fields hold delegates of matching signatures, and
        /// the instance methods below supply IsActive tests, collector checks and id or date
        /// selectors.
        /// </summary>
        [Serializable]
        private sealed class CachedLambdas
        {
            /// <summary>
            /// Single shared instance; the methods keep no state, so one instance serves all
            /// callers.
            /// </summary>
            public static readonly MainWindow.CachedLambdas colorInstance = new MainWindow.CachedLambdas();
            public static Func<TraceWindow, bool> isActiveTrace1;
            public static Func<SummaryWindow, bool> isActiveSummary1;
            public static Func<SummaryWindow, bool> nextAddress;
            public static Func<TraceWindow, bool> isActiveTrace2;
            public static Func<TraceWindow, bool> rootNode;
            public static Func<SummaryWindow, bool> isAllTargetsSummary;
            public static Func<string, bool> isNotBlank;
            public static Func<SummaryWindow, bool> nameAvailable;
            public static Func<TraceWindow, bool> isActiveTrace3;
            public static Func<FormDictionary, bool> isActiveForm1;
            public static Func<FormDictionary, bool> isActiveForm2;
            public static Func<TraceWindow, string> collectorIdOfTrace;
            public static Func<FormDictionary, bool> isActiveForm3;
            public static Func<HopRow, DirectoryStack> traceGraphRowOfHop;
            public static Func<DirectoryStack, bool> directoryStackFilter;
            public static Func<DockingWindow, bool> dockingWindowFilter;
            public static Func<Control, Control> identityControl;
            public static Func<Control, bool> isCommandControl;
            public static Action printSettings;
            public static Action printAdHocDelayed;
            public static Func<TraceWindow, bool> queryHandle;
            public static Func<BookmarkConverter, DateTime> shareTimeOfBookmark;
            public static Func<TraceWindow, bool> versionHeader;
            public static Func<Seldevel.Model.IComment, DateTime> dateOfComment;

            internal bool PublishGroup(TraceWindow colorInstance) { return colorInstance.IsActive; }
            internal bool QuoteDrive(SummaryWindow colorInstance) { return colorInstance.IsActive; }
            internal bool NavigateControl(SummaryWindow colorInstance) { return colorInstance.summaryModel.HasItems; }
            internal bool AllocateFile(TraceWindow colorInstance) { return colorInstance.IsActive; }
            internal bool FindXmlFile(TraceWindow colorInstance) { return colorInstance.vm.HasCollector; }
            internal bool DisableDatabase(SummaryWindow colorInstance) { return colorInstance.IsAllTargets; }
            /// <summary>
            /// True for any string with a non-whitespace character; null, empty and whitespace-only
            /// strings give false.
            /// </summary>
            internal bool UncheckPane(string colorInstance) { return !string.IsNullOrWhiteSpace(colorInstance); }
            internal bool QuoteBookmark(SummaryWindow colorInstance) { return colorInstance.IsActive; }
            internal bool UnregisterPlugin(TraceWindow colorInstance) { return colorInstance.IsActive; }
            internal bool FindAssistant(FormDictionary colorInstance) { return colorInstance.IsActive; }
            internal bool CloseComponent(FormDictionary colorInstance) { return colorInstance.IsActive; }
            internal string ClearMenuItem(TraceWindow colorInstance) { return colorInstance.vm.CollectorID; }
            internal bool SearchBookmark(FormDictionary colorInstance) { return colorInstance.IsActive; }
            internal DirectoryStack IncreasePlugin(HopRow colorInstance) { return colorInstance.TraceGraphRow; }
            internal Control DeleteVector(Control colorInstance) { return colorInstance; }
            /// <summary>
            /// A null control and a null Tag both become the empty string, so only a Tag whose text
            /// is exactly command# matches, case-sensitively.
            /// </summary>
            internal bool SaveServer(Control colorInstance) { return (colorInstance?.Tag?.ToString() ?? "") == "command#"; }
            internal void SaveTextFile() { Console.WriteLine("settings"); }
            /// <summary>
            /// Blocks the calling thread for 2.5 seconds before writing, so calling it on the
            /// dispatcher thread freezes the UI for that time.
            /// </summary>
            internal void FormatImage() { Thread.Sleep(2500); Console.WriteLine("adHoc"); }
            internal bool FreeSelection(TraceWindow colorInstance) { return colorInstance.vm.HasCollector; }
            internal DateTime GenerateEditor(BookmarkConverter colorInstance) { return colorInstance.ShareTime; }
            internal bool EnableVector(TraceWindow colorInstance) { return colorInstance.vm.HasCollector; }
            internal DateTime GenerateServer(Seldevel.Model.IComment colorInstance) { return colorInstance.Date; }
        }

        /// <summary>
        /// Restores a set of sessions: colorInstance holds the session ids, cancellation stops the
        /// restore, and selectAction caches the dispatcher callback that selects the restored rows.
        /// </summary>
        private sealed class BitmapHelper
        {
            public IEnumerable<string> colorInstance;
            public CancellationTokenSource cancellation;
            public MainWindow window;
            public Action selectAction;
            /// <summary>
            /// Starts one background task per id without awaiting any of them; all tasks share one
            /// RegistryTable holding the task list and the open-windows flag.
            /// </summary>
            internal void PublishGroup()
            {
                RegistryTable scope = new RegistryTable();
                scope.owner = this;
                scope.tasks = new List<Task>();
                // Fewer than 5 sessions get one trace window each; with 5 or more no trace windows
                // open and the rows are selected in the all-targets summary instead. Example: 3
                // ids give true, 5 ids give false.
                scope.colorInstance = colorInstance.Count() < 5;
                foreach (string id in colorInstance)
                {
                    BookmarkOptions loader = new BookmarkOptions();
                    loader.scope = scope;
                    loader.colorInstance = id;
                    // Passing the token skips any task not yet started once cancellation is
                    // requested; tasks that have already started check the token themselves.
                    Task.Run(new Action(loader.PublishGroup), cancellation.Token);
                }
                if (!scope.colorInstance)
                {
                    // The selection is posted right away rather than after the loads finish, and
                    // the delegate is cached in selectAction so later calls reuse it.
                    window.Dispatcher.InvokeAsync(selectAction ?? (selectAction = new Action(QuoteDrive)));
                }
            }

            /// <summary>
            /// Activates the all-targets summary and clears its selection, or creates it with
            /// DeployProject when none exists, then selects each grid row whose session id is in
            /// colorInstance.
            /// </summary>
            internal void QuoteDrive()
            {
                if (window.AllTargetsSummaryWindow != null)
                {
                    window.AllTargetsSummaryWindow.Activate();
                    window.AllTargetsSummaryWindow.traceGrid.list.UnselectAll();
                }
                else
                    window.DeployProject();
                foreach (object item in window.AllTargetsSummaryWindow.traceGrid.list.Items)
                {
                    PageCollection match = new PageCollection();
                    match.colorInstance = item;
                    // Items that VectorFactorySymbolDictionary.PublishGroup maps to null are
                    // skipped before any id comparison.
                    if (VectorFactorySymbolDictionary.PublishGroup(match.colorInstance) != null)
                    {
                        // Any stops at the first session id equal to this row's id.
                        if (colorInstance.Any(match.PublishGroup))
                        {
                            window.AllTargetsSummaryWindow.traceGrid.list.SelectedItems.Add(match.colorInstance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// State shared by all per-session tasks of one restore: colorInstance is the open-windows
        /// flag and tasks collects the queued dispatcher work. The list is touched only under its
        /// own lock because tasks add to it concurrently.
        /// </summary>
        private sealed class RegistryTable
        {
            public bool colorInstance;
            public List<Task> tasks;
            public BitmapHelper owner;
        }

        private sealed class BookmarkOptions
        {
            public string colorInstance;
            public RegistryTable scope;
            /// <summary>
            /// Resolves one session id to a collector, loading the session when no collector exists
            /// yet, then queues window creation on the dispatcher at Background priority.
            /// </summary>
            internal void PublishGroup()
            {
                // Does nothing once an earlier step has cancelled the restore, for example after
                // the target limit was reached.
                if (scope.owner.cancellation.IsCancellationRequested)
                    return;
                try
                {
                    DirectoryStream opener = new DirectoryStream();
                    opener.parent = this;
                    // Tries the collector already mapped to the session first; only a null result
                    // triggers LoadSession, whose returned id is looked up again.
                    string cid = scope.owner.window.PingServer.GetCollectorIDBySessionID(colorInstance);
                    opener.colorInstance = scope.owner.window.PingServer.GetCollectorByID(cid);
                    if (opener.colorInstance == null)
                    {
                        cid = scope.owner.window.PingServer.LoadSession(colorInstance);
                        opener.colorInstance = scope.owner.window.PingServer.GetCollectorByID(cid);
                    }
                    // A session that still has no collector after loading reaches ResolveCondition
                    // through the catch below, and the other sessions go on.
                    if (opener.colorInstance == null)
                        throw new Exception("Unable to load session with id = " + colorInstance);
                    // The dispatcher task is passed with ExceptionHandler.FindAssistant as the
                    // exception callback, and the returned task is what gets tracked.
                    Task t = Utils.XmlFileOptionsSymbolDictionary.NavigateControl(
                        scope.owner.window.Dispatcher.InvokeAsync(new Action(opener.PublishGroup), DispatcherPriority.Background).Task,
                        new Action<Exception>(ExceptionHandler.FindAssistant));
                    // Locked because every session task appends to the same list at the same time.
                    lock (scope.tasks)
                        scope.tasks.Add(t);
                }
                catch (Exception e)
                {
                    scope.owner.window.ResolveCondition(scope.owner.window, e);
                }
                Task[] pending;
                // Taking a snapshot under the lock lets WaitAll run without holding it; tasks that
                // other sessions add later are not in this snapshot.
                lock (scope.tasks)
                    pending = scope.tasks.ToArray();
                // Once the restore is cancelled, WaitAll throws OperationCanceledException outside
                // the try block, which ends this background task.
                Task.WaitAll(pending, scope.owner.cancellation.Token);
            }
        }

        private sealed class DirectoryStream
        {
            public ICollector colorInstance;
            public BookmarkOptions parent;
            /// <summary>
            /// Runs on the UI thread. When DeleteRegistry(false) returns false, the target limit is
            /// reached: the restore is cancelled so pending session tasks stop, and the error is
            /// reported with the current collector count.
            /// </summary>
            internal void PublishGroup()
            {
                if (!parent.scope.owner.window.DeleteRegistry(false))
                {
                    parent.scope.owner.cancellation.Cancel();
                    var ex = new Exception(
                        "Shutting down since App has limited number of targets = " + parent.scope.owner.window.Connection.PingServer.CollectorCount() +
                        " ; However, saved session has more.");
                    parent.scope.owner.window.ResolveCondition(parent.scope.owner.window, ex);
                    return;
                }
                // Trace windows open only for a small restore; otherwise BitmapHelper.QuoteDrive
                // selects the rows in the summary instead.
                if (parent.scope.colorInstance)
                {
                    parent.scope.owner.window.OpenTraceWindow(colorInstance, true);
                }
            }
        }

        /// <summary>
        /// Wraps one grid item so its session id can be compared with candidate ids inside Any.
        /// </summary>
        private sealed class PageCollection
        {
            public object colorInstance;
            internal bool PublishGroup(string colorInstance)
            {
                HopRow row = VectorFactorySymbolDictionary.PublishGroup(this.colorInstance);
                // When the row or its collector is missing, ControlOptions.colorInstance is
                // compared in place of a session id.
                string rowSessionId = row?.Collector != null ? row.Collector.SessionID : ControlOptions.colorInstance;
                // Ordinal, case-sensitive string equality.
                return colorInstance == rowSessionId;
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private partial struct LineOptions : IAsyncStateMachine
        {
            public int colorInstance;
            public AsyncVoidMethodBuilder builder;
            public MainWindow owner;
            /// <summary>
            /// One awaiter field for each awaited result type, a bool and connection info, so a
            /// pending await survives a suspension.
            /// </summary>
            private TaskAwaiter<bool> boolAwaiter;
            private TaskAwaiter<IMagnetoConnectionInfo> connectionInfoAwaiter;
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
        }

        /// <summary>
        /// Async void routine that gets the cloud connect management link from the ping server and
        /// opens it through the shell. Failures in getting or opening the link go to
        /// ExceptionHandler.FindAssistant and do not leave the routine.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct TextFileCollection : IAsyncStateMachine
        {
            public int colorInstance;
            public AsyncVoidMethodBuilder builder;
            public MainWindow owner;
            private TaskAwaiter<string> linkAwaiter;
            void IAsyncStateMachine.MoveNext()
            {
                // num is the stored state: 0 means resuming after the link request completed, and
                // any other value is a fresh start.
                int num = colorInstance;
                MainWindow window = owner;
                try
                {
                    try
                    {
                        TaskAwaiter<string> awaiter;
                        if (num != 0)
                        {
                            awaiter = window.PingServer.GetManageCloudConnectLink().GetAwaiter();
                            // If the link task is still running, state 0 and the awaiter are
                            // saved, and the builder calls MoveNext again on completion; the
                            // return frees the current thread.
                            if (!awaiter.IsCompleted)
                            {
                                num = 0;
                                colorInstance = 0;
                                linkAwaiter = awaiter;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = linkAwaiter;
                            // Clearing the saved awaiter drops the reference to the finished task,
                            // and state -1 marks the routine as running again.
                            linkAwaiter = default(TaskAwaiter<string>);
                            num = -1;
                            colorInstance = -1;
                        }
                        // UseShellExecute must be true for a link to open in its default handler;
                        // with false, .NET Core tries to start the string as an executable.
                        Process.Start(new ProcessStartInfo(awaiter.GetResult()) { UseShellExecute = true });
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.FindAssistant(e);
                    }
                }
                catch (Exception e)
                {
                    colorInstance = -2;
                    builder.SetException(e);
                    return;
                }
                // State -2 marks completion, so the routine is never resumed again.
                colorInstance = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
        }

        [StructLayout(LayoutKind.Auto)]
        private partial struct OptionsInfo : IAsyncStateMachine
        {
            public int colorInstance;
            public AsyncVoidMethodBuilder builder;
            public MainWindow owner;
            private TaskAwaiter<bool> boolAwaiter;
            /// <summary>
            /// Awaiter fields for a bool result and a configuration array result, kept across
            /// suspensions.
            /// </summary>
            private TaskAwaiter<IBaseConfiguration[]> configurationsAwaiter;
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
        }

        /// <summary>
        /// Shared state for closing the window around cloud connect sync: the window, the sync task
        /// shown in the wait dialog, and its cancellation source.
        /// </summary>
        private sealed class OptionsScope
        {
            public MainWindow colorInstance;
            public Task syncTask;
            public CancellationTokenSource cancellation;
            internal void PublishGroup()
            {
                // The event is never set, so each Wait simply times out after 100 ms; the loop
                // polls until the client state leaves Connecting and blocks the calling thread for
                // the whole wait.
                var resetEvent = new ManualResetEventSlim();
                while (colorInstance._magnetoClientState == MagHubClientConnectionState.Connecting)
                    resetEvent.Wait(TimeSpan.FromMilliseconds(100));
            }

            internal void QuoteDrive()
            {
                // Close is posted to the dispatcher so it can be requested from a thread other
                // than the UI thread.
                colorInstance.Dispatcher.InvokeAsync(colorInstance.Close, DispatcherPriority.Normal);
            }

            internal void NavigateControl()
            {
                // Shows the localized sync message for syncTask over the main window, passing the
                // 1.5 second span and the cancellation source through to BuilderManager.
                BuilderManager.NavigateControl(LocalizationResources.Strings.CloudConnectSyncDialogMessage, syncTask, MainWindow.Instance, null, TimeSpan.FromSeconds(1.5), true,
                    cancellation, false, null, false);
            }
        }

        /// <summary>
        /// Binds one IProgressInfo to the window's progress bar pw inside the container pv.
        /// </summary>
        private sealed class SelectionLayout
        {
            public Seldevel.Model.IProgressInfo colorInstance;
            public MainWindow owner;
            public CommandSettings progressHandler;
            internal void PublishGroup()
            {
                // A null progress source hides the progress area and subscribes nothing.
                if (colorInstance == null)
                {
                    owner.pv.Visibility = Visibility.Collapsed;
                    return;
                }
                // The handler is created once and cached so repeated calls reuse one delegate; the
                // bar is reset to 0 before it becomes visible.
                colorInstance.ProgressChanged += progressHandler ?? (progressHandler = new CommandSettings(QuoteDrive));
                owner.pw.Value = 0;
                owner.pv.Visibility = Visibility.Visible;
            }

            /// <summary>
            /// The update is posted to the dispatcher because pw is a WPF element bound to its
            /// dispatcher thread; each event gets its own PcitureLoader so later events do not
            /// overwrite its args.
            /// </summary>
            internal void QuoteDrive(Seldevel.Model.IProgressChangedEventArgs a)
            {
                PcitureLoader l = new PcitureLoader();
                l.parent = this;
                l.colorInstance = a;
                owner.Dispatcher.InvokeAsync(new Action(l.PublishGroup), DispatcherPriority.Normal);
            }
        }

        private sealed class PcitureLoader
        {
            public Seldevel.Model.IProgressChangedEventArgs colorInstance;
            public SelectionLayout parent;
            /// <summary>
            /// Sets the bar straight to ProgressPercent, so the bar's Minimum and Maximum decide
            /// how that number is shown.
            /// </summary>
            internal void PublishGroup() { parent.owner.pw.Value = colorInstance.ProgressPercent; }
        }

        /// <summary>
        /// Handles one collector status event: Initialized opens a trace window for the collector
        /// if the server still knows it, and Closed closes the first trace window bound to that
        /// collector id. Other actions do nothing.
        /// </summary>
        private sealed class XmlFileSet
        {
            public Seldevel.Controller.ICollectorStatusEventArgs colorInstance;
            public MainWindow owner;
            public Func<TraceWindow, bool> matchesCollector;
            internal void PublishGroup()
            {
                if (colorInstance.Action == CollectorAction.Initialized)
                {
                    ICollector col = owner.PingServer.GetCollectorByID(colorInstance.CollectorID);
                    // A null lookup result opens no window.
                    if (col != null)
                    {
                        owner.OpenTraceWindow(col, true);
                    }
                    return;
                }
                if (colorInstance.Action == CollectorAction.Closed)
                {
                    // The predicate is cached in matchesCollector, and only the first matching
                    // window is closed.
                    TraceWindow tw = owner.traceWindows.FirstOrDefault(matchesCollector ?? (matchesCollector = new Func<TraceWindow, bool>(QuoteDrive)));
                    if (tw != null)
                    {
                        tw.Close();
                        return;
                    }
                }
            }

            internal bool QuoteDrive(TraceWindow colorInstance) { return colorInstance.vm.CollectorID == this.colorInstance.CollectorID; }
        }

        /// <summary>
        /// Carries the window and a license so that ListVector(license) can later run as a
        /// parameterless action.
        /// </summary>
        private sealed class OptionsToken
        {
            public MainWindow colorInstance;
            public ILicense license;
            internal void PublishGroup() { colorInstance.ListVector(license); }
        }

        /// <summary>
        /// Shared state of the demo import: the progress source, the cancellation source, the
        /// target collector and the cached cancel callback.
        /// </summary>
        private sealed class ToolboxQueue
        {
            public IProgressInfo colorInstance;
            public CancellationTokenSource cancellation;
            public ICollector collector;
            public Action cancelAction;
            /// <summary>
            /// Registered on the cancellation token, so cancelling the import also cancels the
            /// progress source.
            /// </summary>
            internal void PublishGroup() { colorInstance.Cancel(); }
        }

        private sealed class TreeNodeQueue
        {
            public EmulatorTable colorInstance;
            public ToolboxQueue parent;
            public CommandSettings progressHandler;

            /// <summary>
            /// Runs on a pool thread: routes progress into colorInstance, ties token cancellation
            /// to the progress Cancel, then persists entities for the progress LoaderID unless the
            /// import is already cancelled.
            /// </summary>
            internal void PublishGroup()
            {
                if (parent.colorInstance != null)
                {
                    parent.colorInstance.ProgressChanged += progressHandler ?? (progressHandler = new CommandSettings(QuoteDrive));
                    {
                        CancellationToken d = parent.cancellation.Token;
                        // If the token is already cancelled, Register runs the callback at once on
                        // this thread.
                        d.Register(parent.cancelAction ?? (parent.cancelAction = new Action(parent.PublishGroup)));
                    }
                }
                // Checked after registering, so a cancel before this point stops the import before
                // any entities are written.
                if (parent.cancellation.IsCancellationRequested)
                    throw new OperationCanceledException();
                parent.collector.PersistEntities(parent.colorInstance.LoaderID);
            }

            /// <summary>
            /// Passes each progress event to the EmulatorTable through FindXmlFile.
            /// </summary>
            internal void QuoteDrive(Seldevel.Model.IProgressChangedEventArgs colorInstance) { this.colorInstance.FindXmlFile(colorInstance); }
        }

        /// <summary>
        /// Async Task routine for the demo import: sets up progress and cancellation, asks the user
        /// to confirm, then runs the load on the thread pool behind a wait dialog and awaits it. A
        /// cancel by the user or the dialog ends the returned task as cancelled; other errors go to
        /// ExceptionHandler.FindAssistant.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ServerConverter : IAsyncStateMachine
        {
            public int colorInstance;
            public AsyncTaskMethodBuilder builder;
            public ICollector collector;
            public MainWindow owner;
            private TreeNodeQueue loaderScope;
            private ToolboxQueue progressScope;
            private TaskAwaiter pendingAwaiter;
            void IAsyncStateMachine.MoveNext()
            {
                int num = colorInstance;
                MainWindow window = owner;
                Task loadTask;
                try
                {
                    // Only a fresh start builds the progress scope; on resume the saved scope is
                    // reused.
                    if (num != 0)
                    {
                        progressScope = new ToolboxQueue();
                        progressScope.collector = collector;
                        progressScope.cancellation = new CancellationTokenSource();
                        progressScope.colorInstance = window.PingServer.CreateProgressInfo();
                    }
                    try
                    {
                        TaskAwaiter awaiter;
                        if (num != 0)
                        {
                            loaderScope = new TreeNodeQueue();
                            loaderScope.parent = progressScope;
                            // Any answer but OK stops the import before a load starts; the prompt
                            // warns that settings return to defaults.
                            if (MessageBox.Show("Do you want to import Demo? App settings will be restored back to default", "Are you sure?", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK) !=
                                MessageBoxResult.OK)
                                throw new OperationCanceledException();
                            loaderScope.colorInstance = new EmulatorTable();
                            // The load runs on the thread pool so the dialog stays responsive;
                            // BuilderManager is given the task, its cancellation source and the
                            // EmulatorTable.
                            loadTask = Task.Run(new Action(loaderScope.PublishGroup));

                            BuilderManager.NavigateControl("Demo saved session is being loaded. Please wait...", loadTask, window, null, TimeSpan.FromSeconds(1.5), true, loaderScope.parent.cancellation, false,
                                loaderScope.colorInstance, false);
                            awaiter = loadTask.GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                num = 0;
                                colorInstance = 0;
                                pendingAwaiter = awaiter;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = pendingAwaiter;
                            pendingAwaiter = default(TaskAwaiter);
                            num = -1;
                            colorInstance = -1;
                        }
                        // GetResult rethrows any failure of the load task, including the
                        // OperationCanceledException raised by TreeNodeQueue.
                        awaiter.GetResult();
                        // A cancel that arrives after the load has finished still turns the result
                        // into a cancellation.
                        if (loaderScope.parent.cancellation.IsCancellationRequested)
                            throw new OperationCanceledException();
                        loaderScope = null;
                    }
                    catch (OperationCanceledException)
                    {
                        // A new OperationCanceledException passes the generic catch below, and
                        // SetException with it marks the returned task Canceled rather than
                        // Faulted.
                        throw new OperationCanceledException();
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.FindAssistant(e);
                    }
                    finally
                    {
                        // num is negative only when the routine is not suspended, so the progress
                        // source is released on completion or failure and kept while awaiting,
                        // when num is 0.
                        if (num < 0)
                            progressScope.colorInstance = null;
                    }
                }
                catch (Exception e)
                {
                    colorInstance = -2;
                    builder.SetException(e);
                    return;
                }
                colorInstance = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
        }

        [StructLayout(LayoutKind.Auto)]
        private partial struct PathStream : IAsyncStateMachine
        {
            /// <summary>
            /// Async state holding a value string and session ids, with one awaiter for a task that
            /// has no result.
            /// </summary>
            public int colorInstance;
            public AsyncVoidMethodBuilder builder;
            public MainWindow owner;
            public string value;
            public IEnumerable<string> sessionIds;
            private TaskAwaiter pendingAwaiter;
        }
    }
}
