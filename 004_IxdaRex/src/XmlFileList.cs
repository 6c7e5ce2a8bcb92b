/*
 * Collects exceptions from WPF, task-scheduler and app-domain hooks and turns them into
 * ExceptionBundle reports enriched with license, screenshot, system-state, thread-trace and cloud
 * data. Most reports go into an unbounded BufferBlock that one STA background thread drains inside
 * its own Dispatcher loop. Each bundle is written through ExceptionLogManager, then either awaited
 * in the external handler or shown in a window whose closing releases the next one. After each
 * bundle, queued bundles are dropped while VectorSerializer.PublishGroup on their hash and the
 * previous hash returns true. Terminating app-domain errors bypass the queue: a modal dialog
 * blocks, then the process is killed.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using NLog;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using CoreLib;

namespace IxdaRex
{
    using Exception = System.Exception;

    public class XmlFileList
    {
        /// <summary>
        /// When non-null, ProcessQueue awaits this handler instead of opening a ControlType window
        /// for each bundle.
        /// </summary>
        private ExceptionBundleHandler externalHandler;

        /// <summary>
        /// File name of the error log, combined with the "error_logs" directory in the constructor.
        /// </summary>
        public const string hz = "error_log.json";

        private Func<string[]> licenseDebugInfoGetter;
        private Func<string[]> cloudConnectInfoGetter;

        private Thread handlerThread;
        private Dispatcher dispatcher;

        /// <summary>
        /// Default screenshot choice, used by CreateBundle whenever the caller passes no explicit
        /// flag.
        /// </summary>
        private bool createScreenshots = true;
      
        /// <summary>
        /// Unbounded buffer: Post can be called from any thread, and ProcessQueue on the handler
        /// thread is its only reader.
        /// </summary>
        private System.Threading.Tasks.Dataflow.BufferBlock<ExceptionBundle> queue = new System.Threading.Tasks.Dataflow.BufferBlock<ExceptionBundle>();

        private CancellationTokenSource cancellation = new CancellationTokenSource();

        private EmulatorService exceptionLogManager;

        public XmlFileList()
        {
            // CreateDirectory does nothing if the directory already exists, so constructing twice
            // does not fail.
            var logDirectory = Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Auto), "error_logs");

            Directory.CreateDirectory(logDirectory);
            ExceptionLogManager = new EmulatorService(Path.Combine(logDirectory, hz), GrantEveryoneAccess);

            // The thread must be STA because it creates WPF windows. As a background thread, it
            // does not keep the process alive. The dispatcher field stays null until the thread
            // reaches RunHandlerThread.
            handlerThread = new Thread(RunHandlerThread) { Name = "Exception Handler Thread" };
            handlerThread.SetApartmentState(ApartmentState.STA);
            handlerThread.IsBackground = true;
            handlerThread.Start();
        }

        public ExceptionBundleHandler ExternalExceptionBundlerHandler
        {
            get { return externalHandler; }
            set { externalHandler = value; }
        }

        public bool CreateScreenshots
        {
            get { return createScreenshots; }
            set { createScreenshots = value; }
        }

        public Func<string[]> LicenseDebugInfoGetter
        {
            get { return licenseDebugInfoGetter; }
            set { licenseDebugInfoGetter = value; }
        }

        public Func<string[]> CloudConnectInfoGetter
        {
            get { return cloudConnectInfoGetter; }
            set { cloudConnectInfoGetter = value; }
        }

        public EmulatorService ExceptionLogManager
        {
            get { return exceptionLogManager; }
            private set { exceptionLogManager = value; }
        }

        /// <summary>
        /// Runs the subscription delegate and turns any failure into a logged error instead of an
        /// exception. The template and destination text go to OptionsDesigner.PublishGroup for the
        /// message.
        /// </summary>
        public static void PublishGroup(ILogger logger, string destination, System.Action attach)
        {
            try
            {
                attach();
            }
            catch (Exception ex)
            {
                logger.Error(ex, OptionsDesigner.PublishGroup("Unable to attach to Exception Manager UI. Destination: {0}.", destination));
            }
        }
        
        /// <summary>
        /// Adds an Allow rule giving the World SID full control. ContainerInherit, ObjectInherit
        /// and NoPropagateInherit together let only the directory's immediate children inherit the
        /// rule.
        /// </summary>
        private static void GrantEveryoneAccess(string path)
        {
            var dirInfo = new DirectoryInfo(path);
            var directorySecurity = dirInfo.GetAccessControl();
            
            directorySecurity.AddAccessRule(
                new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.NoPropagateInherit, AccessControlType.Allow)
            );
            dirInfo.SetAccessControl(directorySecurity);
        }

        private void RunHandlerThread()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            // Installing the dispatcher context before ProcessQueue starts makes every await in it
            // resume on this thread. The windows it creates therefore stay on their owning thread.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));

            dispatcher.UnhandledException += OnHandlerThreadException;

            // ProcessQueue runs until its first await and then returns. Dispatcher.Run then pumps
            // the loop that drives its continuations until Shutdown stops the dispatcher.
            ProcessQueue();
       
            Dispatcher.Run();
        }

        private void OnHandlerThreadException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps this thread's dispatcher alive. The failure is
            // re-queued as an ordinary report.
            e.Handled = true;
            FindAssistant(e.Exception);   
        }
        
        /// <summary>
        /// Processes one bundle at a time. The next receive only starts after the external
        /// handler's task completes or the window closes.
        /// </summary>
        private async void ProcessQueue()
        {
            ExceptionBundle bundle = null;

            while (!cancellation.IsCancellationRequested)
            {
                if (bundle == null)
                {
                    try
                    {
                        // Cancelling the token makes ReceiveAsync throw
                        // OperationCanceledException, which ends the loop.
                        bundle = await System.Threading.Tasks.Dataflow.DataflowBlock.ReceiveAsync(queue, cancellation.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                }

                ExceptionLogManager.PublishGroup(bundle);

                if (ExternalExceptionBundlerHandler != null)
                    await ExternalExceptionBundlerHandler(bundle);
                else
                {

                    // Turns the window's Closed event into a task, so the loop waits without
                    // blocking the dispatcher.
                    var closedWaiter = new WindowClosedWaiter
                    {
                        Completion = new TaskCompletionSource<object>()
                    };

                    var window = new ControlType(bundle, this)
                    {
                        ShowInTaskbar = true,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };
                    window.Show();
                    window.Closed += closedWaiter.OnClosed;
                    await closedWaiter.Completion.Task;
                }

                // Drain step. Queued bundles for which the comparison with this hash returns true
                // are discarded without logging or display. The first bundle that returns false is
                // kept as the next bundle and skips the receive.
                var stackTraceHash = bundle.StackTraceHash;

                bundle = null;
                // When TryReceive finds nothing, it sets bundle to null, so the outer loop goes
                // back to awaiting ReceiveAsync.
                while (System.Threading.Tasks.Dataflow.DataflowBlock.TryReceive(queue, out bundle))
                {
                    if (!VectorSerializer.PublishGroup(bundle.StackTraceHash, stackTraceHash))
                        break;

                    bundle = null;
                }
            }
        }

        private void Enqueue(ExceptionBundle bundle)
        {
            // Post does not block; the result is not checked.
            var posted = System.Threading.Tasks.Dataflow.DataflowBlock.Post(queue, bundle);
        }

        private void Shutdown()
        {
            IList<ExceptionBundle> pending;
            // Discards every bundle still queued, so none is shown after shutdown.
            var received = queue.TryReceiveAll(out pending);

            var currentDispatcher = dispatcher;
            // The null check covers a shutdown before the handler thread has stored its
            // dispatcher. Send priority places the shutdown ahead of other pending work.
            currentDispatcher?.BeginInvokeShutdown(DispatcherPriority.Send);
        }

        /// <summary>
        /// Shutdown the Exception Manager.
        /// </summary>
        public void QuoteBookmark()
        {
            Shutdown();
        }

        /// <summary>
        /// Reports an ExceptionBundle object to the Exception Manager System.
        /// </summary>
        /// <param name="bundle"></param>
        public void UnregisterPlugin(ExceptionBundle bundle)
        {
            Enqueue(bundle);
        }

        /// <summary>
        /// Reports an Exception object to the Exception Manager System.
        /// </summary>
        /// <param name="exception">The Exception object.</param>
        public void FindAssistant(Exception exception)
        {
            // Exceptions for which IconHelperSymbolDictionary.PublishGroup returns non-null are
            // not reported at all.
            if (IconHelperSymbolDictionary.PublishGroup(exception) != null)
                return;

            var exceptionBundle = CreateBundle(exception);
            Enqueue(exceptionBundle);
        }

        /// <summary>
        /// Builds a bundle without a screenshot and returns it without queuing or logging it.
        /// </summary>
        public ExceptionBundle CloseComponent(Exception exception)
        {
            return CreateBundle(exception, false);
        }

        /// <summary>
        /// Writes the bundle straight to the log manager, with no window and no screenshot.
        /// </summary>
        public void ClearMenuItem(Exception exception)
        {
            if (IconHelperSymbolDictionary.PublishGroup(exception) != null)
                return;

            var bundle = CreateBundle(exception, false);
            ExceptionLogManager.PublishGroup(bundle);
        }
        
        /// <summary>
        /// Reports an Exception object to the Exception Manager System and opens the dialog window.
        /// </summary>
        /// <param name="exception">The Exception object.</param>
        public void SearchBookmark(Exception exception)
        {
            if (IconHelperSymbolDictionary.PublishGroup(exception) != null)
                return;

            // ShowDialog blocks the calling thread until the window closes. That thread must be
            // STA, and this method does not call ExceptionLogManager itself.
            var dialogResult = new ControlType(CreateBundle(exception), this)
            {
                ShowInTaskbar = true
            }.ShowDialog();
        }

        /// <summary>
        /// createScreenshot overrides CreateScreenshots only when non-null. For example, with
        /// CreateScreenshots true, CloseComponent passes false, so no screenshot is taken.
        /// </summary>
        private ExceptionBundle CreateBundle(Exception exception, bool? createScreenshot = null)
        {
            // A null exception becomes a placeholder, so bundling never has to handle null.
            if (exception == null)
                exception = new Exception("Exception was null.");

            var takeScreenshot = CreateScreenshots;
            if (createScreenshot != null)
                takeScreenshot = (bool) createScreenshot;

            ExceptionBundle exceptionBundle;
            var clientScope = ClientScope.QuoteDrive(exception);

            // When ClientScope.QuoteDrive returns a scope, its existing bundle is returned
            // unenriched. A second bundle for the same exception gets the environment data and is
            // attached as ClientBoundaryExceptionBundle.
            if (clientScope != null)
            {
                exceptionBundle = clientScope.Bundle;
                var serverBundle = new ExceptionBundle(exception);
                DeleteVector(serverBundle, takeScreenshot);

                exceptionBundle.ClientBoundaryExceptionBundle = serverBundle;
            }
            else
            {
                // Only the non-scope path writes the message to ServerInvoker.Logger.
                ServerInvoker.Logger.Error(exception.Message);

                exceptionBundle = new ExceptionBundle(exception);
                DeleteVector(exceptionBundle, takeScreenshot);
            }

            return exceptionBundle;
        }

        public void ResolveBitmap(ExceptionBundle bundle)
        {
            try
            {
                // Passes a 450 ms TimeSpan to the capture. Any failure is swallowed, and
                // Screenshot stays unchanged.
                var screenshot = XmlFileTable.PublishGroup(TimeSpan.FromMilliseconds(450));
                bundle.Screenshot = screenshot;
            }

            // Catch all
            catch (Exception)
            {
            }
        }

        public void ClearIcon(ExceptionBundle bundle)
        {
            try
            {
                // Copies the master data file from the main window's PingServer. Any failure
                // leaves ZippedMasterFile unchanged.
                bundle.ZippedMasterFile = 
                    IxdaRex.WPF.MainWindow.Instance.PingServer.GetMasterDataFileCopy();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each enrichment step sits in its own try, so one failure does not stop the others from
        /// filling their fields.
        /// </summary>
        public void DeleteVector(ExceptionBundle bundle, bool takeScreenshot)
        {
            try
            {
                bundle.LicenseInfo = LicenseDebugInfoGetter?.Invoke();
            }
            catch 
            {
              
            }
            if (takeScreenshot)
                ResolveBitmap(bundle);

            try
            {

                // Add extra information about the environment.
                bundle.SetSystemState(new ReferenceStack());
            }
            catch (Exception ex)
            {
                // Records the failure text instead of the state, so the report still shows why
                // system state is missing.
                bundle.SystemState = new List<string> { "Unable to gather system state: " + ex };
            }

            try
            {
                // Thread stack traces are collected only for these two exception types, and only
                // if the bundle has none yet.
                if (bundle.IsExceptionType<UIFrozenException>() || bundle.IsExceptionType<EmptySupportException>())
                {
                    if (bundle.ThreadStackTraces == null)
                    {
                        ProjectStream.PublishGroup(bundle);
                    }
                }
            }
            catch {}

            try
            {
                bundle.CloudConnectInfo = CloudConnectInfoGetter?.Invoke();
            }
            catch
            {
                    
            }
        }

        /// <summary>
        /// Each of these three methods subscribes one global hook through PublishGroup. Calling one
        /// twice subscribes twice, so each exception is then reported twice.
        /// </summary>
        public void SaveTextFile(ILogger logger)
        {
            PublishGroup(logger, "Can not attach to Exception Manager UI. Exception could not get logged.", AttachUnobservedTaskHandler);
        }

        public void FormatImage(ILogger logger)
        {
            PublishGroup(logger, "Can not attach to Exception Manager UI. Unhandled Exception could not get logged.", AttachApplicationDispatcherHandler);
        }

        public void FreeSelection(ILogger logger)
        {
            PublishGroup(logger, "Can not attach to Exception Manager UI. Unobserved Exception could not get logged.", AttachDomainHandler);
        }

        private void AttachUnobservedTaskHandler()
        {
            // Global Task Exception Handler so it doesn't get thrown globally and can be handled.
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marked observed before filtering, so even ignored task exceptions count as handled.
            e.SetObserved();
            if (ShouldIgnore(e.Exception))
                return;

            FindAssistant(e.Exception);
        }

        /// <summary>
        /// Checks if the inputted Exception should be handled by the Exception Manager
        /// or not.
        /// </summary>
        /// <param name="exception">The Exception.</param>
        /// <returns>Returns true if the Exception should not be reported.</returns>
        private bool ShouldIgnore(Exception exception)
        {
            // A null exception, including a non-Exception object from the app-domain event, is
            // never reported.
            if (exception == null)
                return true;

            // While AspectLayoutSymbolDictionary.PublishGroup returns non-null, the loop steps to
            // the InnerException of the object it returns.
            Exception innermost = exception;
            while (AspectLayoutSymbolDictionary.PublishGroup(innermost) != null)
                innermost = AspectLayoutSymbolDictionary.PublishGroup(innermost).InnerException;

            // The socket condition ignores the exception only when
            // PartitionServiceSymbolDictionary matches and ReferenceSetSymbolDictionary reports
            // SocketError.Shutdown.
            if (IconHelperSymbolDictionary.PublishGroup(innermost) != null ||
                VectorEditorSymbolDictionary.PublishGroup(innermost) != null ||
                (PartitionServiceSymbolDictionary.PublishGroup(innermost) != null && ReferenceSetSymbolDictionary.PublishGroup(innermost).SocketErrorCode == System.Net.Sockets.SocketError.Shutdown))
                return true;

            // Catch connection resets - When client disconnects unexpectedly.
            if (ReferenceLayoutSymbolDictionary.PublishGroup(innermost) != null)
            {
                var reset = VectorProviderSymbolDictionary.PublishGroup(innermost);
                if (reset != null)
                    return true;
            }

            return false;
        }

        private void AttachApplicationDispatcherHandler()
        {
            System.Windows.Application.Current.DispatcherUnhandledException += OnApplicationDispatcherException;
        }

        private void OnApplicationDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is set before filtering, so ignored exceptions also leave the application
            // dispatcher running.
            e.Handled = true;
            if (ShouldIgnore(e.Exception))
                return;

            FindAssistant(e.Exception);
        }

        private void AttachDomainHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
        }

        private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (ShouldIgnore(e.ExceptionObject as Exception))
                return;
            
            // A terminating error leaves no time for the queue. The dialog is shown synchronously,
            // and the process is then killed.
            if (e.IsTerminating)
            {
                try
                {
                    // If the current thread is not the main dispatcher's thread, the dialog runs
                    // on a new STA thread, because WPF windows need STA. This thread waits on the
                    // event until the dialog closes.
                    if (ServerInvoker.Current.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        AutoResetEvent dialogClosed = new AutoResetEvent(false);

                        var dialogThread = new Thread(() =>
                        {
                            SearchBookmark(e.ExceptionObject as Exception);
                            dialogClosed.Set();
                        });
                        dialogThread.SetApartmentState(ApartmentState.STA);
                        dialogThread.Start();
                        dialogClosed.WaitOne();
                    }
                    else
                    {
                        SearchBookmark(e.ExceptionObject as Exception);
                    }

                   
                    // Kill ends the process at once, so no later handler or shutdown code runs
                    // after the dialog.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch
                {
                    // If showing the dialog or killing the process throws, the exception is queued
                    // as a normal report.
                    FindAssistant(e.ExceptionObject as Exception);
                }
            }

            else
            {
                FindAssistant(e.ExceptionObject as Exception);
            }
        }

        /// <summary>
        /// Completes the task that ProcessQueue awaits when the window raises Closed. The
        /// continuation then resumes on the handler thread.
        /// </summary>
        private sealed class WindowClosedWaiter
        {
            public TaskCompletionSource<object> Completion;

            public void OnClosed(object sender, EventArgs e)
            {
                this.Completion.SetResult(true);
            }
        }
    }
}
