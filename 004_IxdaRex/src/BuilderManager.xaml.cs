/*
 * Shows a progress window while a task runs and closes it when the task ends or a progress source
 * reports completion. The static factory either shows the window at once, modally or queued, or
 * leaves ShowAfterDelay to show it only if the task outlives a delay. Progress source events are
 * marshalled to the dispatcher. Closing is gated by canClose, so closes the user starts are
 * refused or, with a cancellation source, turned into a cancel. isClosed stops a queued ShowDialog
 * on a window that has already closed.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace IxdaRex
{
    public partial class BuilderManager : Window
    {
        /// <summary>
        /// When present, the cancel button shows and a refused close cancels this source.
        /// </summary>
        CancellationTokenSource cancellation;
        /// <summary>
        /// canClose becomes true only on the code's own close paths; hasErrors keeps the window
        /// open at completion.
        /// </summary>
        private bool reportErrors = true, canClose, hasErrors, isClosed;
        private BuilderManager(string message, Task task, Window owner, string title, TimeSpan displayDelay, bool reportErrors, CancellationTokenSource cancellation, CoreLib.WindowSet progressSource, bool indeterminate)
        {
            var captured = new { LastKnownTask = task, th = this };

            this.canClose = false;

            this.reportErrors = reportErrors;
            this.cancellation = cancellation;
            InitializeComponent();

            if (owner != null)
                Owner = owner;
            if (title != null)
                Title = title;

            this.ts.TextWrapping = TextWrapping.WrapWithOverflow;
            this.ts.Text = message;

            tt.IsIndeterminate = indeterminate;
            this.tr.Visibility = cancellation == null ? Visibility.Collapsed : Visibility.Visible;

            // The handlers marshal to the dispatcher themselves, so the source may raise events
            // from any thread.
            if (progressSource != null)
            {
                progressSource.PublishGroup += new CoreLib.CommandSettings(QuoteBookmark);
                progressSource.QuoteDrive += new CoreLib.LineEventArgs(UncheckPane);
                progressSource.NavigateControl += new CoreLib.PathSettings(OnError);
                progressSource.AllocateFile += new CoreLib.StreamSerializer(OnCompleted);
                if (progressSource.LastStatusMessage != null)
                {
                    this.ts.Text = progressSource.LastStatusMessage;
                }
            }

            // If the task finished before the window loaded, the close request is repeated once
            // the window is on screen.
            Loaded += (object sender, RoutedEventArgs e) =>
            {
                if (captured.LastKnownTask.IsCompleted)
                {
                    this.FindAssistant();
                }
            };

            // A zero delay starts the completion watcher now and leaves showing the window to the
            // factory; otherwise ShowAfterDelay decides both.
            if (displayDelay == TimeSpan.Zero)
            {
                CloseWhenDone(captured.LastKnownTask);
            }
            else
            {
                ShowAfterDelay(captured.LastKnownTask, displayDelay);
            }
        }

        private static int _lastLoaderID = 0;

        /// <summary>
        /// Each read increments a counter shared by all instances, so every read returns a new
        /// number.
        /// </summary>
        public int LoaderID => NextLoaderID();

        public bool IsIndeterminate
        {
            get { return tt.IsIndeterminate; }
            set { if (tt.IsIndeterminate != value) { tt.IsIndeterminate = value; } }
        }

        private static int NextLoaderID()
        {
            return ++_lastLoaderID;
        }

        /// <summary>
        /// Blocking mode shows the dialog through the owner's dispatcher, so owner must be
        /// non-null, and returns only after the dialog closes; non-blocking mode queues ShowDialog
        /// and returns at once.
        /// </summary>
        public static BuilderManager NavigateControl(string message, Task task, Window owner, string title = null, TimeSpan displayDelay = default, bool reportErrors = true, CancellationTokenSource cancellation = null, bool blocking = true, CoreLib.WindowSet progressSource = null, bool indeterminate = false)
        {
            // Without a progress source nothing reports percentages, so the bar is forced
            // indeterminate.
            indeterminate |= (progressSource == null);

            if (blocking)
            {
                if (displayDelay != TimeSpan.Zero)
                {
                    throw new ArgumentException("Invalid operation. The minimum display time can only be applied in non-blocking mode.");
                }
            }

            var newInstance = new { i = new BuilderManager(message, task, owner, title, displayDelay, reportErrors, cancellation, progressSource, indeterminate) };

            if (displayDelay == TimeSpan.Zero)
            {
                if (blocking)
                {
                    bool? windowResult = owner.Dispatcher.Invoke<bool?>(newInstance.i.ShowDialog);
                }
                else
                {
                    // The isClosed check skips showing when the window already closed before this
                    // queued call ran.
                    var nonBlockingWindowAsyncoperation = newInstance.i.Dispatcher.BeginInvoke(new Action(() => { if (newInstance.i.isClosed == false) { bool? result = newInstance.i.ShowDialog(); } }));
                }
            }

            return newInstance.i;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (canClose == false && cancellation != null)
            {
                e.Cancel = true;

                this.Dispatcher.InvokeAsync(CancelAndClose, DispatcherPriority.Normal);
            }
            else if (canClose == false)
            {
                e.Cancel = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            isClosed = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// After an error the window stays open with the relabelled button so the error text can be
        /// read; otherwise it closes.
        /// </summary>
        void OnCompleted(string message)
        {
            var captured = new { th = this, GlobalMsg = message };

            this.Dispatcher.InvokeAsync(() =>
            {
                if (hasErrors)
                {
                    tr.Content = "Cancel";
                    ts.Text = captured.GlobalMsg;
                }
                else
                {
                    FindAssistant();
                }
            }, DispatcherPriority.Normal);


        }

        void OnError(string message, Exception error)
        {
            var captured = new { th = this, ErrMsg = message };

            // Set before the queued UI work so that an OnCompleted raised right after already sees
            // it.
            hasErrors = true;

            this.Dispatcher.InvokeAsync(() =>
            {
                tu.Visibility = Visibility.Visible;
                // Appends through StoreCollection.PublishGroup with a CRLF separator, then scrolls
                // to the newest entry.
                tu.Text = StoreCollection.PublishGroup(tu.Text, captured.ErrMsg, "\r\n");
                tu.ScrollToEnd();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Cancellation ends quietly, other exceptions reach the main window's handler when
        /// reportErrors is set, and the finally block requests a close in every case.
        /// </summary>
        private void CloseWhenDone(Task task)
        {
            var captured = new { LastKnownTask = task, th = this };

            Task.Run(async () =>
            {
                try
                {
                    await captured.LastKnownTask;
                }
                catch (TaskCanceledException) { }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    if (reportErrors)
                    {
                        IxdaRex.WPF.MainWindow.ExceptionHandler?.FindAssistant(ex);
                    }
                }
                finally
                {
                    this.FindAssistant();
                }
            });
        }

        public void UncheckPane(string status)
        {
            var captured = new { th = this, NotifyStatus = status };

            this.Dispatcher.InvokeAsync(() => {

                ts.Text = captured.NotifyStatus;
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Passes GroupSetSymbolDictionary.colorInstance as the error, so that static value decides
        /// whether UnregisterPlugin shows a message box and closes.
        /// </summary>
        public void QuoteBookmark(Seldevel.Model.IProgressChangedEventArgs progress)
        {
            UnregisterPlugin(progress.ProgressPercent, GroupSetSymbolDictionary.colorInstance);
        }

        public void QuoteBookmark(float progress)
        {
            UnregisterPlugin(progress, GroupSetSymbolDictionary.colorInstance);
        }

        public void UnregisterPlugin(float progress, Exception error)
        {
            var captured = new { th = this, NotifyProgress = progress, EncounteredException = error };
            this.Dispatcher.InvokeAsync(() => {
                tt.Value = captured.NotifyProgress;
                if (captured.EncounteredException != null)
                {
                    // The message box blocks this callback; closing is allowed and requested only
                    // after it is dismissed.
                    MessageBoxResult result = MessageBox.Show(captured.EncounteredException.Message);

                    this.canClose = true;
                    FindAssistant();
                }
            }, DispatcherPriority.Normal);
        }

        public void FindAssistant()
        {
            // Queued, so any thread may request the close.
            this.Dispatcher.InvokeAsync(CloseWindow, DispatcherPriority.Normal);
        }

        async void ShowAfterDelay(Task task, TimeSpan delay)
        {
            await Task.Delay(delay);
            // The watcher starts if the task outlived the delay or faulted. A task that finished
            // meanwhile closes the window below without it appearing.
            if (task.IsCompleted == false || task.IsFaulted)
            {
                CloseWhenDone(task);
            }
            // With a 500 ms delay, a task done at 200 ms closes the window unseen, while one still
            // running at 500 ms is shown modally; exceptions here are discarded.
            var captured = new { th = this, LastKnownTask = task };
            this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (isClosed == false)
                    {
                        if (captured.LastKnownTask.IsCompleted)
                        {
                            this.canClose = true;
                            Close();
                        }
                        else
                        {
                            bool? result = this.ShowDialog();
                        }
                    }
                }
                catch
                {
                }
            }, DispatcherPriority.Normal);
        }

        void CancelAndClose()
        {
            cancellation?.Cancel();

            canClose = true;
            // Before the window has loaded, only canClose is set and no Close is attempted.
            if (IsLoaded)
                Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CancelAndClose();
        }

        private void CloseWindow()
        {
            // When error text is present, the dispatcher thread is held for about two seconds
            // before closing; the loop makes one pass, since Set follows the 2000 ms Wait.
            if (!string.IsNullOrEmpty(tu.Text))
            {
                var delay = new ManualResetEventSlim();
                while (!delay.IsSet)
                {
                    bool signaled = delay.Wait(TimeSpan.FromMilliseconds(2000));
                    delay.Set();
                }
            }

            canClose = true;
            try
            {
                // DialogResult is set only once and only on a loaded window, because setting it
                // outside ShowDialog throws; Close failures are swallowed.
                if (DialogResult.HasValue == false)
                {
                    if (IsLoaded)
                    {
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }
            }
            catch { }
        }
    }
}
